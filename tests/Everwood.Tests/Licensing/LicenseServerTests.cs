/*
 * Covers the network licence server setting kept in the current user's registry, the seat count
 * for a product with no licence, and a sign-and-verify round trip with a newly generated key. The
 * server test saves the old setting first and restores or deletes it in finally.
 */
namespace Everwood.Tests.LicensingTests;

using System;
using System.Security.Cryptography;
using System.Text;
using BranoMex.Everwood.Live;
using global::Licensing;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The network licence server setting, the seat count and the signing of network licences.
/// </summary>
[Collection("Licensing")]
public class LicenseServerTests
{
    /// <summary>
    /// This is where TrySetLicenseServer stores its value; the test uses it only to restore the old
    /// one.
    /// </summary>
    private const string LicenseServerKey = "Software\\BranoMex\\Everwood\\Live\\LicenseServer";

    [Fact]
    public void LicenseServerIsSetOnlyWhenItAnswersAsOne()
    {
        var lOld = LicenseManager2.ReadLicenseServer();
        try
        {
            using (var lServer = new ServerScope())
            {
                Assert.True(LicenseManager2.TrySetLicenseServer(lServer.Url));
                // The stored URL gains a trailing slash.
                Assert.Equal(lServer.Url + "/", LicenseManager2.ReadLicenseServer());
                Assert.True(LicenseManager2.HasLicenseServer());

                // Nothing listens on a free port, so the probe fails and the stored URL stays
                // unchanged.
                Assert.False(LicenseManager2.TrySetLicenseServer("http://127.0.0.1:" + ServerScope.FreePort()));
                Assert.Equal(lServer.Url + "/", LicenseManager2.ReadLicenseServer());
            }
        }
        finally
        {
            using (var lKey = Registry.CurrentUser.CreateSubKey(LicenseServerKey))
            {
                if (lOld == null)
                    lKey.DeleteValue("LicenseServer", false);
                else
                    lKey.SetValue("LicenseServer", lOld);
            }
        }
    }

    [Fact]
    public void NoLicenceHasNoSeats()
    {
        DateTime lDate;
        Assert.Equal(0, LicenseChecker.GetLicenseCount("SeatProductA", "net", false, out lDate));
        // With no licence the out date is left at default(DateTime).
        Assert.Equal(default(DateTime), lDate);
    }

    [Fact]
    public void SignedLicenceVerifiesAndAChangedOneFails()
    {
        var lKey = LicenseSigner.GenerateKey();
        // The key saved with false signs; the one saved with true verifies.
        var lSigned = LicenseSigner.SignData(LicenseSigner.SaveKey(lKey, false), "ProductName=Everwood\r\nPlatform=.NET\r\nEndDate=2027-01-31");
        var lPublicKey = LicenseSigner.SaveKey(lKey, true);

        Assert.Equal("ProductName=Everwood\r\nPlatform=.NET\r\nEndDate=2027-01-31", LicenseSigner.Verify(lPublicKey, lSigned));

        // Overwriting the last byte of the signed block makes Verify return null instead of the
        // text.
        lSigned[lSigned.Length - 1] = (byte)'2';
        Assert.Null(LicenseSigner.Verify(lPublicKey, lSigned));
    }
}
