/*
 * Holds template items as plain data: a file with its relative folder, name and optional bytes,
 * and a folder with its relative folder and name. Values are set once in the constructor, and
 * ItemType is fixed per class, so callers can tell files from folders without a type test.
 */
using Everwood.Templates;

namespace ProjectItems2
{
    /// <summary>
    /// A file of a template as the engine gives it; Contents is null when only enumerated.
    /// </summary>
    public class TemplateFile : IContentItem
    {
        public TemplateFile(string path, string name, byte[] contents)
        {
            Path = path;
            Name = name;
            Contents = contents;
        }

        public TemplateItemType ItemType
        {
            get { return TemplateItemType.File; }
        }

        public string Path { get; private set; }
        public string Name { get; private set; }
        public byte[] Contents { get; private set; }
    }

    public class TemplateFolder : IFolderItem
    {
        public TemplateFolder(string path, string name)
        {
            Path = path;
            Name = name;
        }

        public TemplateItemType ItemType
        {
            get { return TemplateItemType.Folder; }
        }

        public string Path { get; private set; }
        public string Name { get; private set; }
    }
}
