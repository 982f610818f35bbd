/*
 * Implements the license wizard form that is shown when a product's license check needs the user,
 * and hands the user's choice back to the caller. Show fills the form from the caller's license
 * event arguments, picks the first page, runs it modally and turns the dialog result into an
 * action written back to those arguments. SwitchTo moves between five numbered wizard pages and
 * sets their default buttons. Download and file import both refresh the license statement held in
 * fInstance and then choose between the success and recheck-failed pages. The download itself runs
 * off the UI thread and marshals back to update the form.
 */
using System;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using BranoMex.Everwood.UI;
using System.Drawing;

namespace LicenseDialogs
{
	using BranoMex.Everwood.UI;
	using BranoMex.Everwood;
	using System.Diagnostics;
	using Microsoft.Win32;
	using LicenseContext = BranoMex.Everwood.Live.LicenseDialogEventArgs;
	using LicenseEntry = BranoMex.Everwood.Live.License;
	using InvalidReason = Licensing.LicenseStatus;
	using WizardAction = Licensing.LicenseDialogAction;
	using AsyncRunner = Licensing.AsyncHelpers.DeferredAction;

	partial class LicenseDialog : Form
    {
		/// <summary>
		/// Shared state for every handler, set only by Show after construction, so handlers assume
		/// it is non-null once the form is visible.
		/// </summary>
		LicenseContext fInstance;
		/// <summary>
		/// Registry subkey under the current user where the last download user name is kept, read
		/// in the constructor and written after a successful download.
		/// </summary>
		protected const string RootKey = "Software\\BranoMex";
		protected const string DownloadUserName = "DownloadUserName";

		private System.ComponentModel.IContainer components;
		private PictureBox pb_Top;
		private Button btnCancel2;
		private Button btnCancel3;
		private Button btnCancel4;
		private Button btnCancel;
		private Button btn_DownloadMyLicense;
		private Button btnImportFromFile;
		private OpenFileDialog dlgOpen;
		private PictureBox pbImage;
		private LinkLabel llVisitShow;
		private Button btn_DownloadLicense;
		private Label label1;
		private Label label2;
		private Label label3;
		private LinkLabel llIForgotMyPassword;
		private TextBox edUsername;
		private TextBox edPassword;
		private Label label4;
		private CheckBox cbCloseWhenDone;
		private Button btnOk;
		private Label lblDownloaded;
		private Button btnImportLicenseFromFile2;
		private Button btnRetry;
		private Label label5;
		private Label label6;
		private LinkLabel btnVisitCustomerPortal;
		private Button btnClose;
		private Label label8;
		private Label label7;
		private LinkLabel lblRenewSub;
		private Label lbFailText;
		private PictureBox pb_Bevel1;
		private PictureBox pb_Bevel2;
		private ProgressBar progressBar1;
		private Label lbDownloadedProductLicenses;
		private Label lbFailTextHeader;
		private Label lblErrorMessage;

		private void lbl_Order_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
			// Shell execution opens the address in the default browser instead of trying to run it
			// as a program.
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.UseShellExecute = true;
			psi.FileName = "http://shop.vendor.example/";
			Process.Start(psi);
		}

