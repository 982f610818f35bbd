/*
 * Writes a wizard template's files to disk and opens the resulting project in the IDE.
 * ApplicationGenerator is used in three steps: PrepareGenerator offers to close the open project
 * group, CreateProject picks a root folder and writes the main project and then each subproject,
 * and FinalizeGenerator opens the root project file recorded during writing. Each write pass
 * removes the template-info subtree, sorts the items, creates folders level by level, then writes
 * the content files. The recorded root file name is the state shared between writing and
 * FinalizeGenerator.
 */
namespace Everwood.Templates {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using Borland.Studio.ToolsAPI;
	using BranoMex.Everwood;
	using Microsoft.Win32;

	internal enum WizardKind : int {
		Application = 0,
		Module = 1
	}

	internal static class TemplateKeys {
		/// <summary>
		/// The {0} placeholder is filled with String.Format, so one pattern yields a distinct key
		/// per index.
		/// </summary>
		public const string KEY_GUID = "$guid{0}$";
		public const string KEY_PROJECT_NAME = "$name$";
		public const string KEY_PROJECT_SAFE_NAME = "$safename$";
		public const string KEY_PROJECT_LOCATION = "$location$";

		public const string MESSAGE_CAPTION = "BranoMex Template Wizard";
		public const string MESSAGE_CANNOT_PROCESS_TEMPLATE = "Wizard definition for this template was not found";
		public const string MESSAGE_CANNOT_CREATE_PROJECT = "Wizard cannot create project for {0} subproject definition";
	}

	internal interface ProjectGenerator {
		void PrepareGenerator();
		void FinalizeGenerator();
		bool CreateProject(IDictionary<string, string> replacements);
	}

