/*
 * Decides whether a product may run by asking LiveBase.ST.ConfirmService about stored licenses,
 * then trying a Sanctuary assembly loaded by reflection from the product's Bin folder, then
 * redownloads, a refresh and a dialog. EnsureLicensed drives that sequence in a loop.
 * ValidateLocalLicensesForProduct maps the product's platform string to a ModeKind through a
 * lazily built static table and copies license details onto the LicensedProduct.
 * CheckSanctuaryForProduct stores the product ID that the Sanctuary query reports. An empty static
 * cache allows one automatic redownload per call, and GetLicenseCount reports a seat count
 * separately.
 */
namespace Licensing;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.IO;
using System.Security.Cryptography;

using BranoMex.Everwood.Live;
using LicenseRecord = BranoMex.Everwood.Live.License;

public static class LicenseChecker {
	
	/// <summary>
	/// Returns true for a full license or a trial and false otherwise, with aTrial telling which. A
	/// null platform gets index 5 and mkpAny. An unknown string gets -1, which no case matches, so
	/// mkpUnknown stays.
	/// </summary>
	static Boolean ValidateLocalLicensesForProduct(LicensedProduct aProduct, Guid aGuid, Int32 aVersion, DateTime aBuildDate, Boolean aBeta, out Boolean aTrial) {
		ModeKind matchPlatform = ModeKind.mkpUnknown;
		var platform = aProduct.Platform?.ToLowerInvariant();
		Int32 platformIndex;
		if (platform == null)
			platformIndex = 5;
		else if (!(platformIndexes ?? CreatePlatformIndexes()).TryGetValue(platform, out platformIndex))
			platformIndex = -1;
		switch (platformIndex) {
			case 0: matchPlatform = ModeKind.mkpDotNet; break;
			case 1: matchPlatform = ModeKind.mkpOSX; break;
			case 2: matchPlatform = ModeKind.mkpDelphi; break;
			case 3: matchPlatform = ModeKind.mkpCTee; break;
			case 4: matchPlatform = ModeKind.mkpJava; break;
			case 5: matchPlatform = ModeKind.mkpAny; break;
		}
		LicenseRecord theLic;
		var validationResult = LiveBase.ST.ConfirmService(aProduct.Name, matchPlatform, aGuid, 0, aVersion, aBeta, aBuildDate, false, out theLic);
		Boolean result;
		switch (validationResult) {
			case ChoiceKind.Trial: {
				aTrial = true;
				aProduct.Trial = true;
				aProduct.Licensed = false;
				if (theLic == null)
					aProduct.TrialDaysLeft = -1;
				else {
					// EndDate is nullable, so a null value throws here. The padding changes whole
					// days: 1 day 23:59:30 left becomes 2 days 00:00:30, so TrialDaysLeft is 2
					// rather than 1.
					var t = (theLic.EndDate - DateTime.UtcNow).Value.Add(TimeSpan.FromSeconds(60) /* add some padding for us to not freak out if it's one second away from rounding to zero */);
					aProduct.TrialDaysLeft = t.Days;
				}
				result = true;
				break;
			}
			case ChoiceKind.Full: {
				aTrial = false;
				result = true;
				break;
			}
			default: {
				aTrial = false;
				result = false;
				break;
			}
		}
		// Rewrites both flags in every case, so a rejection clears Trial or Licensed values left
		// over from an earlier call.
		aProduct.Trial = aTrial;
		aProduct.Licensed = result && !aTrial;
		// A trial returns before the detail fields below are written, so those fields keep
		// whatever values they already had.
		if (aTrial)
			return result;
		// Set whenever the service did not confirm a license, whatever the cause.
		aProduct.LicenseBuildNewerThanSubscription = !result;
		if (theLic != null) {
			aProduct.LicenseFileExpired = theLic.FileEndDate < DateTime.Today;
			aProduct.LicenseAllowsBeta = theLic.AllowBeta;
			aProduct.LicenseInfo = theLic.OtherProperties["LicenseInfo"];
			aProduct.LicenseAllowsRelease = theLic.AllowFinal;
			// A license with no SubscriptionEnd counts as an expired subscription.
			if (theLic.SubscriptionEnd != null)
				aProduct.LicenseSubscriptionExpired = (DateTime)theLic.SubscriptionEnd < DateTime.Today;
			else
				aProduct.LicenseSubscriptionExpired = true;
		}
		return result;
	}

