// Stand-in for Visual Studio's "New Project" run of a project template that names a wizard: it
// reads the .vstemplate, loads the wizard its WizardExtension names, calls RunStarted with the
// replacements and wizard data the template carries, expands the project file, and then calls
// ProjectFinishedGenerating and RunFinished, with VisualStudioStandIn as the IDE's DTE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.VisualStudio.TemplateWizard;

namespace VisualStudioHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: VisualStudioHost <template.vstemplate> <solution folder> [project name] [DTE version, default 15.0]");
                return 2;
            }
            var templateFile = Path.GetFullPath(args[0]);
            var template = XDocument.Load(templateFile).Root;
            Func<string, XElement> child = name => template.Descendants().FirstOrDefault(e => e.Name.LocalName == name);

            var projectName = args.Length > 2 ? args[2] : (string)child("DefaultName") ?? "Project1";
            var version = args.Length > 3 ? args[3] : "15.0";
            var projectFolder = Path.Combine(Path.GetFullPath(args[1]), projectName);
            var wizardData = child("WizardData");
            // Only these four parameters exist here, with $targetframeworkversion$ fixed at 4.8
            // and $safeprojectname$ equal to the unchanged project name; Visual Studio supplies
            // many more, such as $guid1$ and $year$, and strips unsafe characters from the safe
            // name.
            var replacements = new Dictionary<string, string>
            {
                { "$projectname$", projectName },
                { "$safeprojectname$", projectName },
                { "$targetframeworkversion$", "4.8" },
                { "$wizarddata$", wizardData == null ? string.Empty : string.Concat(wizardData.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting))) }
            };

            var extension = child("WizardExtension");
            var wizardType = Assembly.Load((string)extension.Elements().First(e => e.Name.LocalName == "Assembly"))
                .GetType((string)extension.Elements().First(e => e.Name.LocalName == "FullClassName"), true);
            var wizard = (IWizard)Activator.CreateInstance(wizardType);

            using (var mainWindow = new Form { Text = "Visual Studio (stand-in)" })
            {
                var ide = new VisualStudioStandIn(version, mainWindow.Handle);
                Console.WriteLine("RunStarted: {0} for project {1} (Visual Studio {2})", wizardType.FullName, projectName, version);
                try
                {
                    wizard.RunStarted(ide.DTE, replacements, WizardRunKind.AsNewProject, new object[] { templateFile });
                }
                catch (WizardCancelledException)
                {
                    Console.WriteLine("The wizard cancelled the project.");
                    return 1;
                }
                catch (Exception e)
                {
                    // The IDE reports a failing wizard and creates no project.
                    Console.WriteLine("The wizard failed: {0}", e);
                    return 1;
                }

                // Only the Project element's own file is expanded; Visual Studio also creates the
                // ProjectItem files that the template lists inside that element.
                var projectElement = child("Project");
                var source = Path.Combine(Path.GetDirectoryName(templateFile), (string)projectElement.Attribute("File"));
                var text = File.ReadAllText(source);
                if ((string)projectElement.Attribute("ReplaceParameters") == "true")
                    text = Regex.Replace(text, @"\$[A-Za-z0-9_]+\$", m => replacements.TryGetValue(m.Value.ToLowerInvariant(), out var value) ? value : m.Value);
                Directory.CreateDirectory(projectFolder);
                var projectFile = Path.Combine(projectFolder, projectName + Path.GetExtension(source));
                File.WriteAllText(projectFile, text);
                var project = ide.AddProject(projectFile);

                Console.WriteLine("ProjectFinishedGenerating: {0}", projectFile);
                wizard.ProjectFinishedGenerating(project);
                wizard.RunFinished();
                Console.WriteLine("RunFinished: solution {0}", ide.SolutionFile);
                return 0;
            }
        }
    }
}
