/*
 * Runs a Visual Studio project-template wizard through the IWizard callbacks, which must come in
 * order. RunStarted turns the DTE version into a year and a number and builds a fresh wizard
 * engine. It fills the engine's settings from the $wizarddata$ XML and defaults, loads a
 * definition from folders read from the registry, and shows the WPF host window. Afterwards it
 * copies $-delimited settings back into the replacements dictionary. ProjectFinishedGenerating
 * later uses that engine and the dictionary it kept to add the main project's GUID, generate items
 * for the main project and each subproject code, and save the solution, optionally reloading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Xml;
using BranoMex.Everwood.RadStudio.Wizard;
using EnvDTE;
using IdeBridge;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using ProjectItems2;
using VSLangProj;
using VSLangProj80;

namespace BranoMex.Everwood.VisualStudio {
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class Wizard : IWizard {
		/// <summary>
		/// Combined with the version year into fIdeName, which selects the registry key holding
		/// definition folders.
		/// </summary>
		private const string IDE_NAME = "Visual Studio";
		private const string IDE_CODE = "VS";
		// Held as object: HostWindow is a WPF window, and a field of its type would keep the wizard
		// from loading where WPF is absent.
		private object fWizardForm;
		private string fIdeName;
		/// <summary>
		/// Stays -1 when RunStarted does not recognise the DTE version, which still counts as below
		/// 11 for the status form.
		/// </summary>
		private int fIdeVersion;
		/// <summary>
		/// The dictionary Visual Studio passed to RunStarted, kept so ProjectFinishedGenerating can
		/// add $mainprojectid$ and hand it to the engine.
		/// </summary>
		private IDictionary<string, string> fReplacementsDictionary;
		private StatusForm fStatusForm;

		internal delegate void SleepCallback();

		/// <summary>
		/// Replaces each character other than ASCII letters, digits, '.' and '_' with '_', keeping
		/// the length, so "My-App 2" becomes "My_App_2"; non-ASCII letters are replaced too.
		/// </summary>
		private static string FixupName(string name) {
			var sb = new StringBuilder(name);
			for (int i = 0, j = sb.Length; i < j; i++) {
				switch (sb[i]) {
					case '.':
					case '_':
						break;
					default:
						if ((sb[i] >= 'A' && sb[i] <= 'Z') || (sb[i] >= 'a' && sb[i] <= 'z') || (sb[i] >= '0' && sb[i] <= '9')) break;
						sb[i] = '_';
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Sleeps on a pool thread and waits in 250 ms slices, pumping messages between them, so a
		/// 2000 ms wait still lets the UI process input about eight times.
		/// </summary>
		private static void Sleep(int millisecondsTimeout) {
			SleepCallback innerAction = delegate { System.Threading.Thread.Sleep(millisecondsTimeout); };
			var resetEvent = innerAction.BeginInvoke(null, null);
			while (true) {
				if (resetEvent.AsyncWaitHandle.WaitOne(250, false)) break;
				System.Windows.Forms.Application.DoEvents();
			}
			// Handles messages that arrived during the final slice.
			System.Windows.Forms.Application.DoEvents();
		}

		private static void ProvideDefaultWizardSettings(IDictionary<string, string> templateSettings, IDictionary<string, string> replacementsDictionary) {
			SettingsHelper.SetValue(templateSettings, "$rosdk$", PathConstants.ROPath);
			SettingsHelper.SetValue(templateSettings, "$dataabstract$", PathConstants.DAPath);

			// A new GUID on every run, in the braced "B" format.
			templateSettings.Add("$newid$", Guid.NewGuid().ToString("B"));

			SettingsHelper.SetValue(templateSettings, "$targetframeworkversion$", SettingsHelper.GetValue(replacementsDictionary, "$targetframeworkversion$"));
			SettingsHelper.SetValue(templateSettings, "$projectname$", SettingsHelper.GetValue(replacementsDictionary, "$projectname$"));
			// The safe project name is forced through FixupName before templates see it.
			SettingsHelper.SetValue(templateSettings, "$safeprojectname$", FixupName(SettingsHelper.GetValue(replacementsDictionary, "$safeprojectname$")));
		}

		/// <summary>
		/// Each child of the XML root becomes a setting named after the node, with its inner markup
		/// kept as the value. Empty or malformed data leaves the settings as they were, and
		/// external resources are never resolved.
		/// </summary>
		private static void ExtractWizardSettings(IDictionary<string, string> templateSettings, string rawWizardData) {
			if (string.IsNullOrEmpty(rawWizardData)) return;
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			try {
				doc.LoadXml(rawWizardData);
			} catch (XmlException) {
				return;
			}
			var el = doc.DocumentElement;
			// Every child node is copied, text and comment nodes included, under names such as
			// "#text".
			if (el != null) foreach (XmlNode child in el) SettingsHelper.SetValue(templateSettings, child.Name, child.InnerXml);
		}

		/// <summary>
		/// Copies only keys longer than two characters that both start and end with '$',
		/// lower-casing them, so "$ProjectTitle$" lands as "$projecttitle$" and "$$" is skipped.
		/// </summary>
		private static void ExtractTemplateReplacements(IDictionary<string, string> templateSettings, IDictionary<string, string> replacementsDictionary) {
			if (templateSettings != null) {
				foreach (var pair in templateSettings) {
					var key = pair.Key;
					if (key?.Length <= 2) continue;
					if (!(key[0] == '$' && key[key.Length - 1] == '$')) continue;
					SettingsHelper.SetValue(replacementsDictionary, key.ToLowerInvariant(), pair.Value);
				}
			}
		}

		/// <summary>
		/// Asks the engine for the items of one project code, where an empty code means the main
		/// project. A CustomProperties.config item names the project file and sets per-file
		/// properties. For a subproject, the named project file becomes a new project beside the
		/// solution. Folders are then created level by level and files are written and added, with
		/// their properties applied.
		/// </summary>
		private void CreateProjectItems(string projectCode, Project project) {
			// Maps a file's project-relative path, taken from its Name attribute, to property
			// name/value pairs.
			IDictionary<string, IDictionary<string, string>> customProperties = new Dictionary<string, IDictionary<string, string>>(32);
			var projectFileName = string.Empty;
			var items = fWizardEngine.GenerateProjectItems(projectCode, fReplacementsDictionary);
			items?.Sort(new ProjectItemComparer());
			TemplateFile customProps = null;
			// There is no break, so if several items match, the last CustomProperties.config wins.
			if (items != null) foreach (var element in items) {
					var file = element as TemplateFile;
					if (file != null) {
						if (!string.Equals(file.Name, "CustomProperties.config", StringComparison.OrdinalIgnoreCase)) continue;
						customProps = file;
					}
				}
			if (customProps != null) {
				// Taken out of the list so the config is never written into the project.
				items.Remove(customProps);
				var xml = new XmlDocument();
				xml.XmlResolver = null;
				try {
					xml.Load(new MemoryStream(customProps.Contents));
					var el = xml.DocumentElement;
					if (el != null) foreach (XmlNode child in el) {
							var fileName = child.Attributes?["Name"]?.Value;
							// A ProjectFile entry only records the name; if there are several, the
							// last one wins.
							if (string.Equals(child.Name, "ProjectFile", StringComparison.Ordinal)) projectFileName = fileName;
							else {
								if (string.IsNullOrEmpty(fileName)) continue;
								Dictionary<string, string> properties = new Dictionary<string, string>(8);
								if (child != null) foreach (XmlNode prop in child) {
										var propName = prop.Attributes?["Name"]?.Value;
										var propValue = prop.Attributes?["Value"]?.Value;
										if (string.IsNullOrEmpty(propName) || (propValue == null)) continue;
										// The first value for a property name is kept, and later
										// duplicates are ignored.
										if (properties.ContainsKey(propName)) continue;
										properties.Add(propName, propValue);
									}
								// The first entry for a file path wins.
								if (!customProperties.ContainsKey(fileName)) customProperties.Add(fileName, properties);
							}
						}
				} catch (XmlException) { }
			}
			if (!string.IsNullOrEmpty(projectFileName)) {
				TemplateFile mainProject = null;
				if (items != null) foreach (var element in items) {
						var file = element as TemplateFile;
						// Matched by suffix, taking the first item whose name ends with the
						// recorded project file name.
						if (file != null && file.Name.EndsWith(projectFileName, StringComparison.OrdinalIgnoreCase)) {
							mainProject = file;
							break;
						}
					}
				if (mainProject != null) {
					// Removed even for the main project, so that file is never written as an
					// ordinary item.
					items.Remove(mainProject);
					if (!string.IsNullOrEmpty(projectCode)) {
						// A subproject is named base name plus code, so "Shop" with "Server" gives
						// "ShopServer".
						var projName = project.Name + projectCode;
						// The template name is appended to a fresh temp path, so the file passed
						// to AddFromTemplate keeps the template's extension.
						var projTempFile = Path.GetTempFileName() + mainProject.Name;
						File.WriteAllBytes(projTempFile, mainProject.Contents);
						var location = string.Empty;
						// With no solution file, the project's folder is used, and the next line
						// turns it into its parent: C:\Src\Shop\Shop.csproj and C:\Src\Shop.sln
						// both give C:\Src.
						if (string.IsNullOrEmpty(project.DTE.Solution.FullName)) location = System.IO.Directory.GetParent(project.FullName).FullName;
						else location = project.DTE.Solution.FullName;
						location = Path.GetDirectoryName(location);
						var projLocation = Path.Combine(location, projName);
						// An existing target folder aborts only this subproject, and none of its
						// items are generated.
						if (Directory.Exists(projLocation)) {
							System.Windows.Forms.MessageBox.Show(string.Format("Wizard cannot create project for {0} subproject definition", projName), "BranoMex Template Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
						// From here on, items go into the newly added subproject rather than the
						// base project.
						project = project.DTE.Solution.AddFromTemplate(projTempFile, projLocation, projName, false);
					}
				}
			}
			// Only the main-project pass waits two seconds, with messages pumped, before it reads
			// the project's path and items.
			if (string.IsNullOrEmpty(projectCode)) Sleep(2000);
			var projectLocation = System.IO.Path.GetDirectoryName(project.FullName);
			// Maps relative folder paths, ignoring case, to their ProjectItems collection, where
			// the empty path is the project root.
			var dictionary = new Dictionary<string, ProjectItems>(16, StringComparer.OrdinalIgnoreCase);
			dictionary.Add(string.Empty, project.ProjectItems);

			var containers = new List<TemplateFolder>(16);
			if (items != null) foreach (var element in items) {
					var packageItem = element as TemplateFolder;
					if (packageItem != null) containers.Add(packageItem);
				}

			var @continue = true;
			// Each pass creates folders whose parent path is already mapped and retries the rest,
			// so "A\B" waits until "A" exists. A pass that adds nothing ends the loop, which drops
			// folders whose parent never appears.
			while (@continue && (containers.Count > 0)) {
				@continue = false;
				var notAdded = new List<TemplateFolder>();
				if (containers != null) foreach (var container in containers) {
						if (!dictionary.ContainsKey(container.Path)) notAdded.Add(container);
						else {
							try {
								var currentItems = dictionary[container.Path];
								ProjectItem targetItem = null;
								if (currentItems != null) foreach (ProjectItem projectItem in currentItems) {
										if (string.Equals(projectItem.Name, container.Name, StringComparison.OrdinalIgnoreCase)) {
											targetItem = projectItem;
											break;
										}
									}
								var targetPath = Path.Combine(container.Path, container.Name);
								if (targetItem != null) {
									// An existing project folder is reused, and its directory on
									// disk is created if it is missing.
									if (!Directory.Exists(Path.Combine(projectLocation, targetPath))) Directory.CreateDirectory(Path.Combine(projectLocation, targetPath));
									dictionary.Add(targetPath, targetItem.ProjectItems);
								} else dictionary.Add(targetPath, currentItems.AddFolder(container.Name, EnvDTE.Constants.vsProjectItemKindPhysicalFolder).ProjectItems);
							} catch (Exception) {
								// A folder that fails is neither mapped nor retried, so its files
								// and subfolders are skipped.
								continue;
							}
							@continue = true;
						}
					}
				containers = notAdded;
			}

			if (items != null) foreach (var element in items) {
					var file = element as TemplateFile;
					if (file != null) {
						// Files whose folder could not be mapped are skipped.
						if (!dictionary.ContainsKey(file.Path)) continue;
						var targetPath = Path.Combine(file.Path, file.Name);
						var fullPath = Path.Combine(projectLocation, targetPath);
						File.WriteAllBytes(fullPath, file.Contents);
						var projectItem = dictionary[file.Path].AddFromFile(fullPath);
						// Properties are looked up by the combined relative path, so a root file
						// is keyed by its bare name and others like "Models\Data.xml".
						if (!customProperties.ContainsKey(targetPath)) continue;
						var properties = customProperties[targetPath];
						var datesChanged = false;
						var customTool = false;
						var projectProps = projectItem.Properties;
						if (projectProps != null) foreach (EnvDTE.Property property in projectProps) {
								if (!properties.ContainsKey(property.Name)) continue;
								property.Value = properties[property.Name];
								datesChanged = true;
								if (string.Equals(property.Name, "CustomTool", StringComparison.Ordinal)) customTool = true;
							}
						// After any property is set, the file's write time is pushed one second
						// ahead.
						if (datesChanged) File.SetLastWriteTime(fullPath, DateTime.Now.AddSeconds(1));
						// The custom tool runs once, after all properties are applied.
						if (customTool) ((VSLangProj.VSProjectItem)projectItem.Object).RunCustomTool();
					}
				}
			// Passes the engine the project just filled, which is the new subproject when one was
			// added.
			fWizardEngine.GenerateProjectFiles(projectCode, project);
		}

		/// <summary>
		/// Saves the solution, or names it after the first project with a .sln extension when it
		/// has no file. It then clears SpecificVersion on references whose names start with
		/// "BranoMex", saves each project and optionally closes and reopens the solution.
		/// </summary>
		private void RefreshGeneratedSolution(Project baseProject, bool reloadSolution) {
			var solution = baseProject.DTE.Solution;
			if (solution.Projects.Count == 0) return;

			var fileName = baseProject.DTE.Solution.FullName;
			if (string.IsNullOrEmpty(fileName)) {
				Projects projects = solution.Projects;
				if (projects != null) foreach (Project project in projects) {
						fileName = project.FullName;
						break;
					}
				fileName = Path.ChangeExtension(fileName, ".sln");
			}
			solution.SaveAs(fileName);

			{
				Projects projects = solution.Projects;
				if (projects != null) foreach (Project project in projects) {
						if (string.IsNullOrEmpty(project.FullName)) continue;
						try {
							var vsProj = project.Object as VSProject2;
							if (vsProj != null) {
								var references = vsProj.References;
								if (references != null) foreach (Reference3 reference in references) {
										if (reference.Name.StartsWith("BranoMex", StringComparison.OrdinalIgnoreCase)) reference.SpecificVersion = false;
									}
							}
						} catch (Exception) {}
						project.Save("");
					}
			}

			if (reloadSolution) {
				// Closes without saving, since everything was saved above, then pumps messages for
				// a second before reopening.
				solution.Close(false);
				Sleep(1000);
				solution.Open(fileName);
			}
		}

		/// <summary>
		/// Returns the non-empty values under the IDE's registry key; any exception yields an empty
		/// array. An unrecognised IDE has no fIdeName, so the key ends at "Template Engine\".
		/// </summary>
		private string[] GetWizardDefinitionFolders() {
			try {
				var keyPath = @"SOFTWARE\BranoMex\Everwood\Template Engine\" + fIdeName;
				var folders = fRegistryService.ReadRegistryKeyValues<string>(keyPath);
				return folders.Values.Where(folder => !string.IsNullOrEmpty(folder)).ToArray();
			} catch (Exception) {
				return new string[0];
			}
		}

		private bool ShowWizard(object automationObject) {
			if (!fWizardEngine.CheckLicense()) return false;
			return ShowHostWindow(automationObject);
		}

		// Kept apart from the licence check: the WPF window is loaded only when this method runs.
		private bool ShowHostWindow(object automationObject) {
			var wizardForm = new HostWindow(fWizardEngine);
			fWizardForm = wizardForm;
			var dte = automationObject as _DTE;
			if (dte != null) {
				var helper = new WindowInteropHelper(wizardForm);
				// Makes the IDE's main window the owner, so the dialog stays modal to it.
				helper.Owner = (IntPtr)dte.MainWindow.HWnd;
			}
			// Lets keyboard input reach the WPF window while it runs inside a Windows Forms
			// message loop.
			ElementHost.EnableModelessKeyboardInterop(wizardForm);
			// ShowDialog returns a nullable bool, and only true counts as confirmation.
			return wizardForm.ShowDialog() == true;
		}

		private void ShowStatusForm() {
			// Shown only for IDE versions below 11, including an unrecognised version at -1.
			if (fIdeVersion >= 11) return;
			fStatusForm = new StatusForm();
			fStatusForm.Text = "Creating Project...";
			var logoStream = fWizardEngine.WizardLogo;
			if (logoStream != null) fStatusForm.Logo = System.Drawing.Image.FromStream(logoStream);
			fStatusForm.ShowMe(null, "Creating Project...");
		}

		/// <summary>
		/// Does nothing when no status form is showing.
		/// </summary>
		private void HideStatusForm() {
			if (fStatusForm == null) return;
			fStatusForm.HideMe();
			fStatusForm.Dispose();
			fStatusForm = null;
		}

		/// <summary>
		/// Empty hooks: individual items need no handling, and ShouldAddProjectItem accepts every
		/// file.
		/// </summary>
		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		public void BeforeOpeningFile(EnvDTE.ProjectItem projectItem) { }

		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		public void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem) { }

		/// <summary>
		/// When the project's hierarchy is not found, the GUID stays empty and $mainprojectid$
		/// receives that value.
		/// </summary>
		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		public void ProjectFinishedGenerating(EnvDTE.Project project) {
			try {
				ShowStatusForm();
				var guidGuid = Guid.Empty;
				var provider = new ServiceProvider(project.DTE as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
				var solution = (IVsSolution)provider.GetService(typeof(SVsSolution));
				IVsHierarchy vsHierarchy;
				solution.GetProjectOfUniqueName(project.FullName, out vsHierarchy);
				var result = vsHierarchy?.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out guidGuid);
				SettingsHelper.SetValue(fReplacementsDictionary, "$mainprojectid$", guidGuid.ToString("B"));
				// The main project is built first, then each subproject code, all starting from
				// the same base project.
				CreateProjectItems(string.Empty, project);
				var codes = fWizardEngine.GetSubprojectsCodes();
				if (codes != null) using (var enumerator = codes.GetEnumerator()) {
							while (enumerator.MoveNext()) {
								var code = enumerator.Current;
								CreateProjectItems(code, project);
							}
						}
				fWizardEngine.UnloadWizard();
				// The solution is reloaded unless the setting is exactly "false"; "False" still
				// reloads.
				RefreshGeneratedSolution(project, SettingsHelper.GetValue(fWizardEngine.TemplateSettings, "ReloadGeneratedProject") != "false");
			} finally {
				// The status form is hidden even when generation throws.
				HideStatusForm();
			}
		}

		/// <summary>
		/// Unknown versions keep the raw string, so "16.0" gives fIdeName "Visual Studio 16.0" with
		/// fIdeVersion -1.
		/// </summary>
		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams) {
			fIdeVersion = -1;
			var ideVersion = (automationObject as _DTE)?.Version;
			if (!string.IsNullOrEmpty(ideVersion)) {
				switch (ideVersion) {
					case "9.0":
						ideVersion = "2008";
						fIdeVersion = 9;
						break;
					case "10.0":
						ideVersion = "2010";
						fIdeVersion = 10;
						break;
					case "11.0":
						ideVersion = "2012";
						fIdeVersion = 11;
						break;
					case "12":
					case "12.0":
						ideVersion = "2013";
						fIdeVersion = 12;
						break;
					case "14":
					case "14.0":
						ideVersion = "2015";
						fIdeVersion = 14;
						break;
					case "15":
					case "15.0":
						ideVersion = "2017";
						fIdeVersion = 15;
						break;
				}
				fIdeName = IDE_NAME + " " + ideVersion;
			} else ideVersion = string.Empty;

			fReplacementsDictionary = replacementsDictionary;
			fWizardEngine = WizardBase.Create(new Dictionary<string, string>(16));
			// Wizard data is merged first, and IdeCode and IdeVersion are set after it.
			ExtractWizardSettings(fWizardEngine.TemplateSettings, SettingsHelper.GetValue(replacementsDictionary, "$wizarddata$"));
			SettingsHelper.SetValue(fWizardEngine.TemplateSettings, "IdeCode", IDE_CODE);
			SettingsHelper.SetValue(fWizardEngine.TemplateSettings, "IdeVersion", ideVersion);
			// A missing definition shows an error and throws WizardCancelledException, which
			// cancels template creation.
			if (!fWizardEngine.LoadWizard(GetWizardDefinitionFolders())) {
				System.Windows.Forms.MessageBox.Show("Wizard definition for this template was not found", "BranoMex Template Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw new WizardCancelledException();
			}
			ProvideDefaultWizardSettings(fWizardEngine.TemplateSettings, replacementsDictionary);
			if (!ShowWizard(automationObject)) throw new WizardCancelledException();
			// Once the user confirms, the engine finalises its settings, and only then are the
			// $-keys copied into the replacements used for substitution.
			fWizardEngine.FinalizeProjectSettings();
			ExtractTemplateReplacements(fWizardEngine.TemplateSettings, replacementsDictionary);
		}

		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		public void RunFinished() { }

		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		public bool ShouldAddProjectItem(string filePath) { return true; }
	}
}