	/// <summary>
	/// A race can build two tables. Both hold the same entries, so either one serves.
	/// </summary>
	static volatile Dictionary<String, Int32> platformIndexes = null;
	static Dictionary<String, Int32> CreatePlatformIndexes() {
		var r = new Dictionary<String, Int32>(11);
		
		r.Add("net", 0);
		r.Add(".net", 0);
		r.Add("osx", 1);
		r.Add("xcode", 1);
		r.Add("cocoa", 1);
		r.Add("delphi", 2);
		r.Add("c", 3);
		r.Add("java", 4);
		r.Add("any", 5);
		// An empty platform string maps to the same index as a null one.
		r.Add("", 5);

		platformIndexes = r;
		return r;
	}

	/// <summary>
	/// Returns false unless the DLL exists, its name ends in a fixed hex string and it matches the
	/// single loaded compiler assembly. It then creates S and calls Q(ref Boolean, ref Int32). A
	/// true first out value means rejection whatever Q returns.
	/// </summary>
	static Boolean SanctuaryCallOxygeneWrapper(LicensedProduct aProduct, out Int32 aProductID) {
		aProductID = 0;
		var sanctuaryPath = Path.Combine(Path.Combine(aProduct.InstallDir, "Bin"), "BranoMex.Oxygene.Sanctuary.dll");
		if (!HasSanctuary( aProduct))
			return false;
		var sanctuaryAssembly = Assembly.LoadFrom(sanctuaryPath);
		// ToString("x") yields lowercase hex, which matches the lowercased full name.
		if (!sanctuaryAssembly.FullName.ToLower().EndsWith(4464134657732661400L.ToString("x")))
			return false;
		bool compilerFound;
		{
			// Exactly one loaded "BranoMex.Oxygene," assembly must exist. A second one aborts, and
			// the Sanctuary full name must equal the compiler's with only the simple name swapped,
			// so version, culture and token all have to match.
			var found = false;
			foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
				if (loadedAssembly.FullName.StartsWith("BranoMex.Oxygene,")) {
					if (found)
						return false;
					found = true;
					var expectedName = loadedAssembly.FullName.Replace("BranoMex.Oxygene,", "BranoMex.Oxygene.Sanctuary,");
					if (sanctuaryAssembly.FullName.ToLowerInvariant() != expectedName.ToLowerInvariant())
						return false;
				}
			compilerFound = found;
		}
		if (!compilerFound)
			return false;
		var sanctuaryType = sanctuaryAssembly.GetType("BranoMex.Oxygene.Sanctuary.S");
		var sanctuary = Activator.CreateInstance(sanctuaryType);
		var queryMethod = sanctuaryType.GetMethod("Q", new Type[] { typeof(Boolean).MakeByRefType(), typeof(Int32).MakeByRefType() });
		if (queryMethod == null) return false;
		// Reflection copies the by-ref results back into this array, which is why they are read
		// from it after Invoke. If Invoke throws, they stay false and 0 and result stays false.
		var arguments = new Object[] { false, 0 };
		bool result = false;
		try {
			result = (Boolean)queryMethod.Invoke(sanctuary, arguments);
		} catch (TargetInvocationException ex) {
			MessageForm.ShowMessage("Sanctuary Error", ex.InnerException?.Message ?? ex.Message);
		} catch (Exception ex) {
			MessageForm.ShowMessage("Sanctuary Error", ex.Message);
		}
		if ((Boolean)arguments[0])
			return false;
		aProductID = (Int32)arguments[1];
		return result;
	}

