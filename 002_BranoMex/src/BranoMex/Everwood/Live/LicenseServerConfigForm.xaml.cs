/*
 * Lets the user enter a license-server address, fills in a missing scheme and port, and checks it
 * in the background without blocking the window. The constructor pre-fills the text box from the
 * stored server and sets the OK button's state. OK_Click hides the inputs, shows the progress
 * panel, and passes the address to LicenseManager2.TrySetLicenseServer through
 * DeferredAction.ExecuteAsync. Dispatcher.Invoke then brings the result back to the UI thread,
 * which either closes the window with a true result or restores the inputs and shows a message.
 * fLicenseServer carries the finished address into the background delegate.
 */
namespace BranoMex.Everwood.Live
{
	public partial class LicenseServerConfigForm : global::System.Windows.Window
	{
		private void OK_Click(object sender, global::System.Windows.RoutedEventArgs e)
		{
			// These three visibility changes stop a second submit while the check runs; both
			// outcomes below reverse or end them.
			this.Servers.Visibility = global::System.Windows.Visibility.Collapsed;
			this.ProgressPanel.Visibility = global::System.Windows.Visibility.Visible;
			this.OkButton.Visibility = global::System.Windows.Visibility.Collapsed;
			string serverAddress = this.ServerAddress.Text;
			if (serverAddress != null && !serverAddress.StartsWith("http://") && !serverAddress.StartsWith("https://"))
			{
				serverAddress = "http://" + serverAddress;
			}
			if (!global::System.Linq.Enumerable.Contains<char>(serverAddress.Substring(6), ':'))
			{
				serverAddress += ":6875";
			}
			// The field, not the local, is what the background delegate reads.
			this.fLicenseServer = serverAddress;
			// The check makes a network call, so it runs here rather than on the UI thread.
			global::Licensing.AsyncHelpers.DeferredAction.ExecuteAsync(delegate
			{
				if (global::Licensing.LicenseManager2.TrySetLicenseServer(this.fLicenseServer))
				{
					// Window properties and Close may only be touched on the UI thread, hence the
					// marshalling in both branches.
					this.Dispatcher.Invoke(new UiCallback(delegate()
					{
						this.DialogResult = new bool?(true);
						this.Close();
					}), new object[0]);
					return;
				}
				this.Dispatcher.Invoke(new UiCallback(delegate()
				{
					this.Servers.Visibility = global::System.Windows.Visibility.Visible;
					this.ProgressPanel.Visibility = global::System.Windows.Visibility.Collapsed;
					this.OkButton.Visibility = global::System.Windows.Visibility.Visible;
					global::BranoMex.Everwood.Live.MessageForm.ShowMessage("We're Sorry,", "The specified server could not be reached, or is not a valid BranoMex Network License Server.");
				}), new object[0]);
			}, true);
		}

		private void Cancel_Click(object sender, global::System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = new bool?(false);
			this.Close();
		}

		private void Hyperlink_Click(object sender, global::System.Windows.RoutedEventArgs e)
		{
			// Opens the hyperlink's target URI with the shell's default handler.
			global::System.Diagnostics.Process.Start(((global::System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString());
		}

		private void ServerAddress_TextChanged(object sender, global::System.Windows.Controls.TextChangedEventArgs e)
		{
			string text = this.ServerAddress.Text;
			// OK is enabled for any non-empty text, including whitespace only.
			this.OkButton.IsEnabled = ((text != null ? text.Length : 0) > 0);
		}

		public LicenseServerConfigForm()
		{
			this.InitializeComponent();
			this.ProgressPanel.Visibility = global::System.Windows.Visibility.Collapsed;
			this.OutroNoBonjour.Visibility = global::System.Windows.Visibility.Visible;
			this.Bonjour.Visibility = global::System.Windows.Visibility.Collapsed;
			this.fLicenseServer = global::Licensing.LicenseManager2.ReadLicenseServer();
			// Only a stored value with the http scheme is shown; anything else leaves the box at
			// its initial content.
			if (this.fLicenseServer?.StartsWith("http://") == true)
			{
				this.ServerAddress.Text = this.fLicenseServer;
			}
			// Called directly with null arguments so the OK button matches the pre-filled text
			// before the user types.
			this.ServerAddress_TextChanged(null, null);
		}

		private string fLicenseServer;

		internal delegate void UiCallback();
	}
}
