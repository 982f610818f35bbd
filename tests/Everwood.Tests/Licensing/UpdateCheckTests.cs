/*
 * Runs UpdateChecker.Check against the local server in ServerScope, whose product lines form the
 * versions feed. The results are read back from LiveBase.LicensedProducts and
 * Live.UpdatesAvailable. Installed products are simulated with HKLM keys named after the product
 * and platform, which finally blocks delete again. RunCheck starts a check and polls its status,
 * and the last test checks that AsyncHelpers.DeferredAction runs its work once.
 */
namespace Everwood.Tests.LicensingTests;

using System;
using System.Threading;
using BranoMex.Everwood.Live;
using global::Licensing;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// UpdateChecker.Check against the licensing server stand-in: the versions feed fills
/// LiveBase.LicensedProducts, and installed products (HKLM SOFTWARE\BranoMex\&lt;Name&gt; for &lt;Platform&gt;)
/// with an older build make Live.UpdatesAvailable true.
/// </summary>
[Collection("Licensing")]
public class UpdateCheckTests
{
    /// <summary>
    /// The key name is the product name, then " for ", then the platform, matching the platform
    /// field of the feed lines.
    /// </summary>
    private const string InstallKey = "SOFTWARE\\BranoMex\\UpdTestProduct for .NET";

    [Fact]
    public void VersionFeedFillsProductsAndUpdatesAvailable()
    {
        // Each line holds a name, a platform, the latest version and a release date, separated by
        // semicolons.
        using (new ServerScope("UpdTestProduct;for .NET;2.0.0.200;2026-11-02", "UpdTestOther;for Delphi;1.0.0.5;2026-10-01"))
        {
            using (var lKey = Registry.LocalMachine.CreateSubKey(InstallKey))
            {
                lKey.SetValue("InstallDir", "/opt/updtestproduct");
                lKey.SetValue("Version", "2.0.0.100");
            }
            try
            {
                Assert.Equal(PhaseKind.OK, RunCheck());
                // Products are keyed by name and platform, with "for " dropped, so ".NET" rather
                // than "for .NET".
                var lProduct = LiveBase.LicensedProducts[new LicenseCacheKeyPair<string, string>("UpdTestProduct", ".NET")];
                Assert.Equal("2.0.0.200", lProduct.LatestVersion);
                Assert.Equal(new DateTime(2026, 11, 2), lProduct.LatestVersionReleaseDate);
                Assert.True(lProduct.UpdateAvailable);
                // UpdTestOther is in the feed but has no install key, so it is listed as not
                // installed.
                Assert.False(LiveBase.LicensedProducts[new LicenseCacheKeyPair<string, string>("UpdTestOther", "Delphi")].Installed);
                Assert.True(Live.UpdatesAvailable);
                // With no account set, the versions feed is read directly rather than as a
                // fallback.
                Assert.False(UpdateChecker.GetUsedFallback());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(InstallKey, false);
            }
            // Once the installed build is current, the next check clears the flag.
            Assert.Equal(PhaseKind.OK, RunCheck());
            Assert.False(Live.UpdatesAvailable);
        }
    }

    [Fact]
    public void InstalledProductsAreKnownWithoutAnyFeed()
    {
        const string lRemovedKey = "SOFTWARE\\BranoMex\\UpdTestRemoved for .NET";
        using (var lKey = Registry.LocalMachine.CreateSubKey(InstallKey))
            lKey.SetValue("InstallDir", "/opt/updtestproduct");
        // This key gets no InstallDir and is closed at once, because only its existence matters.
        Registry.LocalMachine.CreateSubKey(lRemovedKey).Close();
        try
        {
            // The key the feeds use finds the entry, though Mono's registry gives key names in lower case.
            var lProducts = new LicensedProductCollection().GetProducts();
            Assert.True(lProducts[new LicenseCacheKeyPair<string, string>("UpdTestProduct", ".NET")].Installed);
            // A product key without InstallDir is left out of the collection.
            Assert.False(lProducts.ContainsKey(new LicenseCacheKeyPair<string, string>("UpdTestRemoved", ".NET")));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKey(InstallKey, false);
            Registry.LocalMachine.DeleteSubKey(lRemovedKey, false);
        }
    }

    [Fact]
    public void RefusedAccountFeedFallsBackToTheVersionFeed()
    {
        using (new ServerScope("UpdFallbackProduct;for Java;4.1.0.7;2026-08-01"))
        {
            // Account credentials make the checker try the account feed first; the server refuses
            // it, so the versions feed is used.
            LiveBase.AccountUsername = "someone@example.com";
            LiveBase.AccountToken = "token";
            try
            {
                Assert.Equal(PhaseKind.OK, RunCheck());
                Assert.True(UpdateChecker.GetUsedFallback());
                Assert.Equal("4.1.0.7", LiveBase.LicensedProducts[new LicenseCacheKeyPair<string, string>("UpdFallbackProduct", "Java")].LatestVersion);
            }
            finally
            {
                LiveBase.AccountUsername = null;
                LiveBase.AccountToken = null;
            }
        }
    }

    [Fact]
    public void UnreachableServerEndsInError()
    {
        using (var lServer = new ServerScope())
        {
            // ServerUrl is moved to a port with no listener after ServerScope saved the old value,
            // so Dispose still restores it.
            LiveBase.ServerUrl = "http://127.0.0.1:" + ServerScope.FreePort();
            Assert.Equal(PhaseKind.Error, RunCheck());
        }
    }

    [Fact]
    public void ThreadPoolWorkRunsOnceWhenItsResultIsAlsoFetched()
    {
        int lResultRuns = 0, lActionRuns = 0;
        Func<int> lResult = AsyncHelpers.DeferredAction.ExecuteAsync(() => Interlocked.Increment(ref lResultRuns), false);
        Action lAction = AsyncHelpers.DeferredAction.ExecuteAsync(() => { Interlocked.Increment(ref lActionRuns); }, false);
        // The pause lets the pool run both pieces of work first, so the calls below must not run
        // them again.
        Thread.Sleep(500);

        Assert.Equal(1, lResult());
        lAction();
        // Each counter shows exactly one run.
        Assert.Equal(new[] { 1, 1 }, new[] { lResultRuns, lActionRuns });
    }

    private static PhaseKind RunCheck()
    {
        UpdateChecker.Check();
        // The loop polls every 100 ms, at most 300 times (about 30 s), while the status is still
        // NotStarted.
        for (var i = 0; (i < 300) && (UpdateChecker.GetCurrentStatus() == PhaseKind.NotStarted); i++)
            Thread.Sleep(100);
        return UpdateChecker.GetCurrentStatus();
    }
}
