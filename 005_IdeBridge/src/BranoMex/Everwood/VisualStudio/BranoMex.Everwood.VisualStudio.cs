/*
 * Hosts the Everwood IDE integration as a Visual Studio package. Initialize starts a 100 ms
 * WinForms timer. Its tick handler waits until the DTE automation object is available, creates the
 * Visual Studio bridge that IdeServices.Instance then exposes, registers the menu commands and may
 * show the welcome form. If the bridge throws IdeInitializationException, the timer is re-enabled
 * so the attempt repeats on the next tick. The static menu handlers reach shared state only
 * through IdeServices.Instance and the Live class, and disposal calls Live.Cleanup before the base
 * package disposes.
 */
namespace BranoMex.Everwood.VisualStudio {
	using System;
	using System.Runtime.InteropServices;
	using System.ComponentModel.Design;
	using System.Drawing.Design;
	using System.Linq;
	using System.Windows.Forms;
	using System.IO;
	using EnvDTE;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.TemplateWizard;
	using Microsoft.VisualStudio;
	using Microsoft.Win32;
	using Microsoft.VisualStudio.OLE.Interop;
	using BranoMex.Everwood;
	using BranoMex.Everwood.Live;
	using IdeBridge;


	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	[Guid("25ca51aa-7bc0-4c75-b2de-ac65216f4f08")]
	public partial class Package : Microsoft.VisualStudio.Shell.Package, Microsoft.VisualStudio.Shell.Interop.IVsInstalledProduct, Microsoft.VisualStudio.Shell.Interop.IVsSelectionEvents {
		public const string CommandSetGuid = "{1B8B3D97-67EE-48c6-820C-87DECF0505B8}";
		//Menu Commands
		public const uint LicenseCommandId = 8449;
		public const uint WelcomeCommandId = 8450;
		public const uint ProductManagerCommandId = 8451;

		private void LoadToolbox() {
			IdeServices.Instance.InitializeAddinManager();
		}

		private void StartWelcomeTimer() {
			// The timer keeps firing every 100 ms until OnTimerInitialize disables it, so setup
			// can wait for the shell's DTE service instead of requiring it during Initialize.
			Timer tWelcome = new Timer();
			tWelcome.Interval = 100;
			tWelcome.Tick += new EventHandler(OnTimerInitialize);
			tWelcome.Enabled = true;
		}
		/// <summary>
		/// Exposes the protected base GetService as internal so VisualStudioServices can query
		/// shell services through this package.
		/// </summary>
		protected internal object GetService(Type aServiceType) {
			return base.GetService(aServiceType);
		}
		protected internal void OnTimerInitialize(object Sender, EventArgs ea) {
			EnvDTE._DTE dte = (GetService(typeof(EnvDTE._DTE))) as EnvDTE._DTE;
			// While DTE is unavailable the timer stays enabled, so this handler simply runs again
			// on the next tick.
			if (dte == null) return;
			
			(Sender as Timer).Enabled = false;
			// The timer is stopped before construction. Only an IdeInitializationException turns
			// it back on; any other exception propagates out of the tick handler.
			try {
				// If an instance already exists, nothing is registered and the timer stays off.
				if (IdeServices.Instance == null) {
					// The new object is not kept here; the next line relies on construction having
					// made IdeServices.Instance available.
					new IdeBridge.VisualStudioServices(this, dte);
					IdeServices.Instance.Initialized();
				} else return;
			} catch (IdeInitializationException) {
				((Timer)Sender).Enabled = true;
				return;
			}
			// Add our command handlers for menu (commands must exist in the .vsct file)
			OleMenuCommandService mcs = (OleMenuCommandService)GetService(typeof(IMenuCommandService));
			mcs.AddCommand(new MenuCommand(new EventHandler(OnMenuWelcome), new CommandID(new Guid(CommandSetGuid), (int)WelcomeCommandId)));
			// OnQueryStatus decides this command's visibility each time the shell asks for its
			// status.
			mcs.AddCommand(new OleMenuCommand(new EventHandler(OnMenuStore), null, new EventHandler(OnQueryStatus), new CommandID(new Guid(CommandSetGuid), (int)ProductManagerCommandId)));
			// The License command is added only if some installed product other than the listed
			// name is present. For example, with only "Internet Pack" installed, ToLower gives
			// "internet pack", IndexOf returns 0, and hasStore stays false.
			bool hasStore = false;
			var products = LiveBase.LicensedProducts.GetProducts().Values.Where(p => p.Installed);
			if (products != null)
				foreach (var prod in products)
					if (
						Array.IndexOf(new string[] { "internet pack" }, prod.Name.ToLower()) == -1
					) {
						hasStore = true;
						break;
					}
			if (hasStore)
				mcs.AddCommand(new MenuCommand(new EventHandler(OnMenuLicense), new CommandID(new Guid(CommandSetGuid), (int)LicenseCommandId)));

			// Toolbox loading and the welcome form are skipped when the command line contains
			// FirstLaunchSetup. The welcome form is also skipped when the command line mentions a
			// .sln or .oxygene file. Errors are shown with type, message and stack trace instead
			// of being thrown.
			if (System.Environment.CommandLine.Contains("FirstLaunchSetup") == false) {
				try {
					LoadToolbox();
					if ((System.Environment.CommandLine.Contains(".sln") == false) &&
					(System.Environment.CommandLine.Contains(".oxygene") == false))
						IdeServices.Instance.ShowWelcomeForm(false);
				} catch (Exception err) {
					MessageBox.Show(String.Format(
					"There was an error registering the Everwood IDE Services with Visual Studio .NET:\r\r({0}) {1}\r\r{2}",
					err.GetType().FullName, err.Message, err.StackTrace.ToString()), "Everwood"
					);
				}
			}
		}