	#region WizardProjectGenerator
	internal sealed partial class WizardProjectGenerator : ProjectGenerator {
		public sealed class ProjectItemComparer : IComparer<IProjectItem> {
			public int Compare(IProjectItem x, IProjectItem y)
			{
				// Items are ordered first by the numeric value of ItemType, then by path, then by
				// name.
				var result = (int)x.ItemType - (int)y.ItemType;
				if (result != 0)
					return result;

				result = string.Compare(x.Path, y.Path);
				if (result != 0)
					return result;

				// Names shorter than three characters, or null, are compared whole and
				// case-insensitively, without splitting off an extension.
				if ((x.Name?.Length ?? 0) < 3 || (y.Name?.Length ?? 0) < 3)
					return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

				string nameX;
				string extX;
				SplitIemName(x.Name, out nameX, out extX);
				string nameY;
				string extY;
				SplitIemName(y.Name, out nameY, out extY);

				result = string.Compare(nameX, nameY, StringComparison.OrdinalIgnoreCase);
				if (result != 0)
					return result;

				// Among items with the same base name, the one whose extension equals "pas" sorts
				// first, whatever the other extension is.
				var isDprX = (string.Compare(extX, "pas", StringComparison.OrdinalIgnoreCase) == 0);
				var isDprY = (string.Compare(extY, "pas", StringComparison.OrdinalIgnoreCase) == 0);

				// The XOR is true only when exactly one side is "pas". When both are, the items
				// count as equal.
				if (isDprX ^ isDprY)
					return (isDprX) ? -1 : 1;
				if (isDprX)
					return 0;

				return string.Compare(extX, extY, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
	#endregion WizardProjectGenerator

	#region ApplicationGenerator
	internal sealed partial class ApplicationGenerator : ProjectGenerator {
		public sealed class ProjectItemComparer : IComparer<IProjectItem> {
			public int Compare(IProjectItem x, IProjectItem y)
			{
				var result = (int)x.ItemType - (int)y.ItemType;
				if (result != 0)
					return result;

				// The path comparison here is culture-sensitive and case-sensitive, while the name
				// comparison below ignores case.
				result = string.Compare(x.Path, y.Path);
				if (result != 0)
					return result;

				return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
			}
		}

		private readonly string fTemplateCategory;
		private readonly RadStudioIdeServices fIdeService;

		/// <summary>
		/// Reset at the start of each public CreateProject run and filled while files are written.
		/// FinalizeGenerator reads it to decide what to open.
		/// </summary>
		private string fRootProjectFileName;
		private string fRootProjectFolder;

		/// <summary>
		/// Returns false only when the user answers No. It returns true when there is no group,
		/// when the group is unnamed and holds no projects, or after the group has been closed.
		/// </summary>
		private bool CloseCurrentProjectGroup()
		{
			var currentGroup = BorlandIDE.ModuleServices.MainProjectGroup;

			if (currentGroup == null)
				return true;

			if (String.IsNullOrEmpty(currentGroup.FileName) && currentGroup.ProjectCount == 0)
				return true;

			var groupName = fStorageService.GetFileName(currentGroup.FileName);
			var message = String.Format("Close {0} project group?", String.IsNullOrEmpty(groupName) ? "currently open" : groupName);
			if (MessageBox.Show(message, TemplateKeys.MESSAGE_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				return false;
			currentGroup.Close(true);
			return true;
		}

		/// <summary>
		/// Group files (.bdsgroup, .bpg, .groupproj) always replace the recorded name. Project
		/// files (.bdsproj, .dpr) are recorded only while nothing is recorded yet. Writing a.dpr
		/// then g.groupproj leaves g.groupproj; writing g.groupproj then a.dpr also leaves
		/// g.groupproj.
		/// </summary>
		private void SetProjectFileName(string projectItemName)
		{
			if (string.IsNullOrEmpty(projectItemName))
				return;

			if (projectItemName.EndsWith(".bdsgroup", StringComparison.OrdinalIgnoreCase)
				|| projectItemName.EndsWith(".bpg", StringComparison.OrdinalIgnoreCase)
				|| projectItemName.EndsWith(".groupproj", StringComparison.OrdinalIgnoreCase)) {
					fRootProjectFileName = projectItemName;
					return;
			}

			if (!string.IsNullOrEmpty(fRootProjectFileName))
				return;

			if (projectItemName.EndsWith(".bdsproj", StringComparison.OrdinalIgnoreCase)
				|| projectItemName.EndsWith(".dpr", StringComparison.OrdinalIgnoreCase))
				fRootProjectFileName = projectItemName;
		}

		/// <summary>
		/// Collects the folder itself plus every item whose Path equals the folder's combined path,
		/// recursing into subfolders, so the whole subtree is gathered.
		/// </summary>
		private void CleanProjectSubtree(IList<IProjectItem> projectTree, IList<IProjectItem> itemsToRemove, IProjectItem entryFolder)
		{
			if (entryFolder == null)
				return;

			itemsToRemove.Add(entryFolder);
			var entryPath = fStorageService.CombinePath(entryFolder.Path, entryFolder.Name);
			if (projectTree != null)
				foreach (var item in projectTree) {
					if (!string.Equals(item.Path, entryPath, StringComparison.OrdinalIgnoreCase))
						continue;

					if (item.ItemType == TemplateItemType.Folder)
						CleanProjectSubtree(projectTree, itemsToRemove, item);
					else
						itemsToRemove.Add(item);
				}
		}

		/// <summary>
		/// Items are removed only after collection finishes, because removing them during the
		/// recursive enumeration would change the list being iterated. A null folder removes
		/// nothing.
		/// </summary>
		private void CleanProjectTree(IList<IProjectItem> projectTree, IProjectItem entryFolder)
		{
			IList<IProjectItem> itemsToRemove = new List<IProjectItem>();
			CleanProjectSubtree(projectTree, itemsToRemove, entryFolder);
			if (itemsToRemove != null)
				foreach (var item in itemsToRemove)
					projectTree.Remove(item);
		}

		private void CreateProject(string projectCode, IDictionary<string, string> replacements)
		{
			// Выделяем файлы
			var projectTree = fWizardEngine.GenerateProjectItems(projectCode, replacements);

			// Очищаем дерево проекта от служебных элементов
			IFolderItem templateInfo = null;
			// Only the first folder named _templateinfo (in any case) is dropped, together with
			// its contents.
			if (projectTree != null)
				foreach (var item in projectTree)
					if ((item is IFolderItem) && string.Equals(item.Name, WizardSettingNames.FOLDER, StringComparison.OrdinalIgnoreCase)) {
						templateInfo = (IFolderItem)item;
						break;
					}
			CleanProjectTree(projectTree, templateInfo);

			// Сортируем дерево проекта, чтобы положить файлы в правильные папки
			if (projectTree != null)
				projectTree.Sort(new ProjectItemComparer());

			// Создаем папки для проекта в файловой системе
			var folders = new Dictionary<string, string>();
			// The empty key maps top-level items, whose Path is empty, to the root project folder.
			folders.Add(string.Empty, fRootProjectFolder);

			var currentLevel = new List<IFolderItem>();
			if (projectTree != null)
				foreach (var item in projectTree)
					if (item is IFolderItem)
						currentLevel.Add((IFolderItem)item);

			var anyFolders = true;
			// Each pass handles only folders whose parent Path already has a mapping and defers
			// the rest. A folder with empty Path is created in the first pass, and its children,
			// whose Path equals the parent's combined key, in the next. The loop ends when a pass
			// maps nothing, so folders whose parent never resolves stay unmapped.
			while (anyFolders && (currentLevel.Count > 0)) {
				anyFolders = false;

				var nextLevel = new List<IFolderItem>();
				foreach (var item in currentLevel)
					if (!folders.ContainsKey(item.Path)) {
						nextLevel.Add(item);
						continue;
					} else {
						var folderName = fStorageService.CombinePath(item.Path, item.Name);
						var folderPath = fStorageService.CombinePath(fRootProjectFolder, folderName);
						if (fStorageService.FolderExists(folderPath))
							folders.Add(folderName, folderPath);
						else
							try {
								fStorageService.CreateFolder(folderPath);
								folders.Add(folderName, folderPath);
							} catch(Exception) {
								// If the folder cannot be created, its key points at the root
								// folder, so its files are written there instead.
								folders.Add(folderName, fRootProjectFolder);
							}
						anyFolders = true;
					}
				currentLevel = nextLevel;
			}

			if (projectTree != null)
				foreach (var item in projectTree)
					if (item is IContentItem) {
						var file = (IContentItem)item;
						// The target folder is looked up by the file's Path in the map built
						// above. A failed write is reported to the IDE and the loop moves on to
						// the next file.
						var fname = fStorageService.CombinePath(folders[file.Path], file.Name);

						try {
							fStorageService.WriteBinaryFile(fname, file.Contents);
							// The full written path is passed in, so the recorded root file name
							// is ready to open.
							SetProjectFileName(fname);
						} catch (Exception) {
							fIdeService.ShowMessage(fTemplateCategory, string.Format("Error: File {0} was not created", file.Name));
						}
					}

			// The engine's own project files are generated only after all template items are on
			// disk, and each logged error is shown as an IDE message.
			fWizardEngine.GenerateProjectFiles(projectCode);
			var log = fWizardEngine.GetErrorLog();
			if (log != null)
				foreach (var error in log)
					fIdeService.ShowMessage(fTemplateCategory, string.Format("Error: {0}", error));
		}

		public bool CreateProject(IDictionary<string, string> replacements)
		{
			fRootProjectFileName = string.Empty;
			fRootProjectFolder = SettingsHelper.GetValue(replacements, TemplateKeys.KEY_PROJECT_LOCATION);

			var folderCreated = false;
			// The configured location is tried first. On failure, the fallback is the Personal
			// folder combined with the safe name, for example a failed "X:\Proj" becomes
			// "<Personal>\MyApp". If that second attempt also fails, generation stops and returns
			// false.
			try {
				fStorageService.CreateFolder(fRootProjectFolder);
				folderCreated = true;
			} catch (Exception) {
				var defaultFolder = fStorageService.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
					SettingsHelper.GetValue(replacements, TemplateKeys.KEY_PROJECT_SAFE_NAME));
				fIdeService.ShowMessage(fTemplateCategory,
					string.Format("Error: It is not possible to create configured project folder '{0}'. Folder '{1}' will be used", fRootProjectFolder, defaultFolder));
				fRootProjectFolder = defaultFolder;
			}

			if (!folderCreated)
				try {
					fStorageService.CreateFolder(fRootProjectFolder);
				} catch (Exception) {
					fIdeService.ShowMessage(fTemplateCategory,
						string.Format("Error: It is not possible to create folder '{0}'.", fRootProjectFolder));
					fIdeService.ShowMessage(fTemplateCategory,
						string.Format("Error: Project generation aborted"));
					return false;
				}

			// The empty code selects the main project. Subprojects follow and share the same
			// replacements and root folder.
			var mainProjectCode = String.Empty;
			CreateProject(mainProjectCode, replacements);
			var subProjects = fWizardEngine.GetSubprojectsCodes();
			if (subProjects != null)
				foreach (var subProject in subProjects)
					CreateProject(subProject, replacements);

			return true;
		}

		public ApplicationGenerator(string templateCategory, IWizardEngine wizard, RadStudioIdeServices ide, IStorageService storage)
		{
			fTemplateCategory = templateCategory;
			fWizardEngine = wizard;
			fIdeService = ide;
			fStorageService = storage;
		}

		/// <summary>
		/// Signals that the user refused to close the current group by throwing GeneratorException.
		/// </summary>
		public void PrepareGenerator()
		{
			if (!CloseCurrentProjectGroup())
				throw new GeneratorException();
		}

		/// <summary>
		/// Opens a project only when a root file was recorded. If the IDE action service cannot be
		/// obtained, nothing happens.
		/// </summary>
		public void FinalizeGenerator()
		{
			if (!string.IsNullOrEmpty(fRootProjectFileName))
				(BorlandIDE.GetService(typeof(IOTAActionService)) as IOTAActionService)?.OpenProject(fRootProjectFileName, false);
		}
	}
	#endregion ApplicationGenerator

	internal static class WizardSettingNames {
		/// <summary>
		/// {0} is filled by String.Format to build a per-item registry path.
		/// </summary>
		public const string REGISTRY_KEY = "SOFTWARE\\BranoMex\\Everwood\\Template Engine\\{0}";
		public const string FILENAME = "*.config";
		/// <summary>
		/// Template folder name whose subtree CreateProject strips before writing.
		/// </summary>
		public const string FOLDER = "_templateinfo";
		public const string COUNTER = "$counter$";
		public const string DEFAULT_PROJECT_NAME = "New Project";

		public const string WIZARD_KIND_MODULE = "Module";

		public const string XML_ID = "Id";
		public const string XML_KIND = "Kind";
		public const string XML_NAME = "Name";
		public const string XML_AUTHOR = "Author";
		public const string XML_COMMENT = "Comment";
		public const string XML_GLYPH = "Icon";
		public const string XML_WIZARD_ID = "WizardId";
		public const string XML_CATEGORY_ID = "CategoryId";
		public const string XML_CATEGORY_NAME = "CategoryName";
		public const string XML_DEFAULT_NAME = "DefaultName";
		public const string XML_TEMPLATE_FOLDER = "TemplateFolder";
		public const string XML_WIZARD_DATA = "AdditionalSettings";
		public const string XML_RAD_MIN_VERSION = "MinVersion";
		public const string XML_RAD_MAX_VERSION = "MaxVersion";
	}

	/// <summary>
	/// Thrown by PrepareGenerator when the user declines to close the open project group. The last
	/// constructor supports serialization.
	/// </summary>
	internal class GeneratorException : WizardException {
		public GeneratorException() : base()
		{
		}

		public GeneratorException(string message) : base(message)
		{
		}

		public GeneratorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public GeneratorException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
