/*
 * Generates a wizard's files into the active IDE project. PrepareGenerator must run first to pick
 * the active project. CreateProject then asks the engine for the items and picks a $counter$ value
 * so that no generated name clashes with a file already in the project folder. It writes each
 * root-level content item there and adds it to the project. A file whose name starts with the
 * preceding top-level file's name without its extension is added under that file, e.g.
 * Form1.Designer.cs under Form1.cs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Borland.Studio.ToolsAPI;
using BranoMex.Everwood;

namespace Everwood.Templates
{
    internal sealed partial class WizardProjectGenerator : ProjectWizardBase
    {
        private const string MESSAGE_PROJECT_REQUIRED = "To run successfull this Wizard requires an open project";

        private readonly string fTemplateCategory;
        private readonly RadStudioIdeServices fIdeService;
        private IOTAProject fCurrentProject;

        public WizardProjectGenerator(string templateCategory, IWizardEngine wizard, RadStudioIdeServices ide, IStorageService storage)
        {
            fTemplateCategory = templateCategory;
            fWizardEngine = wizard;
            fIdeService = ide;
            fStorageService = storage;
        }

        /// <summary>
        /// Splits at the last dot: "Form1.Designer.cs" gives "Form1.Designer" and "cs"; "Makefile"
        /// and "Unit." keep the whole name and get an empty extension.
        /// </summary>
        private static void SplitIemName(string fullName, out string name, out string ext)
        {
            int dotIndex = fullName.LastIndexOf('.');
            int length = fullName.Length;
            if (dotIndex < 0 || dotIndex == length - 1)
            {
                name = fullName;
                ext = string.Empty;
                return;
            }

            name = fullName.Substring(0, dotIndex);
            ext = fullName.Substring(dotIndex + 1, length - dotIndex - 1);
        }

        public void PrepareGenerator()
        {
            // Throws WizardException unless there is a project group with at least one project and
            // an active project; fCurrentProject is where CreateProject writes.
            IOTAProjectGroup projectGroup = BorlandIDE.ModuleServices.MainProjectGroup;
            if (projectGroup == null || projectGroup.ProjectCount == 0)
                throw new WizardException(MESSAGE_PROJECT_REQUIRED);

            fCurrentProject = projectGroup.ActiveProject;
            if (fCurrentProject == null)
                throw new WizardException(MESSAGE_PROJECT_REQUIRED);
        }

        public void FinalizeGenerator()
        {
        }

        public bool CreateProject(IDictionary<string, string> replacements)
        {
            // Files go into the folder of the active project file; existing names are compared
            // without regard to case.
            string projectFolder = fStorageService.GetFolderName(((IOTAModule)fCurrentProject).FileName);
            var existingFiles = new HashSet<string>(
                fStorageService.GetFiles(projectFolder).Select(x => fStorageService.GetFileName(x)),
                StringComparer.OrdinalIgnoreCase);

            // A first pass only collects content item names that contain $counter$, so the counter
            // can be chosen before the real generation.
            IList<IProjectItem> projectItems = fWizardEngine.EnumerateProjectItems(string.Empty, replacements);
            var counterNames = new List<string>(projectItems?.Count ?? 0);
            if (projectItems != null)
            {
                foreach (IProjectItem item in projectItems)
                {
                    if (!(item is IContentItem))
                        continue;

                    string name = item.Name;
                    if (name != null && name.Contains("$counter$"))
                        counterNames.Add(name);
                }
            }

            // Tries counter 0, 1, 2 and so on, where 0 means an empty suffix. Example: with
            // "Unit$counter$.pas", and Unit.pas and Unit1.pas already present, "" and "1" clash
            // and the loop stops at "2". With no counter names it stops on the first pass with an
            // empty suffix.
            int counter = 0;
            string counterText = null;
            bool nameExists = true;
            while (nameExists)
            {
                counterText = counter != 0 ? counter.ToString(CultureInfo.InvariantCulture) : string.Empty;
                nameExists = false;
                foreach (string name in counterNames)
                {
                    if (existingFiles.Contains(name.Replace("$counter$", counterText)))
                    {
                        nameExists = true;
                        break;
                    }
                }
                if (nameExists)
                    counter++;
            }

            // Puts the chosen suffix back into replacements so that the real generation uses it.
            SettingsHelper.SetValue(replacements, "$counter$", counterText);

            List<IProjectItem> generatedItems = fWizardEngine.GenerateProjectItems(string.Empty, replacements);
            // The parent grouping below depends on this order, since each item is compared only
            // with the last top-level item before it.
            generatedItems?.Sort(new ProjectItemComparer());

            // Start values that a file name is not expected to begin with, so the first written
            // file becomes a top-level file.
            string parentName = "<<>>";
            string parentFile = "<<>>";
            if (generatedItems != null)
            {
                foreach (IProjectItem item in generatedItems)
                {
                    var contentItem = item as IContentItem;
                    if (contentItem == null)
                        continue;

                    // Items with a Path are skipped; only items for the project root are written.
                    if (!string.IsNullOrEmpty(item.Path))
                        continue;

                    string fileName = fStorageService.CombinePath(projectFolder, item.Name);
                    try
                    {
                        fStorageService.WriteBinaryFile(fileName, contentItem.Contents);
                        if (item.Name.StartsWith(parentName, StringComparison.OrdinalIgnoreCase))
                        {
                            // parentFile is the bare item name, not the full path.
                            fCurrentProject.AddFile(fileName, parentFile);
                        }
                        else
                        {
                            string extension;
                            SplitIemName(item.Name, out parentName, out extension);
                            parentFile = item.Name;
                            fCurrentProject.AddFile(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed file is reported and the loop goes on; later files are still
                        // written and the method still returns true.
                        fIdeService.ShowMessage(fTemplateCategory, string.Format("Error: File {0} was not created\r\n{1}", item.Name, ex));
                    }
                }
            }

            return true;
        }
    }
}