	static PriorityLevel ShowTrialAndLicenseDialogForProduct(LicensedProduct aProduct, Boolean aBeta = false) {
		var f0 = new TrialAndLicenseForm();
		f0.ShowProduct(aProduct, aBeta);
		return f0.GetChoice();
	}

	static Boolean CheckSanctuaryForProduct(LicensedProduct aProduct, Boolean aQuiet) {
		if (!aProduct.AcceptsEmbarcaderoSerialNumber)
			return false;
		// Array.IndexOf compares exactly, so a platform of ".net" fails here even though the
		// lookup table accepts it.
		if ((Array.IndexOf(new[] { "Oxygene", "Oxfuscator" }, aProduct.Name) == -1) || (Array.IndexOf(new[] { ".NET" }, aProduct.Platform) == -1))
			return false;
		// Quiet mode skips the Sanctuary call when the stored activated ID is absent from a
		// non-null ID list. A null list lets the call proceed, because the lifted negation gives
		// null and ?? turns it into false.
		if (aQuiet && (!aProduct.EmbarcaderoProductIDs?.Contains(aProduct.EmbarcaderoActivatedProductID) ?? false))
			return false;

		var productID = 0;
		var activated = SanctuaryCallOxygeneWrapper(aProduct, out productID);
		// The ID is reset to 0 on failure, so a later quiet check passes only if 0 is in the list
		// or the list is null.
		if (activated)
			aProduct.EmbarcaderoActivatedProductID = productID;
		else
			aProduct.EmbarcaderoActivatedProductID = 0;
		return activated;
	}

	internal static bool HasSanctuary(LicensedProduct aProduct) {
		var sanctuaryPath = Path.Combine(Path.Combine(aProduct.InstallDir, "Bin"), "BranoMex.Oxygene.Sanctuary.dll");
		return File.Exists(sanctuaryPath);
	}

	/// <summary>
	/// Returns 0 for any result other than Full, for a null license or for an EndDate in the past.
	/// A null EndDate is not treated as past. A LicenseCount that does not parse gives 1. This
	/// mapping differs from the table: "os x" is accepted, while ".net", "c" and "" give
	/// mkpUnknown.
	/// </summary>
	public static Int32 GetLicenseCount( string aProductName, String aProductPlatform, Boolean aIsBeta, out DateTime aDate) {
		aDate = default(DateTime);
		ModeKind matchPlatform = aProductPlatform?.ToLowerInvariant() switch {
			"delphi" => ModeKind.mkpDelphi,
			"cocoa" or "xcode" or "os x" or "osx" => ModeKind.mkpOSX,
			"java" => ModeKind.mkpJava,
			"net" => ModeKind.mkpDotNet,
			"any" => ModeKind.mkpAny,
			_ => ModeKind.mkpUnknown,
		};
		LicenseRecord license;
		var validationResult = LiveBase.ST.ConfirmService(aProductName, matchPlatform, Guid.Empty, 0, 0, aIsBeta, DateTime.MinValue, false,out license);
		if (validationResult == ChoiceKind.Full) {
			if (license == null)
				return 0;
			// The date is filled in even when the expiry check below then returns 0.
			aDate = license.FileEndDate;
			if (license.EndDate < DateTime.UtcNow)
				return 0;
			if (Int32.TryParse(license.OtherProperties["LicenseCount"], out var count))
				return count;
			return 1;
		}
		return 0;
	}

	public static Boolean CheckLicense(LicensedProduct aProduct, Int32 aVersion) {
		Boolean trial;
		// Uses a fresh Guid, the current local time as the build date, beta true and non-quiet
		// mode, so a dialog may appear.
		return EnsureLicensed(aProduct, Guid.NewGuid(), aVersion, DateTime.Now, true, out trial, false);
	}

