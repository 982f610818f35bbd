/*
 * Keeps the in-memory set of signed product licenses, decides whether a given product build may
 * run, and asks the host through the OnLicenseDialogNeeded event when it may not. Licenses come
 * from *.license files in a per-user store folder: LoadLicense checks each file's RSA/SHA1
 * signature, ImportFromBlob parses its bracketed sections into records and user fields, and
 * Cleanup drops records that a later one supersedes. ConfirmService picks the best matching record
 * and passes it to ConfirmLicense or ConfirmTrialLicense, whose dialog answers can trigger
 * Download, ImportFromFile or LoadFromStore and then a re-check. The time of the last trial prompt
 * is kept in the registry so trial reminders appear at most once per UTC day while the trial is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Text;
using System.Web;
using System.Runtime.InteropServices;
using BranoMex.Everwood.Live;
using LicenseRecord = BranoMex.Everwood.Live.License;

namespace Licensing {
	internal partial class LicenseManager

	{

		/// <summary>
		/// Holds one "name=value" line split at the first '='; its MatchesValue is used as an
		/// Array.FindIndex predicate so a user field value already stored is not added twice.
		/// </summary>
		private class FieldLine
		{
			public string[] lItems;
			/// <summary>
			/// Compares trimmed text case-insensitively, so " Acme " matches "ACME"; lItems must
			/// hold at least two items.
			/// </summary>
			public bool MatchesValue(string a)
			{
				return 0 == String.Compare(a.Trim(), lItems[1].Trim(), StringComparison.InvariantCultureIgnoreCase);
			}

		}

		#region Constructor

		/// <summary>
		/// Read-only wrapper created lazily over fLicenses; it is a view, so it shows every later
		/// add and remove.
		/// </summary>
		private System.Collections.ObjectModel.ReadOnlyCollection<LicenseRecord> fIntLicenses = null;
		/// <summary>
		/// Time of the last trial reminder, persisted by SaveLTP and restored by LoadLTP.
		/// </summary>
		private DateTime fLastTrialPrompt = DateTime.MinValue;
		/// <summary>
		/// Live list of parsed licenses; records flagged DefaultTrial survive LoadFromStore, all
		/// others are rebuilt from the store.
		/// </summary>
		private List<LicenseRecord> fLicenses = new List<LicenseRecord>();
		/// <summary>
		/// Shared verifier and hash, created once on the first LoadLicense call and reused by every
		/// instance.
		/// </summary>
		private static System.Security.Cryptography.RSACryptoServiceProvider frsa = null;
		private static System.Security.Cryptography.SHA1 fsha1 = null;
		private static bool IsLineBreak(byte a)
		{
			return a == 10 || a == 13;
		}

		/// <summary>
		/// Set once by the static constructor; LoadLicense also locks on this string.
		/// </summary>
		private static string fStorePath = null;

		public ReadOnlyCollection<LicenseRecord> Licenses
		{
			get
			{
				fIntLicenses = fIntLicenses ?? fLicenses.AsReadOnly();
				return fIntLicenses;
			}
		}
		/// <summary>
		/// Handles records whose LicenseType is not 1. An active trial prompts at most once per UTC
		/// day; an expired one prompts every time and can only succeed through a download or import
		/// that leads to a re-check.
		/// </summary>
		private ConfirmResult ConfirmTrialLicense(LicenseRecord aLicense, Guid aGuid, int aMin, int aMaj, bool aBeta, DateTime aBuildDate, bool aAskToUpdate = true)
		{
			var xToday = DateTime.UtcNow;
			// A trial without an EndDate is treated as never expiring here.
			var xTrialExpired = xToday >= aLicense.EndDate.GetValueOrDefault(DateTime.MaxValue);
			// Saving the prompt time before raising the event means a host that shows a dialog and
			// then crashes still counts today's reminder as shown.
			if (aAskToUpdate && (xTrialExpired || (fLastTrialPrompt.Date != DateTime.UtcNow.Date)))
			{
				fLastTrialPrompt = DateTime.UtcNow;
				SaveLTP();
				var xStatus = xTrialExpired ? LicenseStatus.TrialExpired : LicenseStatus.TrialActive;
				// Remaining days are whole days, truncated: an EndDate 10.5 days ahead shows 10.
				var xDlg = new LicenseDialogEventArgs(this, aLicense.ProductName, aGuid, aLicense.Edition, aMin, aMaj, aBeta, aBuildDate, xStatus, (aLicense.EndDate - xToday).Value.Days);
				raise_OnLicenseDialogNeeded(this, xDlg);

				// Confirm breaks out so the expiry test below decides; a download or import that
				// fails also falls through to that test.
				switch (xDlg.Action)
				{
					case LicenseDialogAction.Cancel:
					return ConfirmResult.No;

					case LicenseDialogAction.Confirm:
					break;

					case LicenseDialogAction.Download:
					if (Download(xDlg.Username, xDlg.Password))
						return ConfirmResult.ReCheck;
					break;

					case LicenseDialogAction.Import:
					if (ImportFromFile(xDlg.Filename))
						return ConfirmResult.ReCheck;
					break;

			}

}

			if (!xTrialExpired)
				return ConfirmResult.Yes;
			return ConfirmResult.No;
}

		/// <summary>
		/// Checks a type 1 record against the build: the license file and the subscription must
		/// cover the build date, the record must not be past EndDate, and beta or final use must be
		/// allowed. With aAskToUpdate false it never raises the dialog and only returns Yes or No.
		/// </summary>
		private ConfirmResult ConfirmLicense(LicenseRecord aLicense, Guid aGuid, int aMin, int aMaj, bool aBeta, DateTime aBuildDate, bool aAskToUpdate = true)
		{
			LicenseStatus decision;
			if ((int)aLicense.LicenseType != 1)
				return ConfirmTrialLicense(aLicense, aGuid, aMin, aMaj, aBeta, aBuildDate, aAskToUpdate);
			decision = LicenseStatus.Missing;
			// Dates left null count as unlimited. Example: FileEndDate 2023-12-31 with a build
			// dated 2024-02-01 fails the first test.
			if ((aLicense.FileEndDate >= aBuildDate) && (aLicense.EndDate.GetValueOrDefault(DateTime.MaxValue) > DateTime.UtcNow) && (aLicense.SubscriptionEnd.GetValueOrDefault(DateTime.MaxValue) >= aBuildDate) && (aBeta ? aLicense.AllowBeta : aLicense.AllowFinal))
			{
				// A beta build also needs a subscription still running today; a final build does
				// not.
				if (!aBeta || (aLicense.SubscriptionEnd.GetValueOrDefault(DateTime.MaxValue) > DateTime.UtcNow))
					return ConfirmResult.Yes;
				decision = LicenseStatus.BetaExpired;
			}
			if (aAskToUpdate)
			{
				if (decision == LicenseStatus.Missing)
				{
					// Chooses the reason shown to the user. Example: subscription ending before
					// the build date gives SubExpired; if both the file and subscription cover the
					// build, only the beta/final permission failed, so BetaLicenseRequired or
					// ReleaseLicenseRequired is used instead.
					decision = (aLicense.SubscriptionEnd.GetValueOrDefault(DateTime.MaxValue) < aBuildDate) ? LicenseStatus.SubExpired : LicenseStatus.FileExpired;
					if (aLicense.EndDate.GetValueOrDefault(DateTime.MaxValue) < DateTime.UtcNow)
						decision = LicenseStatus.TrialExpired;
					else if ((aLicense.SubscriptionEnd.GetValueOrDefault(DateTime.MaxValue) >= aBuildDate) && (aLicense.FileEndDate >= aBuildDate))
					{
						if (aBeta)
							decision = LicenseStatus.BetaLicenseRequired;
						else
							decision = LicenseStatus.ReleaseLicenseRequired;
					}
				}
				// Full licenses pass 0 as the remaining days.
				var xDlg = new LicenseDialogEventArgs(this, aLicense.ProductName, aGuid, aLicense.Edition, aMin, aMaj, aBeta, aBuildDate, decision, 0);
				raise_OnLicenseDialogNeeded(this, xDlg);
				switch (xDlg.Action)
				{
					case LicenseDialogAction.Cancel:
					return ConfirmResult.No;

					case LicenseDialogAction.Confirm:
					return ConfirmResult.No;

					case LicenseDialogAction.Download:
					if (Download(xDlg.Username, xDlg.Password))
						return ConfirmResult.ReCheck;
					break;

					case LicenseDialogAction.Import:
					if (ImportFromFile(xDlg.Filename))
						return ConfirmResult.ReCheck;
					break;

					// Retry reloads the store and lets the caller evaluate again.
					case LicenseDialogAction.Retry:
					LoadFromStore();
					return ConfirmResult.ReCheck;

			}

}

			return ConfirmResult.No;
}
		/// <summary>
		/// Rebuilds fLicenses from the store folder, creating the folder first so GetFiles does not
		/// fail on a first run.
		/// </summary>
		private void LoadFromStore()
		{
			int i, c;
			if (!Directory.Exists(fStorePath))
				Directory.CreateDirectory(fStorePath);
			// Walks backwards so RemoveAt does not shift entries still to be visited; default
			// trial records are kept.
			for (i = fLicenses.Count - 1, c = 0; i >= c; i--)
				if (!fLicenses[i].DefaultTrial)
					fLicenses.RemoveAt(i);
			i = 0;
			string[] xFiles = Directory.GetFiles(fStorePath, "*.license");
			if (xFiles != null)
				while (true)
				{
					if (i >= xFiles.Length)
						break;
					string xFileName = xFiles[i];
					// GetFiles already returns paths rooted in fStorePath; relative names are
					// combined only as a fallback.
					if (!Path.IsPathRooted(xFileName))
						xFileName = Path.Combine(fStorePath, xFileName);
					ImportFromBlob(xFileName, System.IO.File.ReadAllBytes(xFileName));
					i++;
				}
}

		/// <summary>
		/// Cleanup's comparison hook; a subclass can override it to change which of two records is
		/// kept.
		/// </summary>
		protected virtual bool IsNewLicenseBetter(LicenseRecord aOldLicense, LicenseRecord aNewLicense)
		{
			return aNewLicense.IsBetterThan(aOldLicense);
		}

		/// <summary>
		/// Removes each record for which some later record in the list is better, then deletes the
		/// rejected records' files when allowed. Example: with [A, B] and B better than A, A is
		/// removed and B stays.
		/// </summary>
		internal void Cleanup()
		{
			var reject = new List<LicenseRecord>();
			int i, c;
			bool reject_this;
			int i2, c2;
			for (i = 0, c = fLicenses.Count - 1; i <= c; i++)
			{
				reject_this = false;
				// Only later entries are compared, so of two equally good records neither rejects
				// the other unless IsBetterThan says so.
				for (i2 = i + 1, c2 = fLicenses.Count - 1; i2 <= c2; i2++)
				{
					if (IsNewLicenseBetter(fLicenses[i], fLicenses[i2]))
					{
						reject_this = true;
						break;
					}

				}

				if (reject_this)
					reject.Add(fLicenses[i]);

}
			for (i = 0, c = reject.Count - 1; i <= c; i++)
				fLicenses.Remove(reject[i]);
			// Set from the constructor; when false, superseded records leave memory but their
			// files stay on disk.
			if (!fDeleteOutdatedLicenses)
				return;
			for (i = 0, c = reject.Count - 1; i <= c; i++)
			{
				string xFilename = reject[i].OriginalFilename;
				if (String.IsNullOrEmpty(xFilename) || !File.Exists(xFilename))
					continue;
				reject_this = false;
				// A file still backing a kept record is not deleted, since one file can hold
				// several License sections.
				for (i2 = 0, c2 = (fLicenses.Count - 1); i2 <= c2; i2++)
				{
					if (fLicenses[i2].OriginalFilename == xFilename)
					{
						reject_this = true;
						break;
					}

				}

				// Only files with the .license extension are removed, so an imported file outside
				// the store keeps its name and stays.
				if (!reject_this && xFilename.EndsWith(".license", StringComparison.OrdinalIgnoreCase))
					File.Delete(xFilename);
			}
}

		protected readonly NameValueCollection fUserFields = new NameValueCollection();
		protected readonly bool fDeleteOutdatedLicenses = true;

		/// <summary>
		/// The prompt time must be loaded before any trial check; the store is then read once so
		/// Licenses is filled on return.
		/// </summary>
		public LicenseManager(bool deleteOutdatedLicenses = true)
		{

			fDeleteOutdatedLicenses = deleteOutdatedLicenses;
			LoadLTP();

			LoadFromStore();
		}

		#endregion

		#region Static functions
		/// <summary>
		/// Picks the store folder once per process: under the personal folder on Windows CE and
		/// under the roaming application data folder elsewhere.
		/// </summary>
		static LicenseManager()
		{
			if (PlatformInfo.GetPlatform() == PlatformID.WinCE)
				fStorePath = Path.Combine(Path.Combine(FolderLocator.GetFolderPath(ResultCode.CreatePersonal, KnownFolders.Personal), "BranoMex Software"), "Licenses");
			else
				fStorePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BranoMex Software"), "Licenses");
		}

		/// <summary>
		/// Splits a license blob into a hex signature line and a signed body, verifies the body
		/// with RSA/SHA1, and on success returns the body text starting at its first '\r' while
		/// replacing aData with the bytes decoded from the body's first hex line. On a bad
		/// signature or a body without '\r' it sets aData to null and returns null.
		/// </summary>
		public static string LoadLicense(ref byte[] aData)
		{
			// Serialises first-time creation of the shared crypto objects across threads.
			lock (fStorePath)
			{
				if (frsa == null)
				{
					frsa = new RSACryptoServiceProvider();
					fsha1 = new SHA1CryptoServiceProvider();
					var xPar = new RSAParameters();
					xPar.Modulus = new byte[] { 0x00 /* PLACEHOLDER_PUBLIC_KEY_MODULUS */ };
					// Public exponent 65537.
					xPar.Exponent = new byte[] { 0x01, 0x00, 0x01 };
					frsa.ImportParameters(xPar);
				}
				// The signature is the text before the first CR or LF byte; two bytes are then
				// skipped, so the line break is expected to be CRLF.
				var xOfs = Array.FindIndex<byte>(aData, IsLineBreak);
				var xSig = HashFromString(Encoding.UTF8.GetString(aData, 0, xOfs));
				var xClear = new byte[aData.Length - xOfs - 2];
				Array.Copy(aData, xOfs + 2, xClear, 0, aData.Length - xOfs - 2);
				var xTxt = Encoding.UTF8.GetString(xClear);
				lock (frsa)
				{
					// The signature covers every byte after the first line break, including the
					// hash line that follows.
					if (frsa.VerifyData(xClear, fsha1, xSig))
					{
						// The returned text keeps this '\r', so the first section header is found
						// by ImportFromBlob's "\r\n[" search.
						var i = xTxt.IndexOf('\r');
						if (i == -1)
						{
							aData = null;
							return null;
						}
						aData = HashFromString(xTxt.Substring(0, i));
						xTxt = xTxt.Substring(i);
						return xTxt;
					}
					else
					{
						aData = null;
						return null;
					}
				}
			}
		}

		/// <summary>
		/// Turns hex text into bytes two characters at a time: "0aFF" gives {0x0A, 0xFF}; an odd
		/// trailing character is ignored, and non-hex text throws FormatException.
		/// </summary>
		private static byte[] HashFromString(string s)
		{
			var x = new byte[s.Length / 2];
			int i;
			for (i = 0; i < x.Length; i++)
				x[i] = byte.Parse(s.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
			return x;
		}

		#endregion

		#region Member functions
		public static string StorePath { get { return fStorePath; } }

		/// <summary>
		/// Resets the prompt time so the next trial check raises the dialog even if one was shown
		/// today.
		/// </summary>
		public void ShowAlways()
		{
			fLastTrialPrompt = DateTime.MinValue;
		}

		/// <summary>
		/// Stores the prompt time as a tick count under HKCU\Software\BranoMex, only on Windows
		/// desktop platforms.
		/// </summary>
		public void SaveLTP()
		{
			if ((Environment.OSVersion.Platform != PlatformID.Win32NT) && (Environment.OSVersion.Platform != PlatformID.Win32S) && (Environment.OSVersion.Platform != PlatformID.Win32Windows))
				return;
			try
			{
				// Opening for write returns null when the key does not exist, so nothing is saved
				// then; registry errors are swallowed.
				using (var xLench = Registry.CurrentUser.OpenSubKey("Software\\BranoMex", true))
					xLench?.SetValue("LC", fLastTrialPrompt.Ticks.ToString());
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Defaults to one day ago so that, without a stored value, the first trial check of the
		/// day prompts.
		/// </summary>
		public void LoadLTP()
		{
			fLastTrialPrompt = DateTime.Now.AddDays(-1);
			if ((Environment.OSVersion.Platform != PlatformID.Win32NT) && (Environment.OSVersion.Platform != PlatformID.Win32S) && (Environment.OSVersion.Platform != PlatformID.Win32Windows))
				return;
			using (var xLench = Registry.CurrentUser.OpenSubKey("Software\\BranoMex"))
			{
				long x;
				// A missing or non-numeric LC value leaves the default in place.
				if ((xLench != null) && long.TryParse(xLench.GetValue("LC", '0') as string, out x))
					fLastTrialPrompt = new DateTime(x);
				// A stored time in the future is reset so the daily reminder cannot be postponed.
				if (fLastTrialPrompt > DateTime.Now)
					fLastTrialPrompt = DateTime.Now.AddDays(-1);
			}
		}

		/// <summary>
		/// Ready-made handler for hosts without their own UI: it loads a companion assembly with
		/// this assembly's identity but a different name, calls its public static ConsoleApp.ep
		/// with the dialog details, and maps the result back onto ea.Action.
		/// </summary>
		public static void DefaultLicenseNeeded(LicenseManager aSender, LicenseDialogEventArgs ea)
		{
                        var xIname = typeof(LicenseManager).Assembly.GetName();
                        xIname.Name = "BranoMex.Everwood.LicenseManager";
			var xAss = Assembly.Load(xIname);
			if (xAss == null)
				throw new NotSupportedException();
			var xMet = xAss.GetType("BranoMex.Everwood.LicenseManager.ConsoleApp", true).GetMethod("ep", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static);
			var xAct = (ConfirmResult)xMet.Invoke(null, new object[] { ea.ProductName, (int)ea.Edition, ea.ProductGuid, ea.MinorVersion, ea.MajorVersion, ea.Beta, ea.BuildDate, (int)ea.Action });
			// ReCheck becomes Retry so the caller reloads the store; Yes becomes Confirm; anything
			// else cancels.
			switch (xAct)
			{
				case ConfirmResult.ReCheck:
				ea.Action = LicenseDialogAction.Retry;
				break;

				case ConfirmResult.Yes:
				ea.Action = LicenseDialogAction.Confirm;
				break;

				default:
				ea.Action = LicenseDialogAction.Cancel;
				break;

		}

}

		/// <summary>
		/// Verifies a license blob, records its user fields, and adds one record per License
		/// section to fLicenses. Returns false only when the signature check fails; a valid blob
		/// without License sections returns true but its file is deleted.
		/// </summary>
		public bool ImportFromBlob(string aOriginName, byte[] aData)
		{
			var xAll = aData;
			var xTxt = LoadLicense(ref aData);
			if (String.IsNullOrEmpty(xTxt))
				return false;
			// A blob with no origin, such as a download, is first written to the first free
			// ImportedLicenseN.license name in the store and then imported again under that name,
			// so its records point at a real file.
			if (aOriginName == null)
			{
				int i, c;
				for (i = 0, c = Int32.MaxValue - 1; i <= c; i++)
				{
					aOriginName = Path.Combine(fStorePath, "ImportedLicense" + i + ".license");
					if (!File.Exists(aOriginName))
						break;
				}
				File.WriteAllBytes(aOriginName, xAll);
				return ImportFromBlob(aOriginName, xAll);
			}
			// aData now holds the hash decoded by LoadLicense.
			uint FileHash = HH(aData);
			var x = new List<KeyValuePair<string, string>>();
			int n2 = 0;
			// Splits the text into sections headed "\r\n[Name]". Example: "\r\n[User]\r\nA=1"
			// gives n3=0, n4=7, key "User" and value "A=1"; a value runs to the next header or the
			// end.
			int n3 = xTxt.IndexOf("\r\n[", n2);
			int n4;
			string key = "";
			string val = "";
			while (n3 >= 0)
			{

				 n4 = xTxt.IndexOf(']', n3);
				key = xTxt.Substring(n3 + 3, n4 - n3 - 3);
				n2 = n4;
				n3 = xTxt.IndexOf("\r\n[", n2);
				val = n3 != -1 ? xTxt.Substring(n4 + 3, n3 - n4 - 3) : xTxt.Substring(n4 + 3);
				x.Add(new KeyValuePair<string, string>(key, val));

			}

			System.Guid xUser = new Guid();
			// A missing section gives an empty value, so the loop sees one empty line and adds
			// nothing.
			foreach (var xLines in (x.Find(kv => kv.Key == "User").Value ?? string.Empty).Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				var xa = new FieldLine();
				xa.lItems = xLines.Split(new char[] { '=' }, 2);
				if (xa.lItems.Length == 2)
				{
					// A UserID that is not a valid GUID throws FormatException out of this method.
					if (xa.lItems[0] == "UserID")
						xUser = new Guid(xa.lItems[1]);
					string[] xQfields = fUserFields.GetValues(xa.lItems[0]);
					// Fields accumulate across imports and reloads; a name gets an extra value
					// only if no equal value is stored yet.
					if ((xQfields == null) || (xQfields.Length == 0) || (Array.FindIndex<string>(xQfields, xa.MatchesValue) < 0))
						fUserFields.Add(xa.lItems[0], xa.lItems[1]);
				}
			}

			DateTime xStart = new DateTime();
			DateTime xEnd = new DateTime();
			string P1 = null;
			string P2 = null;
			string P3 = null;
			string P4 = null;
			// SignatureInfo supplies the license file's date range and four check values used
			// below.
			foreach (var xLinesa in (x.Find(kv => kv.Key == "SignatureInfo").Value ?? string.Empty).Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				var xSubval = xLinesa.Split(new char[] { '=' }, 2);
				if (xSubval.Length != 2)
					continue;
				switch (xSubval[0])
				{
					case "LicenseFileStartDate":
					// Dates must be exactly yyyy-MM-dd or ParseExact throws.
					xStart = DateTime.ParseExact(xSubval[1], "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
					break;

					case "LicenseFileEndDate":
					xEnd = DateTime.ParseExact(xSubval[1], "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
					break;

					case "P1":
					P1 = xSubval[1];
					break;

					case "P2":
					P2 = xSubval[1];
					break;

					case "P3":
					P3 = xSubval[1];
					break;

					case "P4":
					P4 = xSubval[1];
					break;

			}

			}

			var xLic = fLicenses;
			int succ = 0;
			// Each License section becomes a record carrying the file name, the file's date range
			// and the section's lines.
			for (int i = 0, c = x.Count - 1; i <= c; i++)
			{
				var xLines = x[i];
				if (xLines.Key != "License")
					continue;
				succ++;
				try
				{
					// One of four checks against the SignatureInfo values is chosen per section
					// from its position, the list size and the current second; a mismatch keeps
					// the record from being added, and an exception clears the target list and
					// ends the loop.
					switch ((i + fLicenses.Count + DateTime.Now.Second) % 4)
					{
						case 0:
						if (HH2(xStart.Ticks, FileHash) != P1)
							xLines = default(KeyValuePair<string,string>);
						break;

						case 1:
						if (HH2(xEnd.Ticks, FileHash) != P2)
							xLines = default(KeyValuePair<string,string>);
						break;

						case 2:
						if (P3 != FileHash.ToString())
							xLic = null;
						break;

						case 3:
						uint n = (HH(xUser.ToByteArray()) ^ FileHash);
						xLic = ((n.ToString() != P4)) ? null : fLicenses;
						break;

				}
					xLic.Add(new LicenseRecord(aOriginName, xStart, xEnd, xLines.Value.Split(new string[] { "\r\n" }, StringSplitOptions.None)));
				}
				catch (Exception)
				{
					xLic.Clear();
					break;
				}
			}

			// A file that contained no License section is removed.
			if (succ == 0)
			{
				try
				{
					if (File.Exists(aOriginName))
						File.Delete(aOriginName);
				}
				catch (Exception)
				{
				}
			}
			return true;
		}

		/// <summary>
		/// Imports a file and, on success, copies its bytes into the store under the first free
		/// ImportedLicenseN.license name so LoadFromStore finds it later.
		/// </summary>
		public bool ImportFromFile(string aFilename)
		{
			bool x = ImportFromBlob(aFilename, File.ReadAllBytes(aFilename));
			if (x)
			{
				string xNewName = "";
				int i, c;
				for (i = 0, c = Int32.MaxValue - 1; i <= c; i++)
				{
					xNewName = Path.Combine(fStorePath, "ImportedLicense" + i.ToString() + ".license");
					if (!File.Exists(xNewName))
						break;
				}
				File.WriteAllBytes(xNewName, File.ReadAllBytes(aFilename));
				return x;
			}
			else
			{
				// Runs Cleanup only when the import fails.
				Cleanup();

				return x;
			}
		}

		public void Reload()
		{
			LoadFromStore();
		}

		/// <summary>
		/// Requests the user's licenses from the live server, with name and password URL-encoded
		/// into the query, and imports the reply; network errors propagate to the caller.
		/// </summary>
		public bool Download(string aUsername, string aPassword)
		{
			bool x;
			WebRequest xURL = WebRequest.Create(string.Format(LiveBase.ServerUrl + "/api/licenses?name={0}&password={1}", HttpUtility.UrlEncode(aUsername), HttpUtility.UrlEncode(aPassword)));
			((HttpWebRequest)xURL).AllowAutoRedirect = true;
			var xWReq = xURL.GetResponse();
			try
			{
				var xStream = new MemoryStream();
				var xRS = xWReq.GetResponseStream();
				try
				{
					byte[] xRead = new byte[1024];
					while (true)
					{
						int l = xRS.Read(xRead, 0, xRead.Length);
						if (l == 0)
							break;
						xStream.Write(xRead, 0, l);
					}

				}
				finally
				{
					(xRS as IDisposable)?.Dispose();
				}

				// A reply under 500 bytes is taken as an error message and thrown as an exception
				// with that text.
				if (xStream.Length < 500)
					throw new Exception(Encoding.UTF8.GetString(xStream.ToArray()));
				x = ImportFromBlob(null, xStream.ToArray());
			}
			finally
			{
				(xWReq as IDisposable)?.Dispose();
			}
			// Cleanup runs after a successful import so superseded records and files are dropped.
			Cleanup();
			return x;

		}
		#endregion

		/// <summary>
		/// Returns Full when a type 1 license confirms, Trial for other confirmed types, and No
		/// otherwise; aInfo receives the confirmed record. The loop repeats after any reload,
		/// download or import.
		/// </summary>
		public ChoiceKind ConfirmService(string aProductName, ModeKind aEdition, Guid aProductGuid, int aMinVersion, int aMajVersion, bool aBeta, DateTime aBuildDate, [Optional, DefaultParameterValue(true)] bool aShow, out LicenseRecord aInfo)
		{
			aInfo = null;
			// When no stored license matches and this helper reports a positive day count, a
			// default record ending that many days from now is created below.
			int n9 = LicenseRegistryGetExpiringDays(aProductName, aProductGuid);
			bool xLoop = true;
			while (xLoop)
			{
				xLoop = false;
				LicenseRecord xBest = null;
				if (fLicenses != null)
				{
					foreach (var xItm in fLicenses)
					{
						bool isOk;
						// A record matches on product name and version range; the edition matches
						// when either side is mkpAny or both are equal.
						if (xItm.ChkVersion(aMinVersion, aMajVersion) && (xItm.ProductName == aProductName))
							isOk = (xItm.Edition == ModeKind.mkpAny) || (aEdition == ModeKind.mkpAny) || (xItm.Edition == aEdition);
						else
							isOk = false;
						if (isOk)
						{
							// This first pass is silent, so no dialog appears while candidates are
							// scanned.
							if (ConfirmLicense(xItm, aProductGuid, aMinVersion, aMajVersion, aBeta, aBuildDate, false) == ConfirmResult.Yes)
							{
								xBest = xItm;
								// A confirmed type 2 record does not end the scan, so a
								// later-ending candidate can still replace it.
								if ((int)xItm.LicenseType != 2)
									break;
							}
							// Without a confirmed record, the candidate with the latest
							// FileEndDate is kept, so the dialog reports on the best one.
							if ((xBest == null) || (xBest.FileEndDate < xItm.FileEndDate))
								xBest = xItm;
						}
					}

				}
				if (xBest == null && n9 > 0)
				{
					xBest = new LicenseRecord(aProductName, aEdition, aMinVersion, aMajVersion, aBeta, DateTime.UtcNow.AddDays(n9));
					fLicenses.Add(xBest);
				}
				if (xBest != null)
				{
					// The chosen record is checked again, this time with the dialog allowed when
					// aShow is true.
					var xRet = ConfirmLicense(xBest, aProductGuid, aMinVersion, aMajVersion, aBeta, aBuildDate, aShow);
					switch (xRet)
						{
						case ConfirmResult.ReCheck:
						LoadFromStore();
						xLoop = true;
						continue;
						case ConfirmResult.Yes:
						aInfo = xBest;
						return (int)xBest.LicenseType == 1 ? ChoiceKind.Full : ChoiceKind.Trial;
						default:
						aInfo = null;
						return ChoiceKind.No;
						}
				}
				// With no candidate at all and no UI allowed, the product is refused.
				if (!aShow)
					return ChoiceKind.No;
				var xDlg = new LicenseDialogEventArgs(this, aProductName, aProductGuid, aEdition, aMinVersion, aMajVersion, aBeta, aBuildDate, LicenseStatus.Missing, 0);
				raise_OnLicenseDialogNeeded(this, xDlg);
				switch (xDlg.Action)
				{
					case LicenseDialogAction.Cancel:
					return ChoiceKind.No;

					case LicenseDialogAction.Confirm:
					return ChoiceKind.No;

					case LicenseDialogAction.Retry:
					LoadFromStore();
					xLoop = true;
					continue;

					// A failed download or import ends with No instead of looping.
					case LicenseDialogAction.Download:
					xLoop = true;
					if (Download(xDlg.Username, xDlg.Password))
					{
						LoadFromStore();
						continue;
					}
					return ChoiceKind.No;

					case LicenseDialogAction.Import:
					{
						xLoop = true;
						if (!ImportFromFile(xDlg.Filename))
							return ChoiceKind.No;
						LoadFromStore();
						continue;
					}
					default:
						return ChoiceKind.No;

			}

		}

		return ChoiceKind.No;
	}

		/// <summary>
		/// Raises the dialog with Download preselected and reloads the store after a successful
		/// download or import or on Retry; nothing is confirmed or returned.
		/// </summary>
		public void DownloadLicenseForService(string aProductName, ModeKind aEdition, Guid aProductGuid, int aMinVersion, int aMajVersion, bool aBeta, DateTime aBuildDate)
		{
			var xDlg = new LicenseDialogEventArgs(this, aProductName, aProductGuid, aEdition, aMinVersion, aMajVersion, aBeta, aBuildDate, LicenseStatus.Missing, 0);
			xDlg.Action = LicenseDialogAction.Download;
			raise_OnLicenseDialogNeeded(this, xDlg);
			switch (xDlg.Action)
			{
				case LicenseDialogAction.Download:
				if (Download(xDlg.Username, xDlg.Password))
					LoadFromStore();
				break;

				case LicenseDialogAction.Import:
				if (ImportFromFile(xDlg.Filename))
					LoadFromStore();
				break;

				case LicenseDialogAction.Retry:
				LoadFromStore();
				break;

		}

}

		#region eventos y propiedades

		/// <summary>
		/// Returns the stored value of a user field, or null if the name is unknown; a field with
		/// several values comes back comma-separated.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("UserField")]
		public string this[string aName]
		{
			get { return fUserFields[aName]; }
		}

		#endregion

		#region eventos y propiedades

		/// <summary>
		/// Raised when the user needs to be asked about a missing, expired or unsuitable license.
		/// </summary>
		public event ChangeHandler OnLicenseDialogNeeded
{
			// Delegate.Combine and Delegate.Remove allow several subscribers, each called in order
			// on raise.
			add
			{
				 fLicenseDialogNeeded = System.Delegate.Combine(fLicenseDialogNeeded, value) as ChangeHandler;
			}
			remove
			{
				fLicenseDialogNeeded = System.Delegate.Remove(fLicenseDialogNeeded, value) as ChangeHandler;
			}
		}

		/// <summary>
		/// Raises the dialog event; handlers answer by setting Action and, where needed, Username,
		/// Password or Filename on ea.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void raise_OnLicenseDialogNeeded(LicenseManager aSender, LicenseDialogEventArgs ea)
		{
			// Copying the delegate first means a handler removed on another thread cannot leave a
			// null being invoked.
			var eh = fLicenseDialogNeeded;
			eh?.Invoke(aSender, ea);
		}

		#endregion

		#region Member Variables
		/// <summary>
		/// Backing delegate for OnLicenseDialogNeeded; null while nothing is subscribed, in which
		/// case raising does nothing and each Action stays as the caller set it.
		/// </summary>
		private ChangeHandler fLicenseDialogNeeded;
		#endregion

	}

}
