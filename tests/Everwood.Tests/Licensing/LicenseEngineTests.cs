/*
 * Checks the Statement and LicenseManager engines through ConfirmService, ImportFromFile and
 * DownloadLicenseForService. Outcomes come from the trial end dates that TrialScope records, from
 * what OnLicenseDialogNeeded handlers write into the event args, and from the local server in
 * ServerScope. The handlers set Action to Confirm, Cancel or Retry, or supply credentials, so the
 * engine is steered without any window. Each trial test uses its own product name so that the
 * recorded dates never overlap.
 */
namespace Everwood.Tests.LicensingTests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BranoMex.Everwood.Live;
using global::Licensing;
using LicenseManager = global::Licensing.LicenseManager;
using LicensingServer;
using Xunit;

/// <summary>
/// The licence engines (Statement for the licence dialog, LicenseManager for the IDE). The licence
/// store stays empty: no licence verifies with the placeholder key.
/// </summary>
[Collection("Licensing")]
public class LicenseEngineTests
{
    /// <summary>
    /// Taken once when the class loads and passed as the build date to every ConfirmService call.
    /// </summary>
    private static readonly DateTime Build = DateTime.UtcNow;

    [Fact]
    public void NoLicenceGivesNo()
    {
        License lInfo;
        // With the show flag false, no event is raised: the result is No and the License is null.
        var lResult = new Statement().ConfirmService("NoSuchProduct", ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, false, out lInfo);
        Assert.Equal(ChoiceKind.No, lResult);
        Assert.Null(lInfo);
    }

    [Fact]
    public void TrialEndingTomorrowGivesTrialWithOneDayLeftInBothEngines()
    {
        using (new TrialScope("TrialProductA", DateTime.UtcNow.Date.AddDays(1)))
        {
            // The IDE engine runs with the same fixed arguments as the Statement calls.
            LicenseRecordInfo(new LicenseManager(), "TrialProductA", out var lResult, out var lInfo);
            Assert.Equal(ChoiceKind.Trial, lResult);
            Assert.Equal(LicenseType.Trial, lInfo.LicenseType);
            // Days truncates toward zero. A difference of 23 h 59 min 30 s would give 0, and the
            // added minute makes it 1.
            Assert.Equal(1, (lInfo.EndDate.Value - DateTime.UtcNow).Add(TimeSpan.FromMinutes(1)).Days);
            License lStatementInfo;
            Assert.Equal(ChoiceKind.Trial, new Statement().ConfirmService("TrialProductA", ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, false, out lStatementInfo));
        }
    }

    [Fact]
    public void TrialEndingTodayGivesNo()
    {
        // A trial whose end date is today already counts as over.
        using (new TrialScope("TrialProductB", DateTime.UtcNow.Date))
        {
            LicenseRecordInfo(new LicenseManager(), "TrialProductB", out var lResult, out var lInfo);
            Assert.Equal(ChoiceKind.No, lResult);
            Assert.Null(lInfo);
        }
    }

    [Fact]
    public void TrialReminderShowsOnceADayUntilShowAlways()
    {
        using (new TrialScope("TrialProductC", DateTime.UtcNow.Date.AddDays(5)))
        {
            var lStatement = new Statement();
            var lReasons = new List<LicenseStatus>();
            // Each raised reason is recorded and confirmed, so the engine goes on and returns
            // Trial.
            lStatement.OnLicenseDialogNeeded += (s, e) => { lReasons.Add(e.Reason); e.Action = LicenseDialogAction.Confirm; };
            License lInfo;
            Assert.Equal(ChoiceKind.Trial, lStatement.ConfirmService("TrialProductC", ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, true, out lInfo));
            Assert.Equal(ChoiceKind.Trial, lStatement.ConfirmService("TrialProductC", ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, true, out lInfo));
            // The second call on the same day raises no event, so only one reason is recorded.
            Assert.Equal(new[] { LicenseStatus.TrialActive }, lReasons.ToArray());
            // After ShowAlways, the next call raises the event again on the same day, making two
            // reasons.
            lStatement.ShowAlways();
            lStatement.ConfirmService("TrialProductC", ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, true, out lInfo);
            Assert.Equal(2, lReasons.Count);
        }
    }

