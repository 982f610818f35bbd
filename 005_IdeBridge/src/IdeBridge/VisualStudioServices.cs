/*
 * Implements the IdeServices contract for Visual Studio on top of the DTE automation object and
 * the owning package. Construction publishes the IDE name and main window handle to the Live
 * layer, sets a per-version UI language default and copies per-user registry templates from HKLM
 * into HKCU. Capability properties are answered from the shell's package registry and from
 * per-platform flags under the Elements and Oxygene keys, which the Oxygene, Hydrogene and Silver
 * properties then combine. The DTE version string drives both the display name and which solution
 * file a sample folder opens, and toolbox installation goes through the IToolboxService obtained
 * via the package.
 */
namespace IdeBridge {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using EnvDTE;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.Win32;
	using BranoMex.Everwood;

	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class VisualStudioServices : BranoMex.Everwood.IdeServices {
		/// <summary>
		/// Window kind passed to DTE.Windows.Item to fetch the toolbox window, whose Object is cast
		/// to ToolBox.
		/// </summary>
		private const string ToolboxWindowKind = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}";

		private readonly EnvDTE._DTE fDTE;
		private readonly BranoMex.Everwood.VisualStudio.Package fPackage;

		/// <summary>
		/// Reads the shell's virtual registry root, then checks
		/// HKLM\&lt;root&gt;\Packages\&lt;aGuid&gt;. The null-conditional chain turns any missing
		/// level into false, and a failed HRESULT (negative hr) or a non-string root also gives
		/// false.
		/// </summary>
		private bool IsPackagePresent(string aGuid) {
			IVsShell shell = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsShell)) as IVsShell;
			if (shell != null) {
				object registryRoot;
				int hr = shell.GetProperty((int)__VSSPROPID.VSSPROPID_VirtualRegistryRoot, out registryRoot);
				if (hr >= 0 && registryRoot is string) {
					using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(registryRoot.ToString()))
					using (RegistryKey packagesKey = rootKey?.OpenSubKey("Packages"))
					using (RegistryKey packageKey = packagesKey?.OpenSubKey(aGuid))
						if (packageKey != null) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A platform counts as supported only when Elements is installed and the value named after
		/// the platform is the string "1" under either the Elements or the Oxygene key. A missing
		/// value defaults to "" and fails the check.
		/// </summary>
		private bool AlsoSupports(string aPlatform) {
			if (!IdeSupportsElements) return false;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\BranoMex\\Elements")) {
				if (key != null) {
					if (key.GetValue(aPlatform, "").ToString() == "1") return true;
				}
			}
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\BranoMex\\Oxygene")) {
				if (key != null) {
					if (key.GetValue(aPlatform, "").ToString() == "1") return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches by simple type name only, and a null array gives false.
		/// </summary>
		private bool IsTypeInList(Type[] aTypes, string aName) {
			if (aTypes != null)
				foreach (Type type in aTypes)
					if (type.Name == aName) return true;
			return false;
		}

		private object GetService(Type aServiceType) {
			return fPackage.GetService(aServiceType);
		}

		/// <summary>
		/// Builds, for example, ".2015.sln" for version "14.0". An unmatched version yields the raw
		/// string, so "16.0" gives ".16.0.sln".
		/// </summary>
		private string VersionSpecificSolutionExtension() {
			return "." + VersionYearString() + ".sln";
		}

		/// <summary>
		/// Maps DTE version text to a release year, accepting both the "12.0" and "12" forms for
		/// newer versions. Unmatched versions pass through unchanged.
		/// </summary>
		private string VersionYearString() {
			switch (fDTE.Version) {
				case "8.0": return "2005";
				case "9.0": return "2008";
				case "10.0": return "2010";
				case "11.0":
				case "11": return "2012";
				case "12.0":
				case "12": return "2013";
				case "14.0":
				case "14": return "2015";
				case "15.0":
				case "15": return "2017";
				default: return fDTE.Version;
			}
		}

		/// <summary>
		/// Produces the number written into a solution's "Format Version" header, e.g. "12" becomes
		/// "12.00". Unmatched versions pass through unchanged.
		/// </summary>
		private string VersionNumberString() {
			switch (fDTE.Version) {
				case "8.0": return "8.00";
				case "9.0": return "9.00";
				case "10.0": return "10.00";
				case "11.0":
				case "11": return "11.00";
				case "12.0":
				case "12": return "12.00";
				case "14.0":
				case "14": return "14.00";
				case "15.0":
				case "15": return "15.00";
				default: return fDTE.Version;
			}
		}

		/// <summary>
		/// Example: version "15.0" gives "Visual Studio 2017".
		/// </summary>
		public override string IdeNameEx {
			get { return IdeName + " " + VersionYearString(); }
		}

		/// <summary>
		/// For each product subkey under HKLM\Software\BranoMex, applies two kinds of template.
		/// OnceEver entries are copied into HKCU one time each. OnInstall templates are recopied
		/// whenever the user's Version or DataID differs from the template's.
		/// </summary>
		private void CopyUserData() {
			RegistryKey companyKey = Registry.LocalMachine.OpenSubKey("Software\\BranoMex");
			if (companyKey == null) return;
			foreach (string product in companyKey.GetSubKeyNames()) {
				RegistryKey onceEverKey = companyKey.OpenSubKey(product + "\\UserHiveTemplates\\OnceEver");
				RegistryKey userKey;
				if (onceEverKey != null) {
					userKey = Registry.CurrentUser.CreateSubKey("Software\\BranoMex\\" + product + "\\OnceEverKeys");
					// Each copied OnceEver entry is recorded as an empty value in OnceEverKeys, so
					// later runs skip names already listed there.
					string[] copiedNames = userKey != null ? userKey.GetValueNames() : new string[0];
					foreach (string name in onceEverKey.GetSubKeyNames()) {
						if (!copiedNames.Contains(name)) {
							CopyUserTree(onceEverKey.OpenSubKey(name));
							userKey.SetValue(name, "");
						}
					}
				}
				RegistryKey onInstallKey = companyKey.OpenSubKey(product + "\\UserHiveTemplates\\OnInstall");
				if (onInstallKey != null) {
					userKey = Registry.CurrentUser.CreateSubKey("Software\\BranoMex\\" + product);
					// Copies when Version is absent in HKCU or when either Version or DataID
					// differs. Equals compares the boxed registry values, so two missing DataIDs
					// count as equal.
					if (userKey != null)
						if (userKey.GetValue("Version") == null
							|| !Equals(userKey.GetValue("Version"), onInstallKey.GetValue("Version"))
							|| !Equals(userKey.GetValue("DataID"), onInstallKey.GetValue("DataID")))
							CopyUserTree(onInstallKey);
				}
			}
		}

		/// <summary>
		/// Each direct subkey of aKey is a template whose $path$ value names the destination key
		/// under HKCU. Subkeys without $path$ are skipped, and a null aKey copies nothing.
		/// </summary>
		private void CopyUserTree(RegistryKey aKey) {
			string[] names = aKey == null ? null : aKey.GetSubKeyNames();
			if (names != null)
				foreach (string name in names) {
					RegistryKey subKey = aKey.OpenSubKey(name);
					if (subKey != null) {
						string path = subKey.GetValue("$path$")?.ToString();
						if (!string.IsNullOrEmpty(path)) {
							RegistryKey destKey = Registry.CurrentUser.CreateSubKey(path);
							CopyUserBranch(subKey, destKey);
						}
					}
				}
		}

		/// <summary>
		/// Recursively copies values and subkeys. Value names that both start and end with $ (such
		/// as $path$) are markers and are not copied, so the destination receives only the
		/// settings.
		/// </summary>
		private void CopyUserBranch(RegistryKey aSourceKey, RegistryKey aDestKey) {
			if (aSourceKey == null || aDestKey == null) return;
			foreach (string name in aSourceKey.GetValueNames()) {
				if (name.StartsWith("$") && name.EndsWith("$")) continue;
				aDestKey.SetValue(name, aSourceKey.GetValue(name));
			}
			foreach (string name in aSourceKey.GetSubKeyNames())
				CopyUserBranch(aSourceKey.OpenSubKey(name), aDestKey.CreateSubKey(name));
		}

		/// <summary>
		/// IdeNameEx reads fDTE, so fDTE must be assigned before ClientName is set. If the main
		/// window handle cannot be read, the static instance is cleared and
		/// IdeInitializationException is thrown; the package's timer handler catches it and retries
		/// on the next tick.
		/// </summary>
		internal VisualStudioServices(BranoMex.Everwood.VisualStudio.Package aPackage, EnvDTE._DTE aDTE) {
			fPackage = aPackage;
			fDTE = aDTE;
			BranoMex.Everwood.Live.LiveBase.ClientName = IdeNameEx;
			try {
				BranoMex.Everwood.Live.Live.HostHWND = (IntPtr)fDTE.MainWindow.HWnd;
			} catch (Exception) {
				IdeServices.fInstance = null;
				throw new IdeInitializationException();
			}
			// The key path depends on the DTE version string, so each IDE version has its own
			// General key. The language is set only where the user has none, so a choice is kept.
			using (RegistryKey generalKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\VisualStudio\\" + fDTE.Version + "\\General")) {
				if (generalKey.GetValue("UILanguage") == null)
					generalKey.SetValue("UILanguage", 1036, RegistryValueKind.DWord);
			}
			CopyUserData();
		}

		public override void InitializeIdeServices() {
			EnvDTE.Window toolboxWindow = fDTE.Windows.Item(ToolboxWindowKind);
			ToolBox toolbox = (ToolBox)toolboxWindow.Object;
			ToolBoxTabs tabs = toolbox.ToolBoxTabs;
			if (tabs != null)
				foreach (ToolBoxTab tab in tabs) {
				}
		}

		/// <summary>
		/// Search order over the folder's top-level files: first a solution ending in the current
		/// version's extension, then a .2010.sln converted to this version, then any .sln. Among
		/// several matches, the first one returned by Directory.GetFiles wins.
		/// </summary>
		public override bool OpenProjectOrSolutionFromFolder(string aFolder) {
			string extension = VersionSpecificSolutionExtension();
			string solution = string.Empty;
			string[] files = Directory.GetFiles(aFolder);
			foreach (string file in files)
				if (file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) {
					solution = file;
					break;
				}
			// Conversion example under version "12.0": Foo.2010.sln has "Format Version 11.00"
			// replaced with "Format Version 12.00" and "# Visual Studio 2010" with "# Visual
			// Studio 2013". The result is written to Foo.2013.sln, replacing any file of that
			// name, and that file is then opened.
			if (string.IsNullOrEmpty(solution) && VersionSpecificSolutionExtension() != ".2010.sln") {
				foreach (string file in files)
					if (file.EndsWith(".2010.sln", StringComparison.OrdinalIgnoreCase)) {
						string content = File.ReadAllText(file);
						content = content.Replace("Format Version 11.00", "Format Version " + VersionNumberString());
						content = content.Replace("# Visual Studio 2010", "# Visual Studio " + VersionYearString());
						solution = file.Substring(0, file.Length - ".2010.sln".Length) + VersionSpecificSolutionExtension();
						File.WriteAllText(solution, content);
						break;
					}
			}
			if (string.IsNullOrEmpty(solution)) {
				foreach (string file in files)
					if (file.EndsWith(".sln", StringComparison.OrdinalIgnoreCase)) {
						solution = file;
						break;
					}
			}
			// Returns false after a message when no solution file was found. Open failures are
			// also reported and return false instead of throwing.
			if (string.IsNullOrEmpty(solution)) {
				MessageBox.Show("Sorry, this sample can not be opened in " + IdeNameEx, "BranoMex Everwood", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			try {
				fDTE.Solution.Open(solution);
				return true;
			} catch (Exception ex) {
				MessageBox.Show(string.Format("Solution can not be opened:\r\n{0}", ex.Message), "BranoMex Everwood", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
		}

		/// <summary>
		/// Installs the assembly's toolbox-eligible exported types into the named tab. It first
		/// deletes existing items in that tab whose names match those types, then adds each type
		/// through IToolboxService. Each per-type failure is shown in a message box and the
		/// remaining types still proceed. A failure before the types are collected aborts the whole
		/// install with a single message.
		/// </summary>
		public override void InstallAssemblyIntoPalette(Assembly aAssembly, string aTabName, Action<string> aStatus) {
			try {
				IToolboxService toolboxService = GetService(typeof(IToolboxService)) as IToolboxService;
				if (toolboxService == null) throw new InvalidOperationException("Missing IToolboxService");
				try {
					IVsToolbox vsToolbox = GetService(typeof(SVsToolbox)) as IVsToolbox;
					IVsToolbox3 vsToolbox3 = vsToolbox as IVsToolbox3;
					if (vsToolbox3 == null) throw new InvalidOperationException("Missing IVsToolbox3 service");
					EnvDTE.Window toolboxWindow = fDTE.Windows.Item(ToolboxWindowKind);
					ToolBox toolbox = (ToolBox)toolboxWindow.Object;
					ToolBoxTabs tabs = toolbox.ToolBoxTabs;
					if (tabs == null) throw new InvalidOperationException("Missing ToolBoxTabs service");
					// Sorting by name fixes the order in which items are added to the tab.
					Type[] types = aAssembly.GetExportedTypes().Where(IsToolboxType).OrderBy(t => t.Name).ToArray();
					try {
						if (tabs != null)
							foreach (ToolBoxTab tab in tabs) {
								// Pumps pending window messages while walking the tabs, keeping
								// the IDE responsive.
								Application.DoEvents();
								if (tab.Name == aTabName) {
									ToolBoxItems items = tab.ToolBoxItems;
									if (items != null)
										foreach (ToolBoxItem item in items)
											if (IsTypeInList(types, item.Name)) item.Delete();
									break;
								}
							}
					} catch (Exception ex) {
						MessageBox.Show("There was a problem removing old components from the toolbox\r\n\r\n" + ex.GetType().Name + ": " + ex.Message);
					}
					foreach (Type type in types) {
						try {
							System.Drawing.Design.ToolboxItem toolboxItem = System.Drawing.Design.ToolboxService.GetToolboxItem(type);
							if (toolboxItem != null) toolboxService.AddToolboxItem(toolboxItem, aTabName);
						} catch (Exception ex) {
							MessageBox.Show("There was a problem installing component '" + type.Name + "' to the toolbox\r\n\r\n" + ex.GetType().Name + ": " + ex.Message);
						}
					}
				} finally {
					// Once the toolbox service was found, the toolbox selection is cleared however
					// the install ended.
					toolboxService.SetSelectedToolboxItem(null);
				}
			} catch (Exception ex) {
				MessageBox.Show("There was a problem installing assembly '" + aAssembly.FullName + "' to the toolbox\r\n\r\n" + ex.GetType().Name + ": " + ex.Message);
			}
		}

		public override string IdeName {
			get { return "Visual Studio"; }
		}

		public override int IdeVersion {
			// Parses with the invariant culture and truncates, so "14.0" gives 14 and "15" gives
			// 15. A non-numeric version throws FormatException.
			get { return (int)double.Parse(fDTE.Version, CultureInfo.InvariantCulture); }
		}

		public override bool IdeSupportsVisualCSharp {
			get { return IsPackagePresent("{FAE04EC1-301F-11D3-BF4B-00C04F79EFBC}"); }
		}

		public override bool IdeSupportsVisualBasic {
			get { return IsPackagePresent("{164B10B9-B200-11D0-8C61-00A0C91E29D5}"); }
		}

		public override bool IdeSupportsElements {
			get { return IsPackagePresent("{5133A728-E83E-4C0D-BCB9-AB02B9C172C0}"); }
		}

		public override bool IdeSupportsDotNet {
			// The Echoes flag counts only when Elements is present, because AlsoSupports requires
			// it.
			get { return IdeSupportsVisualCSharp || IdeSupportsVisualBasic || AlsoSupports("Echoes"); }
		}

		public override bool IdeSupportsJava {
			get { return AlsoSupports("Cooper"); }
		}

		public override bool IdeSupportsCocoa {
			get { return AlsoSupports("Toffee") || AlsoSupports("Nougat"); }
		}

		public override bool IdeSupportsIsland {
			get { return AlsoSupports("Island"); }
		}

		public override bool IdeSupportsOxygene {
			// Oxygene is assumed whenever Elements is present without the Hydrogene flag. For
			// example, Elements with no flags set gives true, while only the Hydrogene flag set
			// gives false.
			get { return IdeSupportsElements && (AlsoSupports("Oxygene") || !IdeSupportsHydrogene); }
		}

		public override bool IdeSupportsOxygeneEchoes {
			get { return IdeSupportsOxygene && AlsoSupports("Echoes"); }
		}

		public override bool IdeSupportsOxygeneCooper {
			get { return IdeSupportsOxygene && AlsoSupports("Cooper"); }
		}

		public override bool IdeSupportsOxygeneNougat {
			get { return IdeSupportsOxygene && (AlsoSupports("Toffee") || AlsoSupports("Nougat")); }
		}

		public override bool IdeSupportsOxygeneIsland {
			get { return IdeSupportsOxygene && AlsoSupports("Island"); }
		}

		public override bool IdeSupportsHydrogene {
			get { return IdeSupportsElements && AlsoSupports("Hydrogene"); }
		}

		public override bool IdeSupportsHydrogeneEchoes {
			get { return IdeSupportsHydrogene && AlsoSupports("Echoes"); }
		}

		public override bool IdeSupportsHydrogeneCooper {
			get { return IdeSupportsHydrogene && AlsoSupports("Cooper"); }
		}

		public override bool IdeSupportsHydrogeneNougat {
			get { return IdeSupportsHydrogene && (AlsoSupports("Toffee") || AlsoSupports("Nougat")); }
		}

		public override bool IdeSupportsHydrogeneIsland {
			get { return IdeSupportsHydrogene && AlsoSupports("Island"); }
		}

		public override bool IdeSupportsSilver {
			get { return IdeSupportsElements && AlsoSupports("Silver"); }
		}

		public override bool IdeSupportsSilverEchoes {
			get { return IdeSupportsSilver && AlsoSupports("Echoes"); }
		}

		public override bool IdeSupportsSilverCooper {
			get { return IdeSupportsSilver && AlsoSupports("Cooper"); }
		}

		public override bool IdeSupportsSilverNougat {
			get { return IdeSupportsSilver && (AlsoSupports("Toffee") || AlsoSupports("Nougat")); }
		}

		public override bool IdeSupportsSilverIsland {
			get { return IdeSupportsSilver && AlsoSupports("Island"); }
		}

		/// <summary>
		/// A type qualifies if it carries ToolboxBitmapAttribute, or if its first
		/// ToolboxItemAttribute names a type starting with System.Drawing.Design.ToolboxItem.
		/// Inherited attributes count in both checks.
		/// </summary>
		private static bool IsToolboxType(Type aType) {
			if (aType.GetCustomAttributes(typeof(ToolboxBitmapAttribute), true).Length > 0) return true;
			object[] attributes = aType.GetCustomAttributes(typeof(ToolboxItemAttribute), true);
			if (attributes.Length > 0 && (attributes[0] as ToolboxItemAttribute).ToolboxItemTypeName.StartsWith("System.Drawing.Design.ToolboxItem")) return true;
			return false;
		}
	}
}
