// Stand-in for the RAD Studio IDE: its in-memory project group and projects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Borland.Studio.ToolsAPI;

namespace RadStudioHost
{
    internal sealed class Project : IOTAProject
    {
        private readonly HostForm fHost;

        public Project(HostForm host, string fileName)
        {
            fHost = host;
            FileName = fileName;
            Files = new List<KeyValuePair<string, string>>();
        }

        public string FileName { get; private set; }

        /// <summary>
        /// File name to the name of the file it is placed under (null for the top level).
        /// </summary>
        public List<KeyValuePair<string, string>> Files { get; private set; }

        public void AddFile(string fileName)
        {
            AddFile(fileName, null);
        }

        public void AddFile(string fileName, string parentFileName)
        {
            Files.Add(new KeyValuePair<string, string>(fileName, parentFileName));
            fHost.RefreshProjectGroup();
        }

        /// <summary>
        /// This stub's project close does nothing and always answers true, unlike the IDE, which
        /// closes the project.
        /// </summary>
        public bool Close(bool forceClosed)
        {
            return true;
        }
    }

    internal sealed class ProjectGroup : IOTAProjectGroup
    {
        private readonly HostForm fHost;

        public ProjectGroup(HostForm host, string fileName)
        {
            fHost = host;
            FileName = fileName;
            Projects = new List<Project>();
        }

        public string FileName { get; private set; }
        public List<Project> Projects { get; private set; }
        public IOTAProject ActiveProject { get; set; }

        public int ProjectCount
        {
            get { return Projects.Count; }
        }

        public bool Close(bool forceClosed)
        {
            fHost.CloseProjectGroup();
            return true;
        }

        /// <summary>
        /// The projects a .groupproj names in its Projects items, relative to the group file.
        /// </summary>
        public static IEnumerable<string> ReadGroupProjects(string fileName)
        {
            if (!String.Equals(Path.GetExtension(fileName), ".groupproj", StringComparison.OrdinalIgnoreCase))
                return new string[0];
            var folder = Path.GetDirectoryName(fileName);
            return XDocument.Load(fileName).Descendants().Where(e => e.Name.LocalName == "Projects")
                .Select(e => (string)e.Attribute("Include")).Where(s => !String.IsNullOrEmpty(s))
                .Select(s => Path.GetFullPath(Path.Combine(folder, s.Replace('\\', Path.DirectorySeparatorChar))))
                .ToArray();
        }
    }
}
