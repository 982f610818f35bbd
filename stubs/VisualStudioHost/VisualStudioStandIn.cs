// Stand-in for Visual Studio's automation object (EnvDTE.DTE), which only the running IDE hands
// out. Castle.Core interface proxies play the members that the package and the template wizard of
// 005_IdeBridge call: the version, the main window handle, the toolbox window with its tabs and
// items, the solution (open, save, close, add a project from a template) and projects and project
// items that write to disk. Any other member throws NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Castle.DynamicProxy;
using EnvDTE;

namespace VisualStudioHost
{
    public class VisualStudioStandIn
    {
        private const string ToolboxWindowKind = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}";
        private const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        private readonly List<Project> fProjects = new List<Project>();
        private string fSolutionFile = string.Empty;

        public VisualStudioStandIn(string version, IntPtr mainWindowHandle)
        {
            Version = version;
            MainWindowHandle = mainWindowHandle;
            DTE = Play<_DTE>(
                ("get_Version", a => Version),
                ("get_MainWindow", a => Play<Window>(("get_HWnd", b => MainWindowHandle))),
                ("get_Windows", a => Play<EnvDTE.Windows>(("Item", b => GetWindow(b[0])))),
                ("get_Solution", a => CreateSolution()));
        }

        public _DTE DTE { get; }

        /// <summary>The DTE version string, e.g. "15.0" for Visual Studio 2017.</summary>
        public string Version { get; }

        public IntPtr MainWindowHandle { get; }

        /// <summary>The solution file that is open, "" when there is none.</summary>
        public string SolutionFile { get { return fSolutionFile; } }

