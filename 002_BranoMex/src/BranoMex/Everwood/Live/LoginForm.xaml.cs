namespace BranoMex.Everwood.Live
{
    using System;
    using System.IO;
    using System.Net;
    using System.Web;
    using System.Windows;

    /// <summary>
    /// Signs in to the licensing server's account (ServerUrl + /api/login) and keeps the account
    /// name and the token it returns in Live.AccountUsername and Live.AccountToken.
    /// </summary>
    public partial class LoginForm : Window
    {
        public LoginForm()
        {
            InitializeComponent();
            UserName.Text = Live.AccountUsername;
        }

        /// <summary>
        /// Shows the window (modal when asked); true when an account is signed in afterwards.
        /// </summary>
        public bool ShowDialogForm(bool aModal)
        {
            Licensing.LicenseDownloader.ShowLicenseWindow(this, aModal);
            return Live.HasAccount;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var lRequest = (HttpWebRequest)WebRequest.Create(String.Format(LiveBase.ServerUrl + "/api/login?name={0}&password={1}", HttpUtility.UrlEncode(UserName.Text), HttpUtility.UrlEncode(Password.Password)));
                using (var lResponse = lRequest.GetResponse())
                using (var lReader = new StreamReader(lResponse.GetResponseStream()))
                {
                    Live.AccountToken = lReader.ReadToEnd().Trim();
                    Live.AccountUsername = UserName.Text;
                }
                DialogResult = true;
            }
            catch (WebException ex)
            {
                var lText = ex.Message;
                if (ex.Response != null)
                    using (var lReader = new StreamReader(ex.Response.GetResponseStream()))
                        lText = lReader.ReadToEnd();
                ErrorText.Text = lText;
                ErrorText.Visibility = Visibility.Visible;
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