		/// <summary>
		/// base.Initialize runs first so the package's services exist before the timer queries
		/// them. The timer is started only when no IdeServices instance exists yet.
		/// </summary>
		protected override void Initialize() {
			Package package = this;
			base.Initialize();
			if (IdeServices.Instance == null) {
				package.StartWelcomeTimer();
			}
		}

		public Package() {}

		protected override void Dispose(bool disposing) {
			BranoMex.Everwood.Live.Live.Cleanup();
			base.Dispose(disposing);
		}

		#region IVsInstalledProduct Members

		public int IdIcoLogoForAboutbox(out uint pIdIco) {
			pIdIco = 2;
			return 0;
		}

		public int IdBmpSplash(out uint pIdBmp) {
			pIdBmp = 111;
			return Microsoft.VisualStudio.VSConstants.E_FAIL;
		}
		#endregion

		#region IVsSelectionEvents Members

		public int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld,
			IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld,
			IVsHierarchy pHierNew, uint itemidNew,
			IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
		{
			return 0;
		}

		public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew) { return 0; }
		public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive) { return 0; }

		#endregion

		private static void OnMenuWelcome(object sender, EventArgs e) {
			IdeServices.Instance.ShowWelcomeForm(true);
		}

		private static void OnMenuStore(object sender, EventArgs e) {
			BranoMex.Everwood.Live.Live.ShowProductManager();
		}

		private static void OnQueryStatus(object asender, EventArgs aea) {
			OleMenuCommand Sender = (OleMenuCommand)asender;
			// Visibility is re-evaluated on every status query, so the Product Manager entry
			// appears and disappears as Live.UpdatesAvailable changes.
			Sender.Visible = BranoMex.Everwood.Live.Live.UpdatesAvailable;
		}

		private static void OnMenuLicense(object sender, EventArgs e)
		{
			// Does nothing when the install key or its InstallDir value is missing or empty.
			// Otherwise it launches the license manager from the bin folder beneath InstallDir.
			Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
			Microsoft.Win32.RegistryKey EverwoodSettingsKey = localMachine.OpenSubKey(@"SOFTWARE\BranoMex\Everwood for .NET");
			if (EverwoodSettingsKey != null) {
				string s = EverwoodSettingsKey.GetValue("InstallDir")?.ToString();
				if (!String.IsNullOrEmpty(s))
					System.Diagnostics.Process.Start(System.IO.Path.Combine(s, @"bin\BranoMex.Everwood.LicenseManager.exe"));
			}
		}
	}
}
