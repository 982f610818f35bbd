namespace BranoMex.Everwood.Live
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;
    using Licensing;
    using Microsoft.Win32;

    /// <summary>
    /// The products known to the update check and the licence check, by name and platform.
    /// </summary>
    public class LicensedProductCollection
    {
        private readonly Dictionary<LicenseCacheKeyPair<string, string>, LicensedProduct> fProducts = new Dictionary<LicenseCacheKeyPair<string, string>, LicensedProduct>();

        /// <summary>
        /// Starts with the products installed on this machine (HKLM SOFTWARE\BranoMex\&lt;Name&gt; for
        /// &lt;Platform&gt; with an InstallDir), which are known without any feed; the update check
        /// fills the same entries by name and platform.
        /// </summary>
        public LicensedProductCollection()
        {
            using (var lKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\BranoMex"))
                foreach (var lKeyName in lKey?.GetSubKeyNames() ?? new string[0])
                {
                    var lForIndex = lKeyName.IndexOf(" for ");
                    if (lForIndex < 0)
                        continue;
                    var lProduct = new LicensedProduct { Name = lKeyName.Substring(0, lForIndex), Platform = lKeyName.Substring(lForIndex + 5) };
                    if (lProduct.Installed)
                        fProducts[new LicenseCacheKeyPair<string, string>(lProduct.Name, lProduct.Platform)] = lProduct;
                }
        }

        public Dictionary<LicenseCacheKeyPair<string, string>, LicensedProduct> GetProducts()
        {
            return fProducts;
        }

        public LicensedProduct this[LicenseCacheKeyPair<string, string> aKey]
        {
            get { return fProducts[aKey]; }
        }
    }

    /// <summary>
    /// The shared state of the licensing library: the engine, the products, the account and the
    /// licensing server's address. Nothing here touches WPF, so hosts under Mono can set it.
    /// </summary>
    public class LiveBase
    {
        public const string SettingsKey = "Software\\BranoMex\\Everwood\\Live";
        public const string DefaultServerUrl = "https://licensing.example";

        private static LicenseManager fST;
        private static readonly object fLock = new object();

        /// <summary>
        /// The IDE-side licence engine, created on first use; its licence dialog is the licence manager program.
        /// </summary>
        internal static LicenseManager ST
        {
            get
            {
                lock (fLock)
                {
                    if (fST == null)
                    {
                        fST = new LicenseManager();
                        fST.OnLicenseDialogNeeded += LicenseManager.DefaultLicenseNeeded;
                    }
                    return fST;
                }
            }
        }

        public static LicensedProductCollection LicensedProducts { get; } = new LicensedProductCollection();

        public static string ClientName { get; set; }
        public static string AccountUsername { get; set; }
        public static string AccountToken { get; set; }

        /// <summary>
        /// Identifies this machine to the licensing server: a hash of the machine name.
        /// </summary>
        public static string MachineID
        {
            get
            {
                using (var lSha = SHA1.Create())
                {
                    var lHash = lSha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                    var lResult = new StringBuilder();
                    foreach (var b in lHash)
                        lResult.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                    return lResult.ToString();
                }
            }
        }

        /// <summary>
        /// The licensing server's address: HKCU Software\BranoMex\Everwood\Live, value ServerUrl.
        /// </summary>
        public static string ServerUrl
        {
            get
            {
                using (var lKey = Registry.CurrentUser.OpenSubKey(SettingsKey))
                {
                    var lValue = lKey?.GetValue("ServerUrl") as string;
                    return String.IsNullOrEmpty(lValue) ? DefaultServerUrl : lValue.TrimEnd('/');
                }
            }
            set
            {
                using (var lKey = Registry.CurrentUser.CreateSubKey(SettingsKey))
                    lKey.SetValue("ServerUrl", value);
            }
        }
    }
}
