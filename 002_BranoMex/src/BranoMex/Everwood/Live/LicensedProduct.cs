namespace BranoMex.Everwood.Live
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// A product of the maker's catalogue: what the update feeds report, where it is installed
    /// (HKLM SOFTWARE\BranoMex\&lt;Name&gt; for &lt;Platform&gt;) and the licence state the licence check found.
    /// </summary>
    public class LicensedProduct
    {
        public string Name { get; set; }
        public string Platform { get; set; }

        // Set by the licence check (LicenseChecker) from the engine's result only.
        public bool Trial { get; set; }
        public bool Licensed { get; set; }
        public int TrialDaysLeft { get; set; }
        public bool LicenseBuildNewerThanSubscription { get; set; }
        public bool LicenseFileExpired { get; set; }
        public bool LicenseAllowsBeta { get; set; }
        public bool LicenseAllowsRelease { get; set; }
        public bool LicenseSubscriptionExpired { get; set; }
        public string LicenseInfo { get; set; }

        public bool AcceptsEmbarcaderoSerialNumber { get; set; }
        public int[] EmbarcaderoProductIDs { get; set; }
        public int EmbarcaderoActivatedProductID { get; set; }
        public string EmbarcaderoVersionName { get; set; }

        // Filled by the update check.
        public string LatestVersion { get; set; }
        public string LatestPrereleaseVersion { get; set; }
        public string LatestLicensedDownloadURL { get; set; }
        public string LatestTrialOrFreeDownloadURL { get; set; }
        public DateTime LatestVersionReleaseDate { get; set; }
        public bool LatestVersionAccessExpired { get; set; }

        public int LatestVersionBuild { get { return GetBuildFromVersion(LatestVersion); } }
        public int LatestPrereleaseVersionBuild { get { return GetBuildFromVersion(LatestPrereleaseVersion); } }

        /// <summary>
        /// 1 while the engine reports an active trial, 0 otherwise.
        /// </summary>
        public int CouldBeTrial { get { return Trial ? 1 : 0; } }
        public bool TrialExpired { get { return Trial && (TrialDaysLeft < 0); } }
        public bool IsActiveTrial { get { return Trial && !TrialExpired; } }

        public string DisplayName { get { return Name; } }
        public string FullName { get { return String.IsNullOrEmpty(Platform) ? Name : Name + " for " + Platform; } }
        public string ActualDisplayFullName { get { return String.IsNullOrEmpty(Platform) ? DisplayName : DisplayName + " for " + Platform; } }

        public string InstallDir { get { return ReadInstallValue("InstallDir"); } }
        public bool Installed { get { return !String.IsNullOrEmpty(InstallDir); } }

        /// <summary>
        /// An installed product whose installed build (the key's Version value) is older than the
        /// latest release or prerelease of the feed.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                return Installed && (Math.Max(LatestVersionBuild, LatestPrereleaseVersionBuild) > GetBuildFromVersion(ReadInstallValue("Version")));
            }
        }

        public bool UpdateIsPrerelease { get { return LatestPrereleaseVersionBuild > LatestVersionBuild; } }
        public bool UpdateIsNotFree { get { return LatestVersionAccessExpired; } }

        /// <summary>
        /// The build number: the last part of a dotted version ("10.0.0.1234" gives 1234); -1 when there is none.
        /// </summary>
        public static int GetBuildFromVersion(string aVersion)
        {
            if (String.IsNullOrEmpty(aVersion))
                return -1;
            int lBuild;
            return Int32.TryParse(aVersion.Substring(aVersion.LastIndexOf('.') + 1), out lBuild) ? lBuild : -1;
        }

        private string ReadInstallValue(string aName)
        {
            using (var lKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\BranoMex\\" + Name + " for " + Platform))
                return lKey?.GetValue(aName)?.ToString();
        }
    }
}
