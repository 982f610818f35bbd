using System;
using System.Globalization;
using System.Text;
using Microsoft.Win32;

namespace Licensing {
	/// <summary>
	/// File hashes and the registry trial; Statement (the licence dialog's engine) forwards here.
	/// </summary>
	internal partial class LicenseManager
	{
		internal const string TrialsKey = "Software\\BranoMex\\Everwood\\Live\\Trials";

		/// <summary>
		/// 32-bit FNV-1a hash of a licence file's data.
		/// </summary>
		internal static uint HH(byte[] aData)
		{
			uint lHash = 2166136261;
			foreach (var b in aData)
				lHash = (lHash ^ b) * 16777619;
			return lHash;
		}

		/// <summary>
		/// A date bound to a file hash, as the signature info stores it.
		/// </summary>
		internal static string HH2(long aTicks, uint aHash)
		{
			return HH(Encoding.ASCII.GetBytes(aTicks.ToString(CultureInfo.InvariantCulture) + ":" + aHash.ToString(CultureInfo.InvariantCulture))).ToString("x8");
		}

		/// <summary>
		/// Whole days left of the trial recorded for the product (by name) under HKCU, as its end date
		/// (yyyy-MM-dd, UTC); 0 when none is recorded or it has passed. Nothing is created here.
		/// </summary>
		internal static int LicenseRegistryGetExpiringDays(string aProductName, Guid aProductGuid)
		{
			using (var lKey = Registry.CurrentUser.OpenSubKey(TrialsKey))
			{
				DateTime lEnd;
				if ((lKey == null) || (aProductName == null) || !DateTime.TryParseExact(lKey.GetValue(aProductName) as string, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out lEnd))
					return 0;
				var lDays = (lEnd - DateTime.UtcNow.Date).Days;
				return lDays > 0 ? lDays : 0;
			}
		}
	}
}
