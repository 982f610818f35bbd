/*
 * Puts the file system behind IStorageService for the template wizards. Each method passes
 * straight to File, Directory or Path. Only WriteBinaryFile and CombinePath add handling of null
 * arguments; exceptions from the underlying calls reach the caller.
 */
using System.Collections.Generic;
using System.IO;

namespace Everwood.Templates
{
    /// <summary>
    /// File system access of the template wizards.
    /// </summary>
    public interface IStorageService
    {
        byte[] ReadBinaryFile(string fileName);
        void WriteBinaryFile(string fileName, byte[] contents);
        string ReadTextFile(string fileName);
        string CombinePath(string path1, string path2);
        bool FolderExists(string folder);
        void CreateFolder(string folder);
        IList<string> GetFiles(string folder);
        IList<string> GetFiles(string folder, string pattern);
        IList<string> GetSubfolders(string folder);
        string GetFolderName(string fileName);
        string GetFileName(string fileName);
    }

    public class StorageService : IStorageService
    {
        public byte[] ReadBinaryFile(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        public void WriteBinaryFile(string fileName, byte[] contents)
        {
            // Null contents write an empty file instead of failing.
            File.WriteAllBytes(fileName, contents ?? new byte[0]);
        }

        public string ReadTextFile(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        public string CombinePath(string path1, string path2)
        {
            // A null part counts as empty, so CombinePath(null, "a") gives "a" rather than
            // throwing.
            return Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty);
        }

        public bool FolderExists(string folder)
        {
            return Directory.Exists(folder);
        }

        public void CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        public IList<string> GetFiles(string folder)
        {
            // Full paths come back in no order the file system promises; callers that need a fixed
            // order sort them.
            return Directory.GetFiles(folder);
        }

        public IList<string> GetFiles(string folder, string pattern)
        {
            return Directory.GetFiles(folder, pattern);
        }

        public IList<string> GetSubfolders(string folder)
        {
            return Directory.GetDirectories(folder);
        }

        public string GetFolderName(string fileName)
        {
            // Returns the folder part of a path, e.g. C:\T\_templateinfo\a.config gives
            // C:\T\_templateinfo.
            return Path.GetDirectoryName(fileName);
        }

        public string GetFileName(string fileName)
        {
            return Path.GetFileName(fileName);
        }
    }
}
