namespace BranoMex.Everwood.Live
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Licensing;
    using Microsoft.Win32;

    /// <summary>
    /// What the IDE plug-ins call.
    /// </summary>
    public class Live : LiveBase
    {
        public static IntPtr HostHWND { get; set; }

        public static bool UpdatesAvailable { get; set; }

        public static bool HasAccount
        {
            get { return !String.IsNullOrEmpty(AccountUsername) && !String.IsNullOrEmpty(AccountToken); }
        }

        public static void Cleanup()
        {
            ST.Cleanup();
        }

        public static void ShowProductManager()
        {
            LicenseDownloader.ShowLicenseWindow(new ProductManagerForm(), false);
        }

        /// <summary>
        /// Shows the sign-in window unless an account is signed in already (aForce shows it anyway);
        /// true when an account is signed in afterwards.
        /// </summary>
        public static bool WelcomeLogin(bool aForce)
        {
            if (!aForce && HasAccount)
                return true;
            return new LoginForm().ShowDialogForm(true);
        }

        /// <summary>
        /// True while the user-set time in DelayVersionCheckUntil (HKCU Software\BranoMex\Everwood\Live,
        /// yyyy-MM-dd) lies ahead.
        /// </summary>
        public static bool ShouldDelayVersionCheck()
        {
            using (var lKey = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                DateTime lUntil;
                return DateTime.TryParseExact(lKey?.GetValue("DelayVersionCheckUntil") as string, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out lUntil) && (DateTime.Now < lUntil);
            }
        }

        /// <summary>
        /// The trial reminder shows once a day per product: true when it was shown today already,
        /// otherwise today is recorded (HKCU Software\BranoMex\Everwood\Live\TrialMessages).
        /// </summary>
        public static bool ShouldDelayTrialMessage(string aProductName)
        {
            using (var lKey = Registry.CurrentUser.CreateSubKey(SettingsKey + "\\TrialMessages"))
            {
                var lToday = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                if ((lKey.GetValue(aProductName) as string) == lToday)
                    return true;
                lKey.SetValue(aProductName, lToday);
                return false;
            }
        }

        /// <summary>
        /// Downloads the signed-in account's licences into the store; without an account it asks for
        /// one first when aShowLogin is set. False when nothing was imported or the server refused.
        /// </summary>
        public static bool RedownloadLicenses(bool aShowLogin)
        {
            if (!HasAccount && !(aShowLogin && WelcomeLogin(false)))
                return false;
            try
            {
                return ST.Download(AccountUsername, AccountToken);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ImportLicenseFromFile()
        {
            using (var lDialog = new System.Windows.Forms.OpenFileDialog())
            {
                lDialog.Filter = "License files (*.license)|*.license";
                if (lDialog.ShowDialog() == DialogResult.OK)
                    ST.ImportFromFile(lDialog.FileName);
            }
        }
    }
}