		private void btn_Ok_Click(object sender, EventArgs e)
        {
			// A Retry result closes the modal dialog, and Show maps it to the Retry action.
			DialogResult = DialogResult.Retry;
		}

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
			// Only an already licensed state turns this button into a confirm; in every other
			// state, TrialActive included, it ends as Cancel.
			if (fInstance.Reason == InvalidReason.Licensed)
                DialogResult = DialogResult.OK;
			else
                DialogResult = DialogResult.Cancel;
        }

        private void btn_DownloadMyLicense_Click(object sender, EventArgs e)
        {
			SwitchTo(1);
        }

        /// <summary>
        /// Pages are numbered 1 login, 2 downloading, 3 downloaded, 4 download failed, 5 recheck
        /// failed; any other number leaves the current page and buttons unchanged. aFromImport only
        /// changes the wording on page 3.
        /// </summary>
        protected void SwitchTo(int tab, bool aFromImport = false)
        {
            switch (tab)
            {
                case 1:
                    wpDownload.WizardPage();
                    CancelButton = btnCancel2;
                    AcceptButton = btn_DownloadLicense;
					ActiveControl = edUsername;
                    break;
                case 2:
                    wpDownloading.WizardPage();
                    CancelButton = btnCancel4;
					// Clearing this on every download start means the auto-close option only
					// applies if the user ticks it while this download runs.
					cbCloseWhenDone.Checked = false;
					break;
                case 3:
                    wpDownloaded.WizardPage();
					CancelButton = btnOk;
					AcceptButton = btnOk;
					var x = new System.Collections.Generic.List<String>();
					// Each license becomes "name edition-suffix trial-marker". An edition outside
					// the five listed formats as empty text, and any type other than Full gets
					// "(Trial)". For example, two trial .NET licenses of one product give two
					// identical strings, and Distinct keeps one.
					if (fInstance.Statement.Licenses != null)
						foreach (var lic in fInstance.Statement.Licenses)
							x.Add(String.Format("{0} {1} {2}", lic.ProductName, lic.Edition == Licensing.ModeKind.mkpCTee ? "for C" : lic.Edition == Licensing.ModeKind.mkpDelphi ? "for Delphi" : lic.Edition == Licensing.ModeKind.mkpDotNet ? "for .NET" : lic.Edition == Licensing.ModeKind.mkpOSX ? "for Xcode" : lic.Edition == Licensing.ModeKind.mkpJava ? "for Java" : null, lic.LicenseType != Licensing.LicenseType.Full ? "(Trial)" : ""));
					x.Sort();
					lbDownloadedProductLicenses.Text = String.Join(", ", x.Distinct().ToArray());
					if (aFromImport)
						lblDownloaded.Text = "License import succesful. Licenses for these products were downloaded: ";
					else
						lblDownloaded.Text = "License download successful. Licenses for these products were downloaded: ";
					break;
                case 4:
                    wpDownloadFailed.WizardPage();
                    CancelButton = btnCancel3;
                    AcceptButton = btnRetry;
                    break;
				case 5:
					wpRecheckFailed.WizardPage();
					CancelButton = btnClose;
					AcceptButton = btnClose;
					break;
            }
		}

		protected override void Dispose(bool aDisposing)
        {
			// The designer container owns the form's components, so it is released only on an
			// explicit dispose.
			if (aDisposing && (components != null))
				components.Dispose();

			base.Dispose(aDisposing);
		}

		public LicenseDialog()
		{
			InitializeComponent();
			// The key is only opened, never created, so without it the user name box keeps its
			// designer text.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RootKey, true);
			if (registryKey != null)
            {
				string userName = registryKey.GetValue(DownloadUserName) as string;
				if (userName != null)
				{
					edUsername.Text = userName;
				}
				registryKey.Close();
			}
		}

		public static void Show(LicenseContext aArgs)
        {
			using (var dlg = new LicenseDialog())
            {
				dlg.fInstance = aArgs;
				// Width is fixed at 500 while the designer's height is kept.
				dlg.ClientSize = new Size(500, dlg.ClientSize.Height);

				// The header image is decoded from embedded bytes each time the dialog is built.
				dlg.pb_Top.Image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(ImageResources.Header));

                // Download skips the reason page and opens the login page directly.
                if (aArgs.Action == WizardAction.Download)
                    dlg.SwitchTo(1);
                else
                {
					// Every non-download action starts on the reason page; the switch only changes
					// its image, texts and default button.
					dlg.wpInvalidLicense.WizardPage();
					switch (aArgs.Reason)
                    {
						case InvalidReason.TrialActive:
							// For an active trial the cancel button is relabelled OK, but through
							// btn_Cancel_Click it still yields Cancel because the reason is not
							// Licensed.
							dlg.CancelButton = dlg.btnCancel;
							dlg.btnCancel.Text = "OK";
							dlg.AcceptButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.TrialLicense64));
							dlg.lbFailTextHeader.Text = string.Format("This is a trial license of {0}.", aArgs.ProductName);
							dlg.lbFailText.Text = string.Format("\r\nIt will allow evaulation of the full functionality of {0} for a limited amount of time. Your trial license will expire in {1} days.", aArgs.ProductName, aArgs.DaysLeft);
							break;

						case InvalidReason.SubExpired:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.BrokenLicense64));
							dlg.lbFailTextHeader.Text = string.Format("We're sorry, but your subscription for {0} has expired.", aArgs.ProductName);
							dlg.lbFailText.Text = string.Format("\r\nYou can still use the {0} builds released while your subscription was current, but builds released since then cannot be used. We hope you will consider purchasing a subscription extension from our website\r\nIf you already have a subscription extension, click one of the buttons below to obtain your license.", aArgs.ProductName);
							break;

						case InvalidReason.FileExpired:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.BrokenLicense64));
							dlg.lbFailTextHeader.Text = string.Format("We're sorry, but the license file for {0} has expired.", aArgs.ProductName);
							dlg.lbFailText.Text = string.Format("\r\nThe current license is for an earlier build of {0}. Use the Import button to download an updated license file from our website.", aArgs.ProductName);
							break;

						case InvalidReason.BetaExpired:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.BrokenLicense64));
							dlg.lbFailTextHeader.Text = string.Format("We're sorry, but this beta for {0} has expired.", aArgs.ProductName);
							dlg.lbFailText.Text = string.Format("\r\nBeta products expire when the end of a subscription license is reached. You can still use the {0} release builds while your subscription was current, but builds released since then cannot be used. We hope you will consider purchasing a subscription extension from our website\r\nIf you already have a subscription extension, click one of the buttons below to obtain your license.", aArgs.ProductName);
							break;

						case InvalidReason.Missing:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.BrokenLicense64));
							dlg.lbFailTextHeader.Text = string.Format("We're sorry, but the license file for {0} cannot be found.", aArgs.ProductName);
							dlg.lbFailText.Text = string.Format("\r\nUse the buttons below to cancel or to purchase a full license for {0}, or press the Import button to import or download a license file from our website.", aArgs.ProductName);
							break;

						case InvalidReason.BetaLicenseRequired:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.BrokenLicense64));
							// This case and the next set only the body text, so the header label
							// keeps whatever it held before.
							dlg.lbFailText.Text = string.Format("The product you've installed is a beta product and requires a beta license to run. Contact sales@vendor.example to get access to this beta. \r\n\r\nIf you already have a beta license, click one of the buttons below to obtain your license.", aArgs.ProductName);
							break;

						case InvalidReason.ReleaseLicenseRequired:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.BrokenLicense64));
							dlg.lbFailText.Text = string.Format("The product you've installed is a release version and requires a full license to run, while your license only allows access to the beta versions. If you think this is wrong, contact sales@vendor.example.\r\n\r\nIf you already have a full license, click one of the buttons below to obtain your license.", aArgs.ProductName);
							break;
						// Any other reason, including Licensed, falls here and shows the
						// trial-expired text.
						default:
							dlg.CancelButton = dlg.btnCancel;
							dlg.pbImage.Image = Image.FromStream(new System.IO.MemoryStream(ImageResources.TrialLicense64));
							dlg.lbFailTextHeader.Text = string.Format("We're sorry, but your trial license for {0} has expired.", aArgs.ProductName);
							dlg.lbFailText.Text = string.Format("\r\nWe hope that you have enjoyed using {0} and that you will consider purchasing a full license from our website.", aArgs.ProductName);
							break;
					}

				}
                // ShowDialog blocks until a handler sets DialogResult or the form is closed, and
                // any result other than OK or Retry, such as closing the window, becomes Cancel.
                switch (dlg.ShowDialog())
                {
                    case DialogResult.OK:
                        aArgs.Action = WizardAction.Confirm;
                        break;
                    case DialogResult.Retry:
                        aArgs.Action = WizardAction.Retry;
                        break;
                    default:
                        aArgs.Action = WizardAction.Cancel;
                        break;
                }
            }
        }

        private void btnImportFromFile_Click(object sender, EventArgs e)
        {
            // Clearing the name stops the previous choice from being offered again.
            dlgOpen.FileName = "";
            if (dlgOpen.ShowDialog() == DialogResult.OK)
            {
                // Import errors are ignored on purpose. ConfirmService below decides the page from
                // whatever the statement now holds: No goes to page 5, anything else to page 3.
                try
                {
                    fInstance.Statement.ImportFromFile(dlgOpen.FileName);
                }
                catch { }
                LicenseEntry s;
                // The out value is not used; only the yes/no answer picks the page.
                if (fInstance.Statement.ConfirmService(fInstance.ProductName, fInstance.Edition, fInstance.ProductGuid, fInstance.MinorVersion, fInstance.MajorVersion, fInstance.Beta, fInstance.BuildDate, false, out s) == Licensing.ChoiceKind.No)
                    SwitchTo(5);
                else
                    SwitchTo(3, true);
            }
        }

        private void llIForgotMyPassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.UseShellExecute = true;
			psi.FileName = "https://secure.vendor.example/portal/passwordreminder";
			Process.Start(psi);
		}


        private void btn_DownloadLicense_Click(object sender, EventArgs e)
        {
			// The downloading page is shown before work starts so the user sees progress at once.
			SwitchTo(2);

			// The credentials are copied on the UI thread because the background lambda must not
			// read controls.
			var lUn = edUsername.Text;
			var lPw = edPassword.Text;
            AsyncRunner.ExecuteAsync(
            () =>
            {
				try
                {
					fInstance.Statement.Download(lUn, lPw);
					try
					{
						// Saving the user name is best effort: it needs the key to exist already,
						// and any registry error is swallowed so it never turns a good download
						// into a failure.
						RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RootKey, true);
						if (registryKey != null)
						{
							registryKey.SetValue(DownloadUserName, lUn);
							registryKey.Close();
						}
					}
					catch (Exception) { }
					// Invoke waits for the UI callback, so an exception thrown inside it, for
					// example by ConfirmService, returns to this thread and lands in the catch
					// below, showing page 4.
					Invoke((Delegate)new UiCallback(() =>
                    {
						LicenseEntry s;
						// The portal check is skipped when the product name is exactly this
						// string. Otherwise a No result from ConfirmService shows page 5 even if
						// the dialog has been hidden.
						if (fInstance.ProductName != "BranoMex Software" && fInstance.Statement.ConfirmService(fInstance.ProductName, fInstance.Edition, fInstance.ProductGuid, fInstance.MinorVersion, fInstance.MajorVersion, fInstance.Beta, fInstance.BuildDate, false, out s) == Licensing.ChoiceKind.No)
							SwitchTo(5);
						else if (Visible)
                        {
							// With the box ticked the dialog closes at once with Retry instead of
							// showing the list of downloaded licenses.
							if (cbCloseWhenDone.Checked)
								btn_Ok_Click(null, null);
							else
								SwitchTo(3);
						}
					}));
                }
				catch (Exception ex)
                {
					try
                    {
						// BeginInvoke does not wait; both nested catches swallow failures, so an
						// error raised while the form is already closing is dropped instead of
						// escaping the background thread.
						BeginInvoke((Delegate)new UiCallback(()=>
						{
							try
							{
								lblErrorMessage.Text = ex.Message;
								SwitchTo(4);
							}
							catch (Exception) { }
						}));
					}
					catch (Exception) { }
				}
            },true);
        }

        /// <summary>
        /// Invoke and BeginInvoke take a Delegate, so lambdas are wrapped in this parameterless
        /// type first.
        /// </summary>
        internal delegate void UiCallback();

		private void btnVisitCustomerPortal_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.UseShellExecute = true;
			psi.FileName = "https://secure.vendor.example/portal/licenses";
			Process.Start(psi);
		}

		private void lblRenewSub_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.UseShellExecute = true;
			psi.FileName = "https://secure.vendor.example/portal/renew";
			Process.Start(psi);
		}

		private void WFLicenseDialog_Shown(object sender, EventArgs e)
        {
			// Raising and activating the form on first show keeps it from opening behind other
			// windows.
			BringToFront();
			Activate();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			// Closing from the recheck-failed page reports Retry, the same result the OK button
			// gives.
			DialogResult = DialogResult.Retry;
		}
	}
}
