namespace BranoMex.Everwood.Live
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using Licensing;

    /// <summary>
    /// One licence: the key=value lines of a [License] fragment of a signed licence file, or the
    /// default trial the engine creates from a trial recorded in the registry.
    /// </summary>
    internal class License
    {
        private readonly NameValueCollection fOtherProperties = new NameValueCollection();

        public License(String aOrigin, DateTime aFileStart, DateTime aFileEnd, String[] aLines)
        {
            OriginalFilename = aOrigin;
            FileEndDate = aFileEnd;
            foreach (var lLine in aLines)
            {
                var lItems = lLine.Split(new[] { '=' }, 2);
                if (lItems.Length == 2)
                    fOtherProperties.Add(lItems[0].Trim(), lItems[1].Trim());
            }
            ProductName = fOtherProperties["ProductName"];
            ModeKind lEdition;
            Edition = Enum.TryParse(fOtherProperties["Edition"], true, out lEdition) ? lEdition : ModeKind.mkpUnknown;
            LicenseType lType;
            LicenseType = Enum.TryParse(fOtherProperties["LicenseType"], true, out lType) ? lType : LicenseType.Error;
            EndDate = ParseDate(fOtherProperties["EndDate"]);
            SubscriptionEnd = ParseDate(fOtherProperties["SubscriptionEnd"]);
            AllowBeta = fOtherProperties["AllowBeta"] == "1" || String.Equals(fOtherProperties["AllowBeta"], "true", StringComparison.OrdinalIgnoreCase);
            AllowFinal = fOtherProperties["AllowFinal"] != "0" && !String.Equals(fOtherProperties["AllowFinal"], "false", StringComparison.OrdinalIgnoreCase);
            MinVersion = ParseInt(fOtherProperties["MinVersion"]);
            MajorVersion = ParseInt(fOtherProperties["MajorVersion"]);
        }

        /// <summary>
        /// The default trial for a product: valid for the asked versions and edition until aEnd.
        /// </summary>
        public License(String aProductName, ModeKind aEdition, int aMin, int aMaj, bool aBeta, DateTime aEnd)
        {
            ProductName = aProductName;
            Edition = aEdition;
            MinVersion = aMin;
            MajorVersion = aMaj;
            AllowBeta = aBeta;
            AllowFinal = true;
            LicenseType = LicenseType.Trial;
            EndDate = aEnd;
            FileEndDate = aEnd;
            DefaultTrial = true;
        }

        public String ProductName { get; private set; }
        public ModeKind Edition { get; private set; }
        public LicenseType LicenseType { get; private set; }
        public DateTime? EndDate { get; private set; }
        public DateTime FileEndDate { get; private set; }
        public DateTime? SubscriptionEnd { get; private set; }
        public bool AllowBeta { get; private set; }
        public bool AllowFinal { get; private set; }
        public bool DefaultTrial { get; private set; }
        public String OriginalFilename { get; private set; }
        public int MinVersion { get; private set; }
        public int MajorVersion { get; private set; }

        /// <summary>
        /// Every key=value line of the fragment by name; null for a name that is missing.
        /// </summary>
        public NameValueCollection OtherProperties { get { return fOtherProperties; } }

        /// <summary>
        /// A licence for major version N (0 = every version) covers the versions up to N, so N must
        /// reach both the minimum and the major version asked for.
        /// </summary>
        public bool ChkVersion(int aMin, int aMaj)
        {
            return (MajorVersion == 0) || ((MajorVersion >= aMin) && (MajorVersion >= aMaj));
        }

        /// <summary>
        /// True when this licence replaces aOther: the same product and edition, and a full licence
        /// over a trial, or the same type with a later file end date.
        /// </summary>
        public bool IsBetterThan(License aOther)
        {
            if ((aOther == null) || (aOther.ProductName != ProductName) || (aOther.Edition != Edition))
                return false;
            if (LicenseType != aOther.LicenseType)
                return (LicenseType == LicenseType.Full) || (aOther.LicenseType == LicenseType.Error);
            return FileEndDate > aOther.FileEndDate;
        }

        private static DateTime? ParseDate(String aValue)
        {
            DateTime lDate;
            if (DateTime.TryParseExact(aValue, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out lDate))
                return lDate;
            return null;
        }

        private static int ParseInt(String aValue)
        {
            int lValue;
            return Int32.TryParse(aValue, out lValue) ? lValue : 0;
        }
    }
}