        /// <summary>The toolbox: tab name to the names of its items.</summary>
        public IDictionary<string, List<string>> ToolboxTabs { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Adds a project file that the IDE has expanded from a template to the solution.
        /// </summary>
        public Project AddProject(string projectFile)
        {
            var projectFolder = Path.GetDirectoryName(projectFile);
            var items = CreateProjectItems(projectFolder, new List<ProjectItem>());
            var project = Play<Project>(
                ("get_Name", a => Path.GetFileNameWithoutExtension(projectFile)),
                ("get_FullName", a => projectFile),
                ("get_DTE", a => DTE),
                ("get_ProjectItems", a => items),
                // The stand-in has no reference model (VSProject2), and every item is on disk
                // already when the project is saved.
                ("get_Object", a => null),
                ("Save", a => null));
            fProjects.Add(project);
            return project;
        }

        private Window GetWindow(object kind)
        {
            if (!string.Equals(kind as string, ToolboxWindowKind, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("No window of kind " + kind);
            var toolbox = Play<ToolBox>(("get_ToolBoxTabs", a => Play<ToolBoxTabs>(
                ("GetEnumerator", b => ToolboxTabs.Keys.ToList().Select(CreateToolboxTab).GetEnumerator()))));
            return Play<Window>(("get_Object", a => toolbox));
        }

        private ToolBoxTab CreateToolboxTab(string tabName)
        {
            var itemNames = ToolboxTabs[tabName];
            return Play<ToolBoxTab>(
                ("get_Name", a => tabName),
                ("get_ToolBoxItems", a => Play<ToolBoxItems>(
                    ("GetEnumerator", b => itemNames.ToList().Select(name => Play<ToolBoxItem>(
                        ("get_Name", c => name),
                        ("Delete", c => { itemNames.Remove(name); return null; }))).GetEnumerator()))));
        }

        private Solution CreateSolution()
        {
            return Play<Solution>(
                ("get_FullName", a => fSolutionFile),
                ("get_Projects", a => Play<Projects>(
                    ("get_Count", b => fProjects.Count),
                    ("GetEnumerator", b => fProjects.ToList().GetEnumerator()))),
                ("Open", a => { OpenSolution((string)a[0]); return null; }),
                ("SaveAs", a => { SaveSolution((string)a[0]); return null; }),
                ("Close", a => { fProjects.Clear(); fSolutionFile = string.Empty; return null; }),
                ("AddFromTemplate", a => AddFromTemplate((string)a[0], (string)a[1], (string)a[2])));
        }

        /// <summary>
        /// Copies the template's project file into the destination folder under the project's name.
        /// </summary>
        private Project AddFromTemplate(string templateFile, string destination, string projectName)
        {
            Directory.CreateDirectory(destination);
            var projectFile = Path.Combine(destination, projectName + Path.GetExtension(templateFile));
            File.Copy(templateFile, projectFile);
            return AddProject(projectFile);
        }

        /// <summary>Writes the solution with one Project line for each project.</summary>
        private void SaveSolution(string solutionFile)
        {
            var solutionFolder = Path.GetDirectoryName(Path.GetFullPath(solutionFile));
            var text = new StringBuilder();
            text.AppendLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            foreach (var project in fProjects)
            {
                var relativePath = MakeRelative(solutionFolder, project.FullName);
                text.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"", CSharpProjectKind, project.Name, relativePath, Guid.NewGuid().ToString("B").ToUpperInvariant()).AppendLine();
                text.AppendLine("EndProject");
            }
            File.WriteAllText(solutionFile, text.ToString());
            fSolutionFile = solutionFile;
        }

        /// <summary>Opens a solution file and loads the projects its Project lines name.</summary>
        private void OpenSolution(string solutionFile)
        {
            var lines = File.ReadAllLines(solutionFile);
            fProjects.Clear();
            fSolutionFile = solutionFile;
            var solutionFolder = Path.GetDirectoryName(Path.GetFullPath(solutionFile));
            foreach (var line in lines)
            {
                var match = Regex.Match(line, "^Project\\(\"[^\"]*\"\\) = \"[^\"]*\", \"([^\"]*)\"");
                if (!match.Success) continue;
                var projectFile = Path.Combine(solutionFolder, match.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar));
                if (File.Exists(projectFile)) AddProject(projectFile);
            }
        }

        private static string MakeRelative(string folder, string file)
        {
            var relative = new Uri(folder + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(Path.GetFullPath(file)));
            return Uri.UnescapeDataString(relative.ToString()).Replace('/', '\\');
        }

        /// <summary>The items of a project or folder. AddFolder creates the folder on disk.</summary>
        private ProjectItems CreateProjectItems(string folder, List<ProjectItem> children)
        {
            return Play<ProjectItems>(
                ("GetEnumerator", a => children.ToList().GetEnumerator()),
                ("AddFolder", a =>
                {
                    var path = Path.Combine(folder, (string)a[0]);
                    Directory.CreateDirectory(path);
                    return AddItem(children, path);
                }),
                ("AddFromFile", a =>
                {
                    var path = (string)a[0];
                    if (!File.Exists(path)) throw new FileNotFoundException("The file is not on disk.", path);
                    return AddItem(children, path);
                }));
        }

        private ProjectItem AddItem(List<ProjectItem> siblings, string path)
        {
            var items = CreateProjectItems(path, new List<ProjectItem>());
            var properties = new Dictionary<string, object>
            {
                { "FullPath", path },
                { "BuildAction", 0 },
                { "CopyToOutputDirectory", 0 },
                { "CustomTool", string.Empty },
                { "CustomToolNamespace", string.Empty }
            };
            var item = Play<ProjectItem>(
                ("get_Name", a => Path.GetFileName(path)),
                ("get_ProjectItems", a => items),
                ("get_Properties", a => Play<Properties>(
                    ("GetEnumerator", b => properties.Keys.ToList().Select(name => Play<Property>(
                        ("get_Name", c => name),
                        ("get_Value", c => properties[name]),
                        ("set_Value", c => { properties[name] = c[0]; return null; }))).GetEnumerator()))),
                // The stand-in has no code generators, so running the custom tool changes nothing.
                ("get_Object", a => Play<VSLangProj.VSProjectItem>(("RunCustomTool", b => null))));
            siblings.Add(item);
            return item;
        }

        private static T Play<T>(params (string Member, Func<object[], object> Call)[] members) where T : class
        {
            return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), new Members(typeof(T).Name, members));
        }

        /// <summary>Answers each call by the member's name; a member that is not played throws.</summary>
        private sealed class Members : IInterceptor
        {
            private readonly string fInterfaceName;
            private readonly Dictionary<string, Func<object[], object>> fCalls;

            public Members(string interfaceName, (string Member, Func<object[], object> Call)[] members)
            {
                fInterfaceName = interfaceName;
                fCalls = members.ToDictionary(m => m.Member, m => m.Call);
            }

            public void Intercept(IInvocation invocation)
            {
                Func<object[], object> call;
                if (!fCalls.TryGetValue(invocation.Method.Name, out call))
                    throw new NotImplementedException(fInterfaceName + "." + invocation.Method.Name + " is not played by the Visual Studio stand-in");
                invocation.ReturnValue = call(invocation.Arguments);
            }
        }
    }
}
