using System;
using System.Net.NetworkInformation;
using BranoMex.Everwood.Live;

namespace Licensing {
	/// <summary>
	/// Refreshes a product's licence from the network licence server, when one is set.
	/// </summary>
	public static class LicenseRefresher
	{
		public static bool IsOfflineMode()
		{
			return !NetworkInterface.GetIsNetworkAvailable();
		}

		/// <summary>
		/// Asks the network licence server for the product and records the answer (licensed, beta) in
		/// LicenseChecker.LicenseCache. False when no server is set.
		/// </summary>
		public static bool TryRefreshLicense(LicensedProduct aProduct, int aVersion, DateTime aBuildDate, bool aBeta, bool aQuiet)
		{
			if (!LicenseManager2.HasLicenseServer())
				return false;
			var lLicensed = LicenseManager2.CheckProductLicense(aProduct, aVersion, aBuildDate, aBeta, aQuiet);
			LicenseChecker.LicenseCache[new LicenseCacheKeyPair<string, string>(aProduct.Name, aProduct.Platform)] = new LicenseCacheKeyPair<bool, bool>(lLicensed, aBeta);
			return lLicensed;
		}
	}
}
