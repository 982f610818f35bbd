namespace BranoMex.Everwood.Live
{
    using System;

    /// <summary>
    /// The file hashes and the registry trial are shared with the IDE-side engine (Licensing.LicenseManager).
    /// </summary>
    internal partial class Statement
    {
        static uint HH(byte[] aData)
        {
            return Licensing.LicenseManager.HH(aData);
        }

        static String HH2(long aTicks, uint aHash)
        {
            return Licensing.LicenseManager.HH2(aTicks, aHash);
        }

        static int LicenseRegistryGetExpiringDays(String aProductName, Guid aProductGuid)
        {
            return Licensing.LicenseManager.LicenseRegistryGetExpiringDays(aProductName, aProductGuid);
        }
    }
}