    [Fact]
    public void CancellingTheTrialReminderRefuses()
    {
        using (new TrialScope("TrialProductD", DateTime.UtcNow.Date.AddDays(5)))
        {
            var lStatement = new Statement();
            // Cancelling the reminder turns a running trial into No.
            lStatement.OnLicenseDialogNeeded += (s, e) => e.Action = LicenseDialogAction.Cancel;
            License lInfo;
            Assert.Equal(ChoiceKind.No, lStatement.ConfirmService("TrialProductD", ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, true, out lInfo));
        }
    }

    [Fact]
    public void MissingLicenceAsksTheDialogAndRetryReloads()
    {
        var lStatement = new Statement();
        var lReasons = new List<LicenseStatus>();
        lStatement.OnLicenseDialogNeeded += (s, e) =>
        {
            Assert.Same(lStatement, e.Statement);
            lReasons.Add(e.Reason);
            // Retry on the first event makes the engine reload and ask again; Cancel on the second
            // ends it, giving two Missing reasons.
            e.Action = lReasons.Count == 1 ? LicenseDialogAction.Retry : LicenseDialogAction.Cancel;
        };
        License lInfo;
        var lResult = lStatement.ConfirmService("NoSuchProduct", ModeKind.mkpDotNet, Guid.Empty, 0, 1, false, Build, true, out lInfo);
        Assert.Equal(ChoiceKind.No, lResult);
        Assert.Equal(new[] { LicenseStatus.Missing, LicenseStatus.Missing }, lReasons.ToArray());
    }

    [Fact]
    public void IdeEngineRaisesTheDialogWithItselfAsSender()
    {
        var lManager = new LicenseManager();
        LicenseManager lSender = null;
        LicenseDialogEventArgs lArgs = null;
        // The sender arrives typed as LicenseManager, so it is kept without a cast and compared by
        // reference.
        lManager.OnLicenseDialogNeeded += (s, e) => { lSender = s; lArgs = e; e.Action = LicenseDialogAction.Confirm; };
        LicenseRecordInfo(lManager, "NoSuchProduct", out var lResult, out var lInfo, true);
        Assert.Equal(ChoiceKind.No, lResult);
        Assert.Same(lManager, lSender);
        Assert.Equal(LicenseStatus.Missing, lArgs.Reason);
        Assert.Equal("NoSuchProduct", lArgs.ProductName);
    }

    [Fact]
    public void FileThatIsNotASignedLicenceIsRefused()
    {
        var lFile = Path.GetTempFileName();
        // The text looks like a licence file with a [License] section, but its signature lines do
        // not verify.
        File.WriteAllText(lFile, "00112233445566778899AABBCCDDEEFF\r\n0102\r\n[License]\r\nProductName=Everwood\r\nLicenseType=Full\r\n", Encoding.UTF8);
        var lStatement = new Statement();
        var lImported = false;
        try
        {
            // A false answer and an exception both leave lImported false.
            lImported = lStatement.ImportFromFile(lFile);
        }
        catch (Exception)
        {
            // Mono's RSA throws on the placeholder key instead of answering false.
        }
        finally
        {
            File.Delete(lFile);
        }
        Assert.False(lImported);
        Assert.Empty(lStatement.Licenses);
        // Neither the in-memory list nor the store directory may gain a licence.
        Assert.Empty(Directory.GetFiles(Statement.StorePath, "*.license"));
    }

    [Fact]
    public void DownloadSurfacesTheServersRefusal()
    {
        using (new ServerScope())
        {
            var lStatement = new Statement();
            // The engine asks the event for credentials, and this handler supplies them without
            // any UI.
            lStatement.OnLicenseDialogNeeded += (s, e) => { e.Username = "someone@example.com"; e.Password = "secret"; };
            var lError = Assert.ThrowsAny<Exception>(() => lStatement.DownloadLicenseForService("Everwood", ModeKind.mkpDotNet, Guid.Empty, 0, 1, false, Build));
            // The server's refusal text becomes the exception message unchanged.
            Assert.Equal(StandInServer.Refusal, lError.Message);
            Assert.Empty(Directory.GetFiles(Statement.StorePath, "*.license"));
        }
    }

    private static void LicenseRecordInfo(LicenseManager aManager, string aProduct, out ChoiceKind aResult, out License aInfo, bool aShow = false)
    {
        // aShow fills the same flag that lets the Statement calls raise the dialog event.
        aResult = aManager.ConfirmService(aProduct, ModeKind.mkpAny, Guid.Empty, 0, 1, false, Build, aShow, out aInfo);
    }
}