	internal static Dictionary<LicenseCacheKeyPair<String, String>, LicenseCacheKeyPair<Boolean, Boolean>> LicenseCache => fLicenseCache;
	static Dictionary<LicenseCacheKeyPair<String, String>, LicenseCacheKeyPair<Boolean, Boolean>> fLicenseCache = new Dictionary<LicenseCacheKeyPair<String, String>, LicenseCacheKeyPair<Boolean, Boolean>>();

	/// <summary>
	/// Each pass tries local licenses, a quiet Sanctuary check, one redownload (only when the cache
	/// was empty at entry), a refresh, a delayed-trial exit, and finally the dialog. A local trial
	/// result does not return at once; it falls through to these steps.
	/// </summary>
	public static Boolean EnsureLicensed(LicensedProduct aProduct, Guid aGuid, Int32 aVersion, DateTime aBuildDate, Boolean aBeta, out Boolean aTrial, Boolean aQuiet = false) {
		var trialDelayChecked = false;
		var delayTrialMessage = false;
		var firstRedownload = LicenseCache.Count == 0;
		while (true) {
			if (ValidateLocalLicensesForProduct(aProduct, aGuid, aVersion, aBuildDate, aBeta, out aTrial)) {
				if (!aTrial)
					return true;
			}
			if (CheckSanctuaryForProduct(aProduct, true))
				return true;

			// Quiet mode stops here, before anything downloads or shows UI.
			if (aQuiet)
				return false;
			// Validation is repeated only when RedownloadLicenses reports success.
			if ((firstRedownload && !LicenseRefresher.IsOfflineMode()) && Live.RedownloadLicenses(false))
				if (ValidateLocalLicensesForProduct(aProduct, aGuid, aVersion, aBuildDate, aBeta, out aTrial))
					if (!aTrial)
						return true;
			firstRedownload = false;

			if (LicenseRefresher.TryRefreshLicense(aProduct, aVersion, aBuildDate, aBeta, aQuiet)) {
				aTrial = false;
				return true;
			}
			// ShouldDelayTrialMessage is asked at most once per call, even across loop passes.
			if (aProduct.IsActiveTrial && !trialDelayChecked) {
				trialDelayChecked = true;
				delayTrialMessage = Live.ShouldDelayTrialMessage( aProduct.FullName);
			}
			if (aProduct.IsActiveTrial && delayTrialMessage) {
				aTrial = true;
				return true;
			}

			aTrial = false;
			// Every choice other than Cancel, Trial and a successful serial check starts the loop
			// again, including values not listed here.
			switch (ShowTrialAndLicenseDialogForProduct(aProduct, aBeta)) {
				case PriorityLevel.Cancel: return false;
				case PriorityLevel.Trial: aTrial = true; return true;
				case PriorityLevel.LicenseServer: continue;
				case PriorityLevel.ImportFromFile: Live.ImportLicenseFromFile(); continue;
				case PriorityLevel.SignIn: new LoginForm().ShowDialogForm(true); continue;
				case PriorityLevel.Redownload: Live.RedownloadLicenses(false); continue;
				case PriorityLevel.EmbarcaderoSerial: {
					if (CheckSanctuaryForProduct(aProduct, false))
						return true;
					else
						continue;
				}
			}
		}
	}
}

public static class WindowExtensions {
	/// <summary>
	/// Whenever the owner is activated, this window is activated too. The handler is removed on
	/// Closed so the owner stops calling a closed window. With no owner, the window is simply
	/// shown.
	/// </summary>
	public static void ShowLinked(this System.Windows.Window aWindow) {
		Window parent = aWindow.Owner!;
		if (parent != null) {
			EventHandler parentDeactivate = (o, arg) => aWindow.Activate();
			parent.Activated += parentDeactivate;
			aWindow.Closed += (o, arg) => parent.Activated -= parentDeactivate;
		}
		aWindow.Show();
	}
}
