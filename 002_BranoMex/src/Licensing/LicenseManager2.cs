/*
 * Stores the network license server address in the current user's registry and talks to that
 * server over plain HTTP. TrySetLicenseServer checks a candidate by fetching its hello path and
 * saves it only when the reply starts with the expected banner. A product check reads the saved
 * address and downloads the server certificate. ParseLicenseFile verifies the certificate's
 * integrity fields and takes a public key from it. The client then requests a license that carries
 * machine and user details and checks the signed reply with LicenseSigner.Verify against that key.
 * The public entry points catch network and parse errors and return false.
 */
namespace Licensing
{
	public static class LicenseManager2
	{
		public const int DefaultPort = 6875;

		private static string installGuid = global::System.Guid.Empty.ToString();

		public static string ReadLicenseServer()
		{
			// CreateSubKey opens the key or creates it, so even a read leaves the key in place; a
			// missing value yields null.
			global::Microsoft.Win32.RegistryKey registryKey = global::Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\BranoMex\\Everwood\\Live\\LicenseServer");
			string result;
			try
			{
				result = ((registryKey != null) ? registryKey.GetValue("LicenseServer", null)?.ToString() : null);
			}
			finally
			{
				global::System.IDisposable disposable = registryKey as global::System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Writes under the same key that ReadLicenseServer reads, so a saved value is returned by
		/// later reads.
		/// </summary>
		private static void set_LicenseServer(string aValue)
		{
			global::Microsoft.Win32.RegistryKey registryKey = global::Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\BranoMex\\Everwood\\Live\\LicenseServer");
			try
			{
				if (registryKey != null)
				{
					registryKey.SetValue("LicenseServer", aValue);
				}
			}
			finally
			{
				global::System.IDisposable disposable = registryKey as global::System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		private static bool ValidateAndSetLicenseServer(global::System.Uri aServerAddress)
		{
			if (aServerAddress.Port == 0)
			{
				aServerAddress = new global::System.UriBuilder(aServerAddress.Scheme, aServerAddress.Host, aServerAddress.Port).Uri;
			}
			// Only host and port are kept, so any path or query in the input is dropped and the
			// request always uses http.
			string url = global::System.String.Format("http://{0}:{1}/hello", aServerAddress.Host, aServerAddress.Port);
			global::System.Net.WebClient webClient = new global::System.Net.WebClient();
			bool result;
			try
			{
				// A network or HTTP failure throws here; TrySetLicenseServer catches it and
				// returns false.
				string text = webClient.DownloadString(url);
				// The reply is upper-cased before the prefix test, so the banner may arrive in any
				// letter case.
				result = (text != null && text.ToUpper().StartsWith("BRANOMEX SOFTWARE LICENSE SERVER"));
			}
			finally
			{
				global::System.IDisposable disposable = webClient as global::System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			if (result)
			{
				// The address is saved only after a positive reply, in the Uri's normalised string
				// form.
				set_LicenseServer(aServerAddress.ToString());
			}
			return result;
		}

		/// <summary>
		/// Null or non-http input returns false without any network traffic; a malformed URI or
		/// failed request also returns false.
		/// </summary>
		public static bool TrySetLicenseServer(string aServerAddress)
		{
			try
			{
				if (aServerAddress != null && aServerAddress.StartsWith("http://"))
				{
					return ValidateAndSetLicenseServer(new global::System.Uri(aServerAddress));
				}
			}
			catch (global::System.Exception)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Returns the first IPv4 entry in the DNS record for the local host name, skipping IPv6
		/// entries, or "unknown" if there is no IPv4 entry.
		/// </summary>
		private static string GetLocalIPAddress()
		{
			const string unknownAddress = "unknown";
			global::System.Net.IPAddress[] addressList;
			global::System.Net.IPAddress[] number = (addressList = global::System.Net.Dns.GetHostEntry(global::System.Net.Dns.GetHostName()).AddressList);
			int index = 0;
			for (;;)
			{
				if (number == null || index >= number.Length)
				{
					break;
				}
				global::System.Net.IPAddress value = addressList[index];
				if (value.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetwork)
				{
					return value.ToString();
				}
				index++;
			}
			return unknownAddress;
		}

		private static byte[] GetServerCertificate(global::System.Uri aServerAddress, global::System.DateTime aBuildDate)
		{
			// The build date goes into the query as yyyy-MM-dd; the raw reply bytes are returned
			// unparsed.
			string url = global::System.String.Format("http://{0}:{1}/certificate?builddate={2}", aServerAddress.Host, aServerAddress.Port, aBuildDate.ToString("yyyy-MM-dd"));
			global::System.Net.WebClient webClient = new global::System.Net.WebClient();
			byte[] result;
			try
			{
				result = webClient.DownloadData(url);
			}
			finally
			{
				global::System.IDisposable disposable = webClient as global::System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return result;
		}

		private static bool GetNetworkLicenseForProduct(global::System.Uri aServerAddress, global::BranoMex.Everwood.Live.LicensedProduct aProduct, int aVersion, global::System.DateTime aBuildDate, bool aBeta)
		{
			byte[] serverCertificate = GetServerCertificate(aServerAddress, aBuildDate);
			global::System.DateTime notAfter;
			global::System.DateTime subscriptionEndDate;
			string publicKey;
			// No license request is made unless the certificate parses, yields a public key, and
			// is valid no earlier than the build date.
			if (!ParseLicenseFile(serverCertificate, out notAfter, out publicKey, out subscriptionEndDate) || notAfter < aBuildDate || string.IsNullOrEmpty(publicKey))
			{
				return false;
			}
			// Free-text values are URL-encoded; the version, the formatted date and the lowercase
			// beta literal need no encoding.
			string url = global::System.String.Format("http://{0}:{1}/getlicense?machineid={2}&ip={3}&machinename={4}&machineusername={5}&productname={6}&platform={7}&productversion={8}&builddate={9}&beta={10}", new object[]
			{
				aServerAddress.Host,
				aServerAddress.Port,
				global::System.Web.HttpUtility.UrlEncode(global::BranoMex.Everwood.Live.LiveBase.MachineID),
				global::System.Web.HttpUtility.UrlEncode(GetLocalIPAddress()),
				global::System.Web.HttpUtility.UrlEncode(global::System.Environment.MachineName),
				global::System.Web.HttpUtility.UrlEncode(global::System.Environment.UserName),
				global::System.Web.HttpUtility.UrlEncode(aProduct.Name),
				global::System.Web.HttpUtility.UrlEncode(aProduct.Platform),
				aVersion,
				aBuildDate.ToString("yyyy-MM-dd"),
				(!aBeta) ? "false" : "true"
			});
			// The account user name is sent only when one is set.
			if (global::BranoMex.Everwood.Live.Live.AccountUsername != null)
			{
				url = url + "&username=" + global::System.Web.HttpUtility.UrlEncode(global::BranoMex.Everwood.Live.Live.AccountUsername);
			}
			global::System.Net.WebClient webClient = new global::System.Net.WebClient();
			string text;
			try
			{
				// The reply is checked with the certificate's public key; a null or empty result
				// means it was rejected.
				text = LicenseSigner.Verify(publicKey, webClient.DownloadData(url));
			}
			finally
			{
				global::System.IDisposable disposable = webClient as global::System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			if (!global::System.String.IsNullOrEmpty(text))
			{
				LicenseData licenseData = new LicenseData(text);
				// The license counts only if eq matches the product name, er matches the platform,
				// and et is not earlier than the build date.
				if (licenseData.eq == aProduct.Name && licenseData.er == aProduct.Platform && licenseData.et >= aBuildDate)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks up the saved address; with none, a non-http one, or any thrown error, the result
		/// is false.
		/// </summary>
		private static bool GetNetworkLicenseForProduct(global::BranoMex.Everwood.Live.LicensedProduct aProduct, int aVersion, global::System.DateTime aBuildDate, bool aBeta)
		{
			try
			{
				string text = ReadLicenseServer();
				if (text != null && text.StartsWith("http://"))
				{
					return GetNetworkLicenseForProduct(new global::System.Uri(text), aProduct, aVersion, aBuildDate, aBeta);
				}
			}
			catch (global::System.Exception)
			{
				return false;
			}
			return false;
		}

		public static bool CheckProductLicense(global::BranoMex.Everwood.Live.LicensedProduct aProduct, int aVersion, global::System.DateTime aBuildDate, bool aBeta, bool aSilent = false)
		{
			try
			{
				if (!aSilent)
				{
					bool flag = false;
					// The closure writes flag from inside the delegate, and the method returns it
					// once RunWithBusyWindow has returned.
					global::System.Action query = delegate
					{
						flag = GetNetworkLicenseForProduct(aProduct, aVersion, aBuildDate, aBeta);
					};
					BusyDialog.RunWithBusyWindow(query, "Please hang on a second, while we're obtaining your product licenses from the license server...");
					return flag;
				}
				GetNetworkLicenseForProduct(aProduct, aVersion, aBuildDate, aBeta);
			}
			catch (global::System.Exception)
			{
				return false;
			}
			return false;
		}

		public static bool ParseLicenseFile(byte[] aRawCertificate, out global::System.DateTime aEndDate, out string aPublicKey, out global::System.DateTime aSubscriptionEndDate)
		{
			// Every out parameter is reset first, so each early exit leaves them at their
			// defaults.
			aEndDate = default(global::System.DateTime);
			aPublicKey = null;
			aSubscriptionEndDate = default(global::System.DateTime);
			if (aRawCertificate == null)
			{
				return false;
			}
			// LoadLicense takes the array by ref, and HH then hashes whatever array that call
			// leaves behind.
			string license = LicenseManager.LoadLicense(ref aRawCertificate);
			uint hash = LicenseManager.HH(aRawCertificate);
			global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>> list = new global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>>();
			int num = 0;
			int num2;
			// Each section starts with CRLF and then a bracketed name, and its body runs from past
			// the closing bracket and its CRLF up to the next section. For example,
			// "\r\n[A]\r\nx=1\r\n[B]\r\ny" gives A = "x=1" and B = "y".
			for (;;)
			{
				num2 = license.IndexOf("\r\n[", num);
				if (num2 < 0)
				{
					break;
				}
				int num3 = license.IndexOf(']', num2);
				string key = license.Substring(num2 + 3, num3 - num2 - 3);
				num = num3;
				num2 = license.IndexOf("\r\n[", num);
				string value = (num2 != -1) ? license.Substring(num3 + 3, num2 - num3 - 3) : license.Substring(num3 + 3);
				list.Add(new global::System.Collections.Generic.KeyValuePair<string, string>(key, value));
			}
			global::System.DateTime startDate = global::System.DateTime.MinValue;
			global::System.DateTime endDate = global::System.DateTime.MinValue;
			string p1 = null;
			string p2 = null;
			string p3 = null;
			num = 0;
			// A missing SignatureInfo section becomes an empty string, so no keys match and both
			// dates stay at MinValue.
			string[] array = (list.Find((global::System.Collections.Generic.KeyValuePair<string, string> pair) => pair.Key == "SignatureInfo").Value ?? string.Empty).Split(new string[]
			{
				"\r\n"
			}, global::System.StringSplitOptions.None);
			while (num < array.Length)
			{
				string text = array[num];
				// Each line is split at the first '=' only, so values may themselves contain '='.
				string[] array2 = text.Split(new char[]
				{
					'='
				}, 2);
				if (array2.Length == 2)
				{
					string text2 = array2[0];
					if (text2 == "LicenseFileStartDate")
					{
						// ParseExact throws on a badly formatted date, and the exception reaches
						// the caller.
						startDate = global::System.DateTime.ParseExact(array2[1], "yyyy-MM-dd", global::System.Globalization.DateTimeFormatInfo.InvariantInfo);
					}
					else if (text2 == "LicenseFileEndDate")
					{
						endDate = global::System.DateTime.ParseExact(array2[1], "yyyy-MM-dd", global::System.Globalization.DateTimeFormatInfo.InvariantInfo);
					}
					else if (text2 == "P1")
					{
						p1 = array2[1];
					}
					else if (text2 == "P2")
					{
						p2 = array2[1];
					}
					else if (text2 == "P3")
					{
						p3 = array2[1];
					}
				}
				num++;
			}
			// P1 and P2 must equal HH2 of the start and end date ticks combined with the hash, and
			// P3 must equal the hash in decimal. A mismatch discards or empties the parsed
			// sections, so no public key is found.
			if (LicenseManager.HH2(startDate.Ticks, hash) != p1)
			{
				list = null;
			}
			if (LicenseManager.HH2(endDate.Ticks, hash) != p2)
			{
				list.Clear();
			}
			if (p3 != hash.ToString())
			{
				list = null;
			}
			// aEndDate is set whether or not the integrity checks passed; callers rely on the
			// return value.
			aEndDate = endDate;
			string value2 = ((list == null) ? null : global::System.Linq.Enumerable.FirstOrDefault(list, (global::System.Collections.Generic.KeyValuePair<string, string> pair) => pair.Key == "Network License Server").Value);
			num = 0;
			// Lines here may end in CRLF, CR or LF, and blank lines are dropped.
			string[] lines = ((value2 == null) ? null : value2.Split(new string[]
			{
				"\r\n",
				"\r",
				"\n"
			}, global::System.StringSplitOptions.RemoveEmptyEntries));
			if (lines != null)
			{
				while (num < lines.Length)
				{
					string text = lines[num];
					string[] array5 = text.Split(new char[]
					{
						'='
					}, 2);
					if (array5.Length == 2)
					{
						string text3 = array5[0];
						if (text3 == "SubscriptionEndDate")
						{
							aSubscriptionEndDate = global::System.DateTime.ParseExact(array5[1], "yyyy-MM-dd", global::System.Globalization.DateTimeFormatInfo.InvariantInfo);
						}
						else if (text3 == "PublicKey")
						{
							aPublicKey = array5[1];
						}
					}
					num++;
				}
			}
			// Success means only that a PublicKey entry was found; aSubscriptionEndDate stays at
			// its default if it is absent.
			return aPublicKey != null;
		}

		public static string GetInstallGuid()
		{
			return installGuid;
		}

		public static void SetInstallGuid(string aValue)
		{
			installGuid = aValue;
		}

		public static bool HasLicenseServer()
		{
			string text = ReadLicenseServer();
			// Any non-empty saved value counts here, including one without the http scheme that
			// the lookup paths would reject.
			return text != null && text.Length > 0;
		}
	}
}
