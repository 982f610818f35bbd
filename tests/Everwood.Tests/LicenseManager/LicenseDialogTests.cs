/*
 * Drives the licence dialog end to end on a real WinForms message loop. Each test builds event
 * args, calls something that shows the dialog modally, and hands Drive an ordered list of steps
 * that find controls by name, check them and click them. Drive's timer runs on the same thread as
 * the modal loop, so the steps see the open dialog and must close it themselves. After the modal
 * call returns, the test checks the Action the dialog wrote back into the args. Tests that change
 * current-user registry values or the server URL put the old values back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BranoMex.Everwood.Live;
using Licensing;
using LicenseDialogs;
using LicensingServer;
using Xunit;

namespace Everwood.Tests.LicenseManager
{
	/// <summary>
	/// DisableParallelization keeps this collection from running alongside others, because Drive
	/// picks forms out of the process-wide Application.OpenForms list.
	/// </summary>
	[CollectionDefinition("LicenseManager dialogs", DisableParallelization = true)]
	public class LicenseDialogCollection { }

	/// <summary>
	/// Drives the licence dialog under Xvfb: each test shows the modal dialog and closes it itself
	/// through a timer on the dialog's thread.
	/// </summary>
	[Collection("LicenseManager dialogs")]
	public class LicenseDialogTests
	{
		/// <summary>
		/// The theory's expected header texts are built from this exact string, so the dialog must
		/// show the product name unchanged.
		/// </summary>
		const string Product = "Everwood Tests Unlicensed Product";

		/// <summary>
		/// Only the statement, the reason and the days left vary between tests; every other
		/// argument is fixed, with a zero Guid and the current UTC time.
		/// </summary>
		static LicenseDialogEventArgs Args(Statement aStatement, LicenseStatus aReason, int aDaysLeft = 0)
		{
			return new LicenseDialogEventArgs(aStatement, Product, Guid.Empty, ModeKind.mkpDotNet, 0, 0, false, DateTime.UtcNow, aReason, aDaysLeft);
		}

		static T Find<T>(Form aForm, string aName) where T : Control
		{
			// Find searches the whole control tree, and Single throws when the name is missing or
			// used twice, so a renamed control fails the step instead of matching the wrong one.
			return (T)aForm.Controls.Find(aName, true).Single();
		}

		static bool PageShown(Form aForm, string aPage)
		{
			// Each wizard page is a panel, and a page counts as shown when its panel is Visible.
			return Find<Panel>(aForm, aPage).Visible;
		}

		/// <summary>
		/// Runs aShow (which opens the modal dialog) while a timer on this thread hands the open
		/// dialog to each step in turn; a step returns true once it is done. After 30 s every open
		/// form is closed and the test fails.
		/// </summary>
		static void Drive(Action aShow, params Func<Form, bool>[] aSteps)
		{
			// A step stays at the head of the queue and is called again on later ticks until it
			// returns true.
			var lSteps = new Queue<Func<Form, bool>>(aSteps);
			var lStarted = DateTime.UtcNow;
			Exception lError = null;
			var lTimeout = false;
			// A WinForms Timer raises Tick on the thread that created it. Its handler therefore
			// runs inside the modal dialog's message loop every 100 ms and can touch the controls
			// directly.
			using (var lTimer = new Timer { Interval = 100 })
			{
				lTimer.Tick += (s, e) =>
				{
					// Before the dialog appears this is null, and the tick does nothing except
					// check the timeout.
					var lDialog = Application.OpenForms.OfType<LicenseDialog>().FirstOrDefault(f => f.Visible);
					try
					{
						// After 30 s the flag is set and any open dialog is closed, so the modal
						// call returns and the assert after it fails the test.
						if (DateTime.UtcNow - lStarted > TimeSpan.FromSeconds(30))
						{
							lTimeout = true;
							lDialog?.Close();
						}
						else if (lDialog != null && lSteps.Count > 0 && lSteps.Peek()(lDialog))
							lSteps.Dequeue();
					}
					catch (Exception ex)
					{
						// An exception thrown inside Tick cannot reach the test directly. It is
						// stored, the remaining steps are dropped and the dialog is closed, and
						// Drive rethrows it once aShow returns.
						lError = ex;
						lSteps.Clear();
						lDialog.Close();
					}
				};
				lTimer.Start();
				// This blocks in the modal loop until a step or the timeout closes the dialog.
				aShow();
				lTimer.Stop();
			}
			if (lError != null)
				throw new Exception("A step failed", lError);
			Assert.False(lTimeout, "the dialog did not reach the expected page");
			// An empty queue proves every step returned true; a dialog that closed before the
			// later steps ran fails here.
			Assert.Empty(lSteps);
		}

		/// <summary>
		/// The rows cover an active trial, an expired subscription and a missing licence; the
		/// cancel button reads "OK" only for the trial.
		/// </summary>
		[Theory]
		[InlineData((int)LicenseStatus.TrialActive, "This is a trial license of " + Product + ".", "Your trial license will expire in 12 days.", "OK")]
		[InlineData((int)LicenseStatus.SubExpired, "We're sorry, but your subscription for " + Product + " has expired.", "builds released while your subscription was current", "Cancel")]
		[InlineData((int)LicenseStatus.Missing, "We're sorry, but the license file for " + Product + " cannot be found.", "purchase a full license for " + Product, "Cancel")]
		public void ReasonPageShowsItsTextsAndCancelReportsCancel(int aReason, string aHeader, string aText, string aCancelText)
		{
			// The 12 days left produce the trial row's "expire in 12 days" text.
			var lArgs = Args(null, (LicenseStatus)aReason, 12);
			// Action starts as Confirm, so the final assert proves that the click changed it to
			// Cancel.
			lArgs.Action = LicenseDialogAction.Confirm;
			Drive(() => LicenseDialog.Show(lArgs), f =>
			{
				Assert.True(PageShown(f, "wpInvalidLicense"));
				Assert.False(PageShown(f, "wpDownload"));
				Assert.Equal(aHeader, Find<Label>(f, "lbFailTextHeader").Text);
				Assert.Contains(aText, Find<Label>(f, "lbFailText").Text);
				Assert.NotNull(Find<PictureBox>(f, "pbImage").Image);
				var lCancel = Find<Button>(f, "btnCancel");
				Assert.Equal(aCancelText, lCancel.Text);
				// Being the form's CancelButton means Escape triggers the same button.
				Assert.Same(lCancel, f.CancelButton);
				lCancel.PerformClick();
				return true;
			});
			Assert.Equal(LicenseDialogAction.Cancel, lArgs.Action);
		}

		[Fact]
		public void CancelOfALicensedProductConfirms()
		{
			var lArgs = Args(null, LicenseStatus.Licensed);
			// For a Licensed reason the same cancel button leaves Confirm in Action rather than
			// Cancel.
			Drive(() => LicenseDialog.Show(lArgs), f => { Find<Button>(f, "btnCancel").PerformClick(); return true; });
			Assert.Equal(LicenseDialogAction.Confirm, lArgs.Action);
		}

		static object SetRememberedName(object aValue)
		{
			// The value is written, or deleted when aValue is null, and the previous value is
			// returned, so passing that value back later restores the key. DeleteValue with false
			// does not throw when the value is absent.
			using (var lKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\BranoMex"))
			{
				var lOld = lKey.GetValue("DownloadUserName");
				if (aValue == null)
					lKey.DeleteValue("DownloadUserName", false);
				else
					lKey.SetValue("DownloadUserName", aValue);
				return lOld;
			}
		}

		[Fact]
		public void DownloadButtonOpensTheLoginPageWithTheRememberedName()
		{
			var lOld = SetRememberedName("someone@example.com");
			try
			{
				var lArgs = Args(null, LicenseStatus.Missing);
				Drive(() => LicenseDialog.Show(lArgs), f =>
				{
					Find<Button>(f, "btn_DownloadMyLicense").PerformClick();
					Assert.True(PageShown(f, "wpDownload"));
					Assert.False(PageShown(f, "wpInvalidLicense"));
					// The download page prefills the user name from the remembered value set
					// above.
					Assert.Equal("someone@example.com", Find<TextBox>(f, "edUsername").Text);
					// On the login page Enter triggers btn_DownloadLicense.
					Assert.Same(Find<Button>(f, "btn_DownloadLicense"), f.AcceptButton);
					Find<Button>(f, "btnCancel2").PerformClick();
					return true;
				});
				Assert.Equal(LicenseDialogAction.Cancel, lArgs.Action);
			}
			finally
			{
				SetRememberedName(lOld);
			}
		}

		/// <summary>
		/// Clicks a button later, from the message loop, so that a modal dialog it opens does not
		/// block the step that clicked it.
		/// </summary>
		static bool ClickLater(Form aForm, string aButton)
		{
			// BeginInvoke queues the click, so this step returns true and is dequeued before the
			// file dialog's own modal loop starts. Ticks dispatched by that loop then move on to
			// ChooseFile.
			aForm.BeginInvoke((Action)(() => Find<Button>(aForm, aButton).PerformClick()));
			return true;
		}

		/// <summary>
		/// Picks aFile in the open file dialog, once it is open.
		/// </summary>
		static bool ChooseFile(string aFile)
		{
			// The file dialog is the visible form that is not the licence dialog; until it appears
			// the step returns false and is retried on the next tick.
			var lDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is LicenseDialog) && f.Visible);
			if (lDialog == null)
				return false;
			var lControls = All(lDialog).ToList();
			// The exact-type check skips ComboBox subclasses; the last plain ComboBox in tree
			// order takes the file name.
			lControls.OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = aFile;
			lControls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
			return true;
		}

		static IEnumerable<Control> All(Control aParent)
		{
			// Walks depth first and lazily, yielding a parent before its children.
			foreach (Control c in aParent.Controls)
			{
				yield return c;
				foreach (var lChild in All(c))
					yield return lChild;
			}
		}

		[Fact]
		public void ImportingAFileThatIsNoLicenceLeadsToTheRecheckPage()
		{
			var lFile = Path.Combine(Path.GetTempPath(), "EverwoodTests-NotALicense.license");
			// The file has a licence section but its first line is no signature, so the import
			// must fail.
			File.WriteAllText(lFile, "not a signature\r\n[License]\r\nProduct=" + Product + "\r\n");
			try
			{
				var lArgs = Args(new Statement(), LicenseStatus.Missing);
				Drive(() => LicenseDialog.Show(lArgs),
					f => ClickLater(f, "btnImportFromFile"),
					f => ChooseFile(lFile),
					f =>
					{
						// The recheck page appears only after the import has run, so the step
						// waits for it by returning false.
						if (!PageShown(f, "wpRecheckFailed"))
							return false;
						Assert.Same(Find<Button>(f, "btnClose"), f.AcceptButton);
						Find<Button>(f, "btnClose").PerformClick();
						return true;
					});
				// Closing the recheck page reports Retry, not Cancel.
				Assert.Equal(LicenseDialogAction.Retry, lArgs.Action);
			}
			finally
			{
				File.Delete(lFile);
			}
		}

		[Fact]
		public void ProgramStartsAtTheLoginPageAndAFailedDownloadShowsTheServersRefusal()
		{
			// Binding to port 0 lets the system pick a free port, and stopping the listener frees
			// that port for the server started below.
			var lListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			lListener.Start();
			var lPort = ((System.Net.IPEndPoint)lListener.LocalEndpoint).Port;
			lListener.Stop();
			// The remembered name is removed so the login page starts empty; the old value is kept
			// for the finally block.
			var lOldName = SetRememberedName(null);
			object lOldUrl;
			// The current ServerUrl value is saved so the finally block can put it back or delete
			// it.
			using (var lKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LiveBase.SettingsKey))
				lOldUrl = lKey.GetValue("ServerUrl");
			try
			{
				using (new StandInServer(lPort, Path.Combine(Path.GetTempPath(), "EverwoodTests-NoProducts.txt")))
				{
					LiveBase.ServerUrl = "http://127.0.0.1:" + lPort;
					// Invoking the assembly's entry point with no arguments starts the program the
					// way a user would, instead of calling LicenseDialog.Show.
					Drive(() => typeof(LicenseDialog).Assembly.EntryPoint.Invoke(null, null),
						f =>
						{
							Assert.True(PageShown(f, "wpDownload"));
							Find<TextBox>(f, "edUsername").Text = "nobody@example.com";
							Find<TextBox>(f, "edPassword").Text = "wrong";
							Find<Button>(f, "btn_DownloadLicense").PerformClick();
							return true;
						},
						f =>
						{
							// The download runs against the local server, and the step keeps
							// returning false until the failure page shows.
							if (!PageShown(f, "wpDownloadFailed"))
								return false;
							Assert.Equal(StandInServer.Refusal, Find<Label>(f, "lblErrorMessage").Text);
							Assert.Same(Find<Button>(f, "btnRetry"), f.AcceptButton);
							// Retry leads back to the login page, which is checked right after the
							// click.
							Find<Button>(f, "btnRetry").PerformClick();
							Assert.True(PageShown(f, "wpDownload"));
							Find<Button>(f, "btnCancel2").PerformClick();
							return true;
						});
					// A refused login must not remember the name: the call returns the current
					// value, which must be null.
					Assert.Null(SetRememberedName(null));
				}
			}
			finally
			{
				SetRememberedName(lOldName);
				using (var lKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LiveBase.SettingsKey))
					if (lOldUrl == null)
						lKey.DeleteValue("ServerUrl", false);
					else
						lKey.SetValue("ServerUrl", lOldUrl);
			}
		}

		[Fact]
		public void DefaultLicenseNeededShowsTheDialogThroughEpAndReportsCancel()
		{
			var lArgs = Args(null, LicenseStatus.Missing);
			var lSeen = false;
			// Statement.DefaultLicenseNeeded is called directly with a null sender and must still
			// show the dialog.
			Drive(() => Statement.DefaultLicenseNeeded(null, lArgs), f =>
			{
				// The header check is recorded here and asserted after Drive returns.
				lSeen = Find<Label>(f, "lbFailTextHeader").Text.Contains("cannot be found");
				Find<Button>(f, "btnCancel").PerformClick();
				return true;
			});
			Assert.True(lSeen);
			Assert.Equal(LicenseDialogAction.Cancel, lArgs.Action);
		}
	}
}
