/*
 * Loads, verifies and selects signed product licenses. The constructor reads the last trial-prompt
 * time and then fills fLicenses from the per-user store folder. LoadFromStore, ImportFromFile and
 * Download each send raw bytes through ImportFromBlob, which uses LoadLicense to check the
 * RSA/SHA-1 signature and then parses the bracketed sections into License objects and user fields.
 * ConfirmService picks the best matching license and passes it to ConfirmLicense or
 * ConfirmTrialLicense. When the user must act, those raise OnLicenseDialogNeeded and act on the
 * Action the handler sets: import, download, reload or give up. A ReCheck result sends
 * ConfirmService round its loop again.
 */
namespace BranoMex.Everwood.Live
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using Microsoft.Win32;
    using BranoMex.Mono.Helpers;
    using System.Reflection;
    using Licensing;
    using ProductEdition = Licensing.ModeKind;
    using LicenseDialogReason = Licensing.LicenseStatus;
    using LicenseValid = Licensing.ChoiceKind;
    using LicenseResult = Licensing.ConfirmResult;

    /// <summary>
    /// The core Live! engine.
    /// </summary>
    internal partial class Statement
    {
        /// <summary>
        /// All licenses currently held, including default trials that LoadFromStore keeps across
        /// reloads and trial licenses that ConfirmService adds in memory.
        /// </summary>
        private List<License> fLicenses = new List<License>();
        private ReadOnlyCollection<License> fIntLicenses = null;
        /// <summary>
        /// The set of licenses currently loaded.
        /// </summary>
        public ReadOnlyCollection<License> Licenses
        {
            get
            {
                // The wrapper is built once and reused; it is a live read-only view over
                // fLicenses, so later adds and removes show through it without rebuilding.
                fIntLicenses = fIntLicenses ?? new ReadOnlyCollection<License>(fLicenses);
                return fIntLicenses;
            }
        }
        /// <summary>
        /// Time of the last trial reminder, restored from and saved to the registry;
        /// ConfirmTrialLicense compares its date part with today's UTC date to show the reminder at
        /// most once per day.
        /// </summary>
        DateTime fLastTrialPrompt;

        /// <summary>
        /// Checks a trial license against its EndDate and may raise the dialog. It returns Yes
        /// while the trial is running, No when it has expired or the user cancels, and ReCheck when
        /// a download or import brought in new data.
        /// </summary>
        private LicenseResult ConfirmTrialLicense(License aLicense, Guid aGuid, int aMin, int aMaj, bool aBeta, DateTime aBuildDate, bool aAskToUpdate = true)
        {
            var lNow = DateTime.UtcNow;
            // A trial with no EndDate is treated as never expiring, because the missing value
            // falls back to DateTime.MaxValue.
            var lExpired = lNow >= aLicense.EndDate.GetValueOrDefault(DateTime.MaxValue);
            // The dialog appears on every call once the trial has expired, but while it is active
            // only when the stored prompt date differs from today's UTC date; with aAskToUpdate
            // false it never appears.
            if (aAskToUpdate && (lExpired || (fLastTrialPrompt.Date != DateTime.UtcNow.Date))) // once a day
            {
                // The prompt time is saved before the dialog is raised, so the daily limit holds
                // even if the handler fails or the process ends.
                fLastTrialPrompt = DateTime.UtcNow;
                SaveLTP();
                var lReason = lExpired ? LicenseDialogReason.TrialExpired : LicenseDialogReason.TrialActive;

                // The last argument is the days left: with EndDate ten and a half days ahead it
                // passes 10, and after expiry it is zero or negative; .Value throws if EndDate is
                // null.
                LicenseDialogEventArgs lArgs = new LicenseDialogEventArgs(this, aLicense.ProductName, aGuid, aLicense.Edition, aMin, aMaj, aBeta, aBuildDate, lReason, (aLicense.EndDate - lNow).Value.Days);
                OnLicenseDialogNeeded?.Invoke(this, lArgs);
                // Confirm, or a download or import that fails, falls through to the expiry-based
                // result below.
                switch (lArgs.Action)
                {
                    case LicenseDialogAction.Cancel:
                        return LicenseResult.No;

                    case LicenseDialogAction.Confirm:
                        break;

                    case LicenseDialogAction.Download:
                        if (Download(lArgs.Username, lArgs.Password))
                            return LicenseResult.ReCheck;
                        break;

                    case LicenseDialogAction.Import:
                        if (ImportFromFile(lArgs.Filename))
                            return LicenseResult.ReCheck;
                        break;
                }
            }
            // Once a dialog has been handled with Confirm, an expired trial still yields No.
            return !lExpired ? LicenseResult.Yes : LicenseResult.No;
        }

        /// <summary>
        /// Decides whether a license may be used for this build and raises the dialog with a
        /// specific reason when it may not. Non-full licenses are passed to the trial check.
        /// </summary>
        private LicenseResult ConfirmLicense(License aLicense, Guid aGuid, int aMin, int aMaj, bool aBeta, DateTime aBuildDate, bool aAskToUpdate = true)
        {
            if (aLicense.LicenseType != LicenseType.Full)
                return ConfirmTrialLicense(aLicense, aGuid, aMin, aMaj, aBeta, aBuildDate, aAskToUpdate);

            var lReason = LicenseDialogReason.Missing;
            var lFine = true;
            // Rejected when the license file ran out before the build date, the license has
            // already ended, or the subscription ended before the build; a null date makes its
            // lifted comparison false, so a missing date does not reject.
            if ((aLicense.FileEndDate < aBuildDate) || (aLicense.EndDate <= DateTime.UtcNow) || (aLicense.SubscriptionEnd < aBuildDate))
                lFine = false;
            // Beta builds need AllowBeta and release builds need AllowFinal.
            if (lFine && (aBeta ? !aLicense.AllowBeta : !aLicense.AllowFinal))
                lFine = false;
            // A beta also needs a subscription that is still running today, not only at build
            // time; this is the one failure that sets a reason before the dialog.
            if (lFine && (aBeta && ((aLicense.SubscriptionEnd <= DateTime.UtcNow))))
            {
                lFine = false;
                lReason = LicenseDialogReason.BetaExpired;
            }
            if (lFine)
                return LicenseResult.Yes;
            // With aAskToUpdate false a failing license returns No without any dialog, which is
            // how ConfirmService makes its silent first pass.
            if (aAskToUpdate)
            {
                if (lReason == LicenseDialogReason.Missing)
                {
                    // Reason order: SubExpired when the subscription ended before the build, else
                    // FileExpired; TrialExpired overrides both when EndDate has passed; if
                    // subscription and file dates both cover the build, the dates were fine and
                    // the beta/release permission failed, giving BetaLicenseRequired or
                    // ReleaseLicenseRequired.
                    lReason = aLicense.SubscriptionEnd < aBuildDate ? LicenseDialogReason.SubExpired : LicenseDialogReason.FileExpired;
                    if (aLicense.EndDate < DateTime.UtcNow)
                        lReason = LicenseDialogReason.TrialExpired;
                    else if ((aLicense.SubscriptionEnd.GetValueOrDefault(DateTime.MaxValue) >= aBuildDate) && (aLicense.FileEndDate >= aBuildDate))
                        lReason = aBeta ? LicenseDialogReason.BetaLicenseRequired : LicenseDialogReason.ReleaseLicenseRequired;
                }
                LicenseDialogEventArgs lArgs = new LicenseDialogEventArgs(this, aLicense.ProductName, aGuid, aLicense.Edition, aMin, aMaj, aBeta, aBuildDate, lReason);
                OnLicenseDialogNeeded?.Invoke(this, lArgs);
                // Unlike the trial path, Confirm here also returns No, because a failing full
                // license stays unusable after the user has read the dialog.
                switch (lArgs.Action)
                {
                    case LicenseDialogAction.Cancel:
                        return LicenseResult.No;

                    case LicenseDialogAction.Confirm:
                        return LicenseResult.No;

                    case LicenseDialogAction.Download:
                        if (Download(lArgs.Username, lArgs.Password))
                            return LicenseResult.ReCheck;
                        break;

                    case LicenseDialogAction.Import:
                        if (ImportFromFile(lArgs.Filename))
                            return LicenseResult.ReCheck;
                        break;
                    // Retry reloads the store before asking the caller to check again, so license
                    // files that were added outside this class are picked up.
                    case LicenseDialogAction.Retry:
                        LoadFromStore();
                        return LicenseResult.ReCheck;
                }
            }
            return LicenseResult.No;
        }

        /// <summary>
        /// By default, licenses that a better one replaces have their store files deleted by
        /// Cleanup; pass false to keep those files.
        /// </summary>
        public Statement(bool deleteOutdatedLicenses = true)
        {
            fUserFields = new NameValueCollection();
            fDeleteOutdatedLicenses = deleteOutdatedLicenses;
            // The prompt time is loaded before the licenses so that the first ConfirmService call
            // can already apply the once-a-day rule.
            LoadLTP();
            LoadFromStore();
        }
        /// <summary>
        /// Per-user license folder, set once in the static constructor; LoadLicense also locks on
        /// it.
        /// </summary>
        static string fStorePath;
        /// <summary>
        /// Rebuilds fLicenses from every *.license file in the store and creates the folder first
        /// if it is missing.
        /// </summary>
        private void LoadFromStore()
        {
            // Directory.GetFiles below throws on a missing folder, so the folder is created first.
            if (!Directory.Exists(fStorePath))
                Directory.CreateDirectory(fStorePath);

            // Remove all licenses that aren't defaults.
            for (var i = fLicenses.Count - 1; i >= 0; i--)
                if (!fLicenses[i].DefaultTrial)
                    fLicenses.RemoveAt(i);

            // Licenses from each file are added through ImportFromBlob, and files whose signature
            // fails are skipped without error.
            var lFiles = Directory.GetFiles(fStorePath, "*.license");
            for (var i = 0; i < lFiles.Length; i++)
            {
                var f = lFiles[i];
                // GetFiles normally returns full paths; a relative result is anchored to the store
                // so the license keeps a usable OriginalFilename for Cleanup.
                if (!Path.IsPathRooted(f))
                    f = Path.Combine(fStorePath, f);
                var lData = File.ReadAllBytes(f);
                ImportFromBlob(f, lData);
            }
        }
        /// <summary>
        /// Shared verifier and hash, created lazily by the first LoadLicense call and then used for
        /// every later verification.
        /// </summary>
        static RSACryptoServiceProvider frsa;
        static SHA1 fsha1;
        /// <summary>
        /// Turns a hex string into bytes, two characters per byte: "0aff" gives {0x0A, 0xFF}. An
        /// odd trailing character is dropped, as in "abc" giving {0xAB}, and a non-hex pair throws
        /// FormatException.
        /// </summary>
        static byte[] HashFromString(String s)
        {
            var result = new byte[s.Length / 2];
            for (var i = 0; i < result.Length; i++)
                result[i] = byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber);
            return result;
        }

        /// <summary>
        /// Picks the per-user application data folder for the platform, Application Support on Mac
        /// and ApplicationData elsewhere, then appends a vendor folder and "Licenses".
        /// </summary>
        static Statement()
        {
            switch (PlatformSupport.Platform)
            {
                case Platforms.Mac:
                    fStorePath = Path.Combine(Path.Combine(MacFolders.GetFolder(MacDomains.kUserDomain, MacFolderTypes.kApplicationSupportFolderType),
                                           "BranoMex Software"), "Licenses");
                    break;
                default:
                    fStorePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                           "BranoMex Software"), "Licenses");
                    break;
            }
        }

        /// <summary>
        /// Hook for derived classes to change how Cleanup ranks two licenses; the default asks the
        /// newer candidate whether it beats the older one.
        /// </summary>
        protected virtual bool IsNewLicenseBetter(License aOldLicense, License aNewLicense)
        {
            return aNewLicense.IsBetterThan(aOldLicense);
        }

        /// <summary>
        /// Removes each license that some later entry in the list beats, then may delete the store
        /// files of the removed ones. Example: with [A, B, C] and B better than A, only A goes.
        /// </summary>
        internal void Cleanup()
        {
            var lList = new List<License>();
            for (var i = 0; i < fLicenses.Count; i++)
            {
                var lFound = false;
                var a = fLicenses[i];
                // Only later entries are compared, so list order matters: if A at index 0 beats B
                // at index 1, B stays unless something after it beats it.
                for (var j = i + 1; j < fLicenses.Count; j++)
                {
                    if (IsNewLicenseBetter(a, fLicenses[j]))
                    {
                        lFound = true;
                        break;
                    }
                }
                if (lFound)
                    lList.Add(a);
            }
            // Removal happens after the scan so that indexes stay stable while comparing.
            for (var i = 0; i < lList.Count; i++)
                fLicenses.Remove(lList[i]);

            // The in-memory removal always happens, but deleting files depends on the constructor
            // flag.
            if (!fDeleteOutdatedLicenses) return;
            for (var n = 0; n < lList.Count; n++)
            {
                var aFileName = lList[n].OriginalFilename;
                // A file is deleted only if no remaining license came from it and it has the
                // .license extension, so a file that also holds a kept license survives, and so
                // does an imported file outside the store.
                if (!String.IsNullOrEmpty(aFileName) && File.Exists(aFileName))
                {
                    var lFound = false;
                    for (var j = 0; j < fLicenses.Count; j++)
                    {
                        if (fLicenses[j].OriginalFilename == aFileName)
                        {
                            lFound = true;
                            break;
                        }
                    }
                    if ((!lFound) && aFileName.EndsWith(".license", StringComparison.OrdinalIgnoreCase))
                        File.Delete(aFileName); // delete from store

                }
            }
        }

        /// <summary>
        /// Verify a signed license blob and split it into its parts.
        /// </summary>
        /// <param name="aData">The signed license data. On return it holds the data decoded from the first line of the signed content, or null if verification failed.</param>
        /// <returns>The remaining signed license content, or null if the signature is invalid.</returns>
        public static string LoadLicense(ref byte[] aData)
        {
            // Verifies a blob laid out as a hex signature line, a two-byte line break, then the
            // signed content. Both the shared lock and the inner one on frsa keep calls from
            // several instances one at a time.
            lock (fStorePath)
            {
                // The key is imported on the first call only; later calls reuse frsa and fsha1.
                if (frsa == null)
                {
                    frsa = new RSACryptoServiceProvider();
                    fsha1 = new SHA1CryptoServiceProvider();
                    frsa.ImportParameters(new RSAParameters()
                    {
                        Modulus = new byte[] { 0x00 }, // placeholder for the license signing public key modulus
                        Exponent = new byte[] {0x01, 0x00, 0x01}
                    });
                }

                // Position of the first CR or LF, which ends the signature line; with neither,
                // FindIndex gives -1 and the next steps throw.
                var lHashP = Array.FindIndex(aData, (a) => ((a == 10) || (a == 13)));

                // The signature is hex text in the file and is turned back into bytes for
                // VerifyData.
                var lSigned = HashFromString(Encoding.UTF8.GetString(aData, 0, lHashP));
                // Skips exactly two bytes after the signature line, which fits a CRLF; a lone LF
                // would make the first content byte part of the skip.
                var lRealData = new byte[aData.Length - lHashP - 2];
                Array.Copy(aData, lHashP + 2, lRealData, 0, aData.Length - lHashP - 2);

                // The signed content is decoded before verification so it is ready for splitting
                // once the signature passes.
                var lOriginalKey = Encoding.UTF8.GetString(lRealData);
                lock (frsa)
                {
                    // SHA-1 over all bytes after the line break is checked against the signature
                    // with the public key; any change to the content makes this false.
                    if (frsa.VerifyData(lRealData, fsha1, lSigned))
                    {
                        // The signed content must contain a CR; the hex text before it becomes the
                        // new aData and the rest is returned.
                        var x = lOriginalKey.IndexOf('\r');
                        if (x == -1)
                        {
                            aData = null;
                            return null;
                        }
                        aData = HashFromString(lOriginalKey.Substring(0, x));
                        // The returned text starts at the CR, so it begins with "\r\n" and
                        // ImportFromBlob can find its first "\r\n[" section marker at index 0.
                        lOriginalKey = lOriginalKey.Substring(x);
                        return lOriginalKey;
                    }
                    aData = null;
                    return null;
                }
            }
        }

        /// <summary>
        /// Clearing the prompt time to MinValue makes the next trial check show its reminder
        /// whatever the date, since no date equals today's.
        /// </summary>
        public void ShowAlways()
        {
            fLastTrialPrompt = DateTime.MinValue;
        }

        /// <summary>
        /// Stores the prompt time as a tick count under the current user's registry key, only on
        /// Windows; all errors are ignored, and nothing is written if the key is missing because
        /// the key is opened, not created.
        /// </summary>
        public void SaveLTP()
        {
            if ((Environment.OSVersion.Platform != PlatformID.Win32NT) && (Environment.OSVersion.Platform != PlatformID.Win32Windows) && (Environment.OSVersion.Platform != PlatformID.Win32S))
                return;
            try
            {
                using (var lKey = Registry.CurrentUser.OpenSubKey("Software\\BranoMex", true))
                {
                    lKey?.SetValue("LC", fLastTrialPrompt.Ticks.ToString());
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Restores the prompt time; the default of a day ago makes the first trial check show the
        /// reminder when nothing is stored or on non-Windows systems.
        /// </summary>
        public void LoadLTP()
        {
            fLastTrialPrompt = DateTime.Now.AddDays(-1);
            if ((Environment.OSVersion.Platform != PlatformID.Win32NT) && (Environment.OSVersion.Platform != PlatformID.Win32Windows) && (Environment.OSVersion.Platform != PlatformID.Win32S))
                return;

            using (var lKey = Registry.CurrentUser.OpenSubKey("Software\\BranoMex"))
            {
                long lLastCheckTicks;
                // The stored value has to be a string of ticks; a missing value falls back to a
                // char default that "as string" turns into null, so TryParse fails and the default
                // stays.
                if ((lKey != null) && (long.TryParse(lKey.GetValue("LC", '0') as string, out lLastCheckTicks)))
                    fLastTrialPrompt = new DateTime(lLastCheckTicks);
                // A stored time in the future would suppress reminders, so it is reset to a day
                // ago.
                if (fLastTrialPrompt > DateTime.Now)
                    fLastTrialPrompt = DateTime.Now.AddDays(-1);
            }
        }

        /// <summary>
        /// A ready-made dialog handler that runs a license manager assembly with the same identity
        /// as this one apart from its name, then turns its result into a dialog action.
        /// </summary>
        public static void DefaultLicenseNeeded(Statement aSender, LicenseDialogEventArgs ea)
        {
            // GetName copies version, culture and public key token from this assembly, so the
            // sibling must match them to load.
            var lManName = typeof(Statement).Assembly.GetName(false);
            lManName.Name = "BranoMex.Everwood.LicenseManager";
            var lMan = Assembly.Load(lManName);
            if (lMan == null)
                throw new NotSupportedException();
            // GetType with true throws if the type is missing instead of returning null.
            var lm = lMan.GetType("BranoMex.Everwood.LicenseManager.ConsoleApp", true);

            // The static method "ep" receives the product data and the current action as an int,
            // and its return value is cast straight to the confirm result.
            var m = lm.GetMethod("ep", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod);
            var r = (LicenseResult)m.Invoke(null, new object[] { ea.ProductName, (int)ea.Edition, ea.ProductGuid, ea.MinorVersion, ea.MajorVersion, ea.Beta, ea.BuildDate, (int)ea.Action });

            // ReCheck becomes Retry, so the caller reloads the store; Yes becomes Confirm;
            // anything else cancels.
            switch (r)
            {
                case LicenseResult.ReCheck:
                    ea.Action = LicenseDialogAction.Retry;
                    break;

                case LicenseResult.Yes:
                    ea.Action = LicenseDialogAction.Confirm;
                    break;

                default:
                    ea.Action = LicenseDialogAction.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Raised whenever the user must act; a handler sets Action on the args, plus Username and
        /// Password for Download or Filename for Import.
        /// </summary>
        public event LicenseDialogEventHandler OnLicenseDialogNeeded;
        /// <summary>
        /// Parses one signed blob into License objects and user fields. It returns false only when
        /// the signature check fails; a blob that passes but holds no License section returns true
        /// and has its file removed.
        /// </summary>
        public bool ImportFromBlob(String aOriginName, byte[] aData)
        {
            var lBase = aData;
            // LoadLicense swaps aData for the decoded bytes from the first signed line, while
            // lBase keeps the raw blob for saving.
            var lLicense = LoadLicense(ref aData);
            if (String.IsNullOrEmpty(lLicense))
                return false;

            // A blob without a file, as from Download, is first written to the store under the
            // first free ImportedLicenseN.license name and then imported again under that name, so
            // every loaded license points to a real file.
            if (aOriginName == null)
            {
                for (var i = 0; i < Int32.MaxValue; i++)
                {
                    aOriginName = Path.Combine(fStorePath, "ImportedLicense" + i + ".license");
                    if (!File.Exists(aOriginName))
                        break;
                }
                File.WriteAllBytes(aOriginName, lBase);
                return ImportFromBlob(aOriginName, lBase);
            }

            // lHash comes from HH over the decoded first-line bytes and is compared below with the
            // P1 to P4 values in SignatureInfo.
            var lHash = HH(aData);
            var lFragments = new List<KeyValuePair<String, String>>();
            // Splits the text into sections of the form "\r\n[Key]\r\nbody". For example
            // "\r\n[User]\r\nUserID=x\r\n[License]\r\nA=1" gives ("User", "UserID=x") and
            // ("License", "A=1").
            int fp = 0;
            int ep = lLicense.IndexOf("\r\n[", fp);
            while (ep >= 0)
            {
                var ep2 = lLicense.IndexOf(']', ep);
                // The key starts three characters after the section marker, past "\r\n[", and ends
                // at the next ']'.
                var lKey = lLicense.Substring(ep + 3, ep2 - ep - 3);
                fp = ep2;
                ep = lLicense.IndexOf("\r\n[", fp);
                // The body skips "]\r\n" and runs up to the next marker, or to the end of the text
                // for the last section.
                var lData = (ep != -1) ? lLicense.Substring(ep2 + 3, ep - ep2 - 3) : lLicense.Substring(ep2 + 3);
                lFragments.Add(new KeyValuePair<String, String>(lKey, lData));
            }

            // The user ID stays the empty Guid unless the User section provides UserID.
            var lUserId = new Guid();
            var lUser = lFragments.Find((a) => a.Key == "User");
            // A missing User section finds a default pair whose Value is null, so an empty string
            // is split and gives one item without '=', which is skipped.
            var lParams = (lUser.Value ?? String.Empty).Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (lParams != null)
                foreach (var k in lParams)
                {
                    // Splits at the first '=' only, so values may themselves contain '='.
                    var lItems = k.Split(new[] { '=' }, 2);
                    if (lItems.Length != 2)
                        continue;
                    // A UserID that is not a valid Guid throws here, which ends the import.
                    if (lItems[0] == "UserID")
                        lUserId = new Guid(lItems[1]);
                    var lFind = fUserFields.GetValues(lItems[0]);
                    // A value is added only if the same key doesn't already hold it, compared
                    // after trimming and ignoring case, so re-importing the same license adds no
                    // duplicate user fields.
                    if ((lFind == null) || (lFind.Length == 0) || (Array.FindIndex(lFind, a => (0 == String.Compare(a.Trim(), lItems[1].Trim(), StringComparison.InvariantCultureIgnoreCase))) < 0))
                        fUserFields.Add(lItems[0], lItems[1]);
                }

            // Dates left out of SignatureInfo stay DateTime.MinValue; dates that are present must
            // be exactly yyyy-MM-dd or ParseExact throws.
            var lStartDate = new DateTime();
            var lEndDate = new DateTime();
            // P1 to P4 are the reference values for the checks in the loop below.
            String lHStart = null, lHEnd = null, lHPart = null, lHUser = null;
            var lSigInfo = lFragments.Find((a) => a.Key == "SignatureInfo");
            lParams = (lSigInfo.Value ?? String.Empty).Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (lParams != null)
                foreach (var k in lParams)
                {
                    var lItems = k.Split(new[] { '=' }, 2);
                    if (lItems.Length != 2)
                        continue;
                    if (lItems[0] == "LicenseFileStartDate")
                        lStartDate = DateTime.ParseExact(lItems[1], "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                    else if (lItems[0] == "LicenseFileEndDate")
                        lEndDate = DateTime.ParseExact(lItems[1], "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                    else if (lItems[0] == "P1")
                        lHStart = lItems[1];
                    else if (lItems[0] == "P2")
                        lHEnd = lItems[1];
                    else if (lItems[0] == "P3")
                        lHPart = lItems[1];
                    else if (lItems[0] == "P4")
                        lHUser = lItems[1];
                }

            // Licenses are added through this reference, which starts as fLicenses and can be set
            // to null by a failed check.
            var lListRef = fLicenses;
            // Counts License sections; with none, the blob's file is deleted below.
            int useCounter = 0;
            for (var i = 0; i < lFragments.Count; i++)
            {
                var k = lFragments[i];
                if (k.Key != "License")
                    continue;
                ++useCounter;
                try
                {
                    // Each License section gets one of four checks, chosen from its index, the
                    // current license count and the current second. Checks 0 and 1 compare a value
                    // from HH2 over the start or end date ticks with P1 or P2, and a mismatch
                    // empties that section. Check 2 compares lHash with P3, and check 3 compares
                    // the user ID value with P4.
                    switch ((i + fLicenses.Count + DateTime.Now.Second) % 4)
                    {
                        case 0:
                            if (HH2(lStartDate.Ticks, lHash) != lHStart)
                                k = new KeyValuePair<String, String>();
                            break;
                        case 1:
                            if (HH2(lEndDate.Ticks, lHash) != lHEnd)
                                k = new KeyValuePair<String, String>();
                            break;
                        case 2:
                            if (lHPart != lHash.ToString())
                                lListRef = null;
                            break;
                        case 3:
                            lListRef = ((HH(lUserId.ToByteArray()) ^ lHash).ToString() == lHUser) ? fLicenses : null;
                            break;
                    }
                    // Each License section becomes a License whose body lines are passed split at
                    // CRLF, along with the origin file and the SignatureInfo dates.
                    lListRef.Add(new License(aOriginName, lStartDate, lEndDate, k.Value.Split(new[] { "\r\n" }, StringSplitOptions.None)));
                }
                catch (Exception)
                {
                    lListRef.Clear();
                    break;
                }
            }

            // A blob that verified but held no License section is removed from disk; errors while
            // deleting are ignored.
            if (useCounter == 0)
            {
                try
                {
                    if (File.Exists(aOriginName))
                        File.Delete(aOriginName);
                }
                catch (Exception) { }
            }

            return true;
        }

        /// <summary>
        /// Imports a file, and on success also copies it into the store under the next free
        /// ImportedLicenseN.license name so a later LoadFromStore finds it.
        /// </summary>
        public bool ImportFromFile(String aFilename)
        {
            var lData = File.ReadAllBytes(aFilename);
            var lResult = ImportFromBlob(aFilename, lData);
            if (lResult)
            {
                // Counts up from ImportedLicense0 to the first name that doesn't exist yet.
                var lNew = "";
                for (var i = 0; i < Int32.MaxValue; i++)
                {
                    lNew = Path.Combine(fStorePath, "ImportedLicense" + i + ".license");
                    if (!File.Exists(lNew))
                        break;
                }
                File.WriteAllBytes(lNew, File.ReadAllBytes(aFilename));
                return lResult;
            }
            // Cleanup runs only when the import failed; a successful import returns before it.
            Cleanup();
            return lResult;
        }

        /// <summary>
        /// Reload all licenses from the local store.
        /// </summary>
        public void Reload()
        {
            LoadFromStore();
        }

        /// <summary>
        /// Downloads the licenses for the given account from the license server.
        /// </summary>
        /// <param name="aUsername">The email address that was used during registration.</param>
        /// <param name="aPassword">The password chosen for the account.</param>
        /// <returns>true if the downloaded licenses were imported, or false if they could not be validated. Throws if the server rejects the username or password.</returns>
        public bool Download(String aUsername, String aPassword)
        {
            // Sends the username and password URL-encoded in the query string of a GET to the
            // license server, following redirects.
            var lRequest = (HttpWebRequest)WebRequest.Create(String.Format(LiveBase.ServerUrl + "/api/licenses?name={0}&password={1}", HttpUtility.UrlEncode(aUsername), HttpUtility.UrlEncode(aPassword)));
            lRequest.AllowAutoRedirect = true;
            using (var lResponse = (HttpWebResponse)lRequest.GetResponse())
            {
                using (var lResult = new MemoryStream())
                {
                    using (var lStream = lResponse.GetResponseStream())
                    {
                        // The response is copied in 1 KB chunks until Read returns zero, because
                        // its length may not be known in advance.
                        var lBuffer = new byte[1024];
                        while (true)
                        {
                            var n = lStream.Read(lBuffer, 0, lBuffer.Length);
                            if (n == 0)
                                break;
                            lResult.Write(lBuffer, 0, n);
                        }
                    }
                    // A reply shorter than 500 bytes is taken as an error message and thrown with
                    // its text, so failed credentials arrive as an exception rather than false.
                    if (lResult.Length < 500) // invalid username or password
                        throw new Exception(Encoding.UTF8.GetString(lResult.ToArray()));
                    // Passing a null origin makes ImportFromBlob save the blob into the store
                    // first; Cleanup then drops licenses the new ones beat.
                    var lRet = ImportFromBlob(null, lResult.ToArray());
                    Cleanup();
                    return lRet;
                }
            }
        }

        // Consumer interface

        /// <summary>
        /// The master method for checking validity for a specific product configuration.
        /// </summary>
        /// <param name="aProductName">The name of the product that is checked.</param>
        /// <param name="aEdition">The product edition that is expected for this product.</param>
        /// <param name="aProductGuid">An identifier for this product.</param>
        /// <param name="aMinVersion">A minimum version that the product has to have to be accepted.</param>
        /// <param name="aMajVersion">The major release number that is accepted with this license.</param>
        /// <param name="aBeta">A value indicating whether the product is in its beta release.</param>
        /// <param name="aBuildDate">The build date of the product being verified.</param>
        /// <param name="aShow">A value indicating whether the user should be shown a dialog if no valid license could be found.</param>
        /// <param name="aInfo">The license information associated with the configuration.</param>
        /// <returns>The <see cref="T:LicenseValid"/> value indicating whether the current configuration is valid, and whether it's a full license or a trial-time license.</returns>
        public LicenseValid ConfirmService(String aProductName, ProductEdition aEdition, Guid aProductGuid, int aMinVersion, int aMajVersion, bool aBeta, DateTime aBuildDate, [Optional, DefaultParameterValue(true)] bool aShow, out License aInfo)
        {
            // aInfo stays null on every path except a Yes result.
            aInfo = null;
            // If no stored license matches and this value is positive, an in-memory trial is
            // created that ends that many days from now.
            var lTrialDaysLeft = LicenseRegistryGetExpiringDays(aProductName, aProductGuid);
            var lChecked = true;
            // Runs again after each reload, download or import, until one of the returns is
            // reached.
            while (lChecked)
            {
                lChecked = false;
                License lBest = null;
                if (fLicenses != null)
                    foreach (var l in fLicenses)
                    {
                        // A license matches on the version check, an exact product name, and an
                        // edition that is equal or mkpAny on either side.
                        if (l.ChkVersion(aMinVersion, aMajVersion) && (l.ProductName == aProductName) && ((l.Edition == aEdition) || (aEdition == ProductEdition.mkpAny) || (l.Edition == ProductEdition.mkpAny)))
                        {
                            // This first pass is silent (aAskToUpdate false), so no dialog appears
                            // while candidates are compared.
                            if (ConfirmLicense(l, aProductGuid, aMinVersion, aMajVersion, aBeta, aBuildDate, false) == LicenseResult.Yes)
                            {
                                lBest = l;
                                if (l.LicenseType != LicenseType.Trial)
                                    break; // can't get any better than this, so we don't need to check dates
                            }
                            // Among the candidates, the one with the latest FileEndDate replaces
                            // the current best; an earlier candidate that passed can still be
                            // replaced this way, but a passing non-trial has already stopped the
                            // loop above.
                            if ((lBest == null) || (lBest.FileEndDate < l.FileEndDate))
                                lBest = l;
                        }
                    }

                // The trial added here stays in fLicenses, so later calls find it like a stored
                // license.
                if ((lBest == null) && (lTrialDaysLeft > 0))
                {
                    lBest = new License(aProductName, aEdition, aMinVersion, aMajVersion, aBeta, DateTime.UtcNow.AddDays(lTrialDaysLeft));
                    fLicenses.Add(lBest);
                }

                // The chosen license is now checked again, this time with aShow, so it may raise
                // the dialog.
                if (lBest != null)
                    switch (ConfirmLicense(lBest, aProductGuid, aMinVersion, aMajVersion, aBeta, aBuildDate, aShow))
                    {
                        // New data from the dialog means reloading the store and choosing again
                        // from the start.
                        case LicenseResult.ReCheck:
                            LoadFromStore();
                            lChecked = true;
                            break;

                        case LicenseResult.Yes:
                            aInfo = lBest;
                            return lBest.LicenseType == LicenseType.Full ? LicenseValid.Full : LicenseValid.Trial;

                        default:
                            aInfo = null;
                            return LicenseValid.No;
                    }
                else if (!aShow) // difference between "No" and "Menu"
                    return LicenseValid.No;
                else
                {
                    // No matching license at all: the dialog is raised with reason Missing.
                    var Args = new LicenseDialogEventArgs(this, aProductName, aProductGuid, aEdition, aMinVersion, aMajVersion, aBeta, aBuildDate, LicenseDialogReason.Missing);
                    OnLicenseDialogNeeded?.Invoke(this, Args);
                    switch (Args.Action)
                    {
                        case LicenseDialogAction.Cancel:
                            return LicenseValid.No;

                        // Confirm with nothing to confirm gives No, just like Cancel.
                        case LicenseDialogAction.Confirm:
                            return LicenseValid.No;

                        case LicenseDialogAction.Retry:
                            LoadFromStore();
                            lChecked = true;
                            break;

                        // A download or import that succeeds reloads and loops again; one that
                        // fails returns No at once, and a Download may also throw on rejected
                        // credentials.
                        case LicenseDialogAction.Download:
                            lChecked = true;
                            if (Download(Args.Username, Args.Password))
                            {
                                LoadFromStore();
                                break;
                            }
                            return LicenseValid.No;

                        case LicenseDialogAction.Import:
                            lChecked = true;
                            if (ImportFromFile(Args.Filename))
                            {
                                LoadFromStore();
                                break;
                            }
                            return LicenseValid.No;
                    }
                }
            }
            return LicenseValid.No;
        }

        /// <summary>
        /// Raises the dialog with Download already set as the action so the handler can start right
        /// on the download step; whatever it picks is then carried out without checking any
        /// license.
        /// </summary>
        public void DownloadLicenseForService(String aProductName, ProductEdition aEdition, Guid aProductGuid, int aMinVersion, int aMajVersion, bool aBeta, DateTime aBuildDate)
        {
            var Args = new LicenseDialogEventArgs(this, aProductName, aProductGuid, aEdition, aMinVersion, aMajVersion, aBeta, aBuildDate, LicenseDialogReason.Missing)
            {
                Action = LicenseDialogAction.Download
            };
            OnLicenseDialogNeeded?.Invoke(this, Args);
            switch (Args.Action)
            {
                case LicenseDialogAction.Download:
                    if (Download(Args.Username, Args.Password))
                        LoadFromStore();
                    break;

                case LicenseDialogAction.Import:
                    if (ImportFromFile(Args.Filename))
                        LoadFromStore();
                    break;
                case LicenseDialogAction.Retry:
                    LoadFromStore();
                    break;
            }
        }

        /// <summary>
        /// The folder that holds the imported license files.
        /// </summary>
        public static string StorePath { get { return fStorePath; } }

        /// <summary>
        /// Access a license key field.
        /// </summary>
        /// <param name="aName">The name of the field to locate, including letter case.</param>
        /// <returns>The value for the license key, or null if there is no value for the field. Note that an empty string may be returned if the key was present and contained no value.</returns>
        [IndexerName("UserField")]
        public string this[String aName]
        {
            // NameValueCollection returns all values for a key joined by commas, so a field
            // imported from several licenses with different values comes back as one combined
            // string.
            get
            {
                return fUserFields[aName];
            }
        }

        /// <summary>
        /// Fields from the User sections of every blob imported so far; they are not cleared when
        /// the store is reloaded or licenses are removed.
        /// </summary>
        protected readonly NameValueCollection fUserFields = null;
        /// <summary>
        /// Read by Cleanup to decide whether the files of replaced licenses are deleted.
        /// </summary>
        protected readonly bool fDeleteOutdatedLicenses = false; // set by constructor
    }
}
