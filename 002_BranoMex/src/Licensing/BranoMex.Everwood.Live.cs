/*
 * Shows progress windows while licensing work runs, refreshes product version data from the
 * licensing server, and signs and verifies licence text with RSA. BusyDialog opens a window
 * through LicenseDownloader.ShowLicenseWindow and pumps Windows Forms messages until the supplied
 * work returns. UpdateChecker.Check records the calling thread and fetches the account's downloads
 * list, or the public version list when there is no account or the first request throws. It merges
 * each XML entry into LiveBase.LicensedProducts and raises its notifications on that thread's
 * dispatcher. LicenseSigner stores keys as pipe-separated base64 fields, and SignData writes a
 * signature-then-payload byte layout that Verify splits apart again.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using BranoMex.Everwood.Live;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;

namespace Licensing {
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public static class BusyDialog {
    private static Window GetActiveWindow() {
      // Yields null when no window is active; SingleOrDefault throws if more than one reports
      // IsActive.
      return System.Windows.Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
    }

    /// <summary>
    /// Shows the downloading window, starts the work through DeferredAction.ExecuteAsync and keeps
    /// the caller's message loop running until the work finishes, then closes the window.
    /// </summary>
    public static Window RunWithBusyWindow(Action a, string aOptionalText = null) {
      var lWindow = new DownloadingLicensesForm();
      LicenseDownloader.ShowLicenseWindow(lWindow, false);
      if (aOptionalText != null) lWindow.Message.Text = aOptionalText;

      bool lDone = false;

      AsyncHelpers.DeferredAction.ExecuteAsync(new Action(() => {
        try {
          a();
        }
        catch (Exception ex) {
          // The error message is shown through the window's dispatcher, so the message box is
          // raised on the thread that owns the window.
          lWindow.Dispatcher.Invoke(new ErrorDisplayCallback(() => {
            System.Windows.MessageBox.Show(ex.Message);
          }));
        }
        // Set after both success and failure, so the wait loop below always ends once the work
        // returns or throws.
        lDone = true;
      }), true);

      // Polls every 10 ms and pumps pending messages in between, so the busy window keeps
      // repainting while the caller waits.
      while (!lDone) {
        System.Windows.Forms.Application.DoEvents();
        Thread.Sleep(10);
      }

      lWindow.Close();

      return null;
    }

    /// <summary>
    /// Unlike RunWithBusyWindow, the work runs on the calling thread; it receives two callbacks,
    /// one that sets the progress bar to (current, maximum) and one that sets the label text.
    /// </summary>
    public static Window RunWithInstallProgress(Action<Action<int, int>, Action<String>> a) {
      var lWindow = new InstallingComponentsForm();
      LicenseDownloader.ShowLicenseWindow(lWindow, false);

      // Pumps messages once so the window is drawn before the work starts.
      System.Windows.Forms.Application.DoEvents();
      try {
        a((aCurrent, aMax) => {
          // The range is set before the value, and each update pumps messages because the work is
          // blocking the thread that would otherwise repaint.
          lWindow.InstallProgress.Maximum = aMax;
          lWindow.InstallProgress.Value = aCurrent;
          System.Windows.Forms.Application.DoEvents();
        }, (aMessage) => {
          lWindow.ProgressLabel.Content = aMessage;
          System.Windows.Forms.Application.DoEvents();
        });
      }
      catch (Exception ex) {
        // Any exception from the work is reported in a message box, and the window is still closed
        // afterwards.
        System.Windows.MessageBox.Show(ex.Message);
      }

      lWindow.Close();

      return null;
    }

    internal delegate void ErrorDisplayCallback();
  }

  
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public static class UpdateChecker {
    private const string VERSIONINFO_URL = "/api/versions";
    private const string DOWNLOADS_URL = "/api/downloads";

    /// <summary>
    /// Thread that last called Check; completion events and status listeners are dispatched to its
    /// Dispatcher.
    /// </summary>
    private static Thread fMainThread;
    private static EventHandler UpdateCheckCompleted;
    /// <summary>
    /// Set to true only when the downloads request threw and the public version list was used
    /// instead; read through GetUsedFallback.
    /// </summary>
    private static bool fLoggedIn;
    private static Action fStatusListeners;
    /// <summary>
    /// NotStarted at the start of each Check, then Skipped, OK or Error.
    /// </summary>
    private static PhaseKind fStatus = PhaseKind.NotStarted;

    public static void AddStatusChanged(EventHandler aHandler) {
      UpdateCheckCompleted += aHandler;
    }

    public static void RemoveStatusChanged(EventHandler aHandler) {
      UpdateCheckCompleted -= aHandler;
    }

    public static PhaseKind GetCurrentStatus() {
      return fStatus;
    }

    public static void SetCurrentStatus(PhaseKind aValue) {
      fStatus = aValue;
    }

    public static bool GetUsedFallback() {
      return fLoggedIn;
    }

    public static void SetUsedFallback(bool aValue) {
      fLoggedIn = aValue;
    }

    public static void AddStatusListener(Action aListener) {
      fStatusListeners += aListener;
    }

    public static void RemoveStatusListener(Action aListener) {
      fStatusListeners -= aListener;
    }

    /// <summary>
    /// Merges each Product element into the shared product table keyed by (Name, Edition), creating
    /// entries that do not exist yet.
    /// </summary>
    private static void ProcessesVersionInfo(XDocument aXml) {
      var lElements = aXml.Root.Elements("Product");
      if (lElements!=null)
          foreach (var lProduct in  lElements) {
        if (lProduct!=null) 
        {
          var lName = lProduct.Attribute("Name")?.Value.ToString();

          var lEdition = lProduct.Attribute("Edition")?.Value.ToString();
          // Strips a leading "for ", so an Edition of "for Windows" is stored as "Windows" and
          // matches the platform part of the key.
          if ((lEdition?.StartsWith("for "))==true) lEdition = lEdition.Substring(4);

          var Key = new LicenseCacheKeyPair<string, string>(lName, lEdition);
          LicensedProduct lLicensedProduct;
          if (LiveBase.LicensedProducts.GetProducts().ContainsKey(Key))
            lLicensedProduct = LiveBase.LicensedProducts[Key];
          else {
            lLicensedProduct = new LicensedProduct();
            lLicensedProduct.Name = lName;
            lLicensedProduct.Platform = lEdition;

            LiveBase.LicensedProducts.GetProducts()[Key] = lLicensedProduct;
          }

          var lLatestReleasedVersion = lProduct.Attribute("LatestVersion")?.Value.ToString();
          var lLatestReleasedVersionBuild = LicensedProduct.GetBuildFromVersion(lLatestReleasedVersion);

          // LatestVersion only moves forward: it is replaced when the build number from
          // GetBuildFromVersion is greater than the stored one.
          if (lLatestReleasedVersionBuild > lLicensedProduct.LatestVersionBuild)
            lLicensedProduct.LatestVersion = lLatestReleasedVersion;

          // The download URLs are overwritten on every pass, even when the attribute is absent and
          // the value becomes null.
          lLicensedProduct.LatestLicensedDownloadURL = lProduct.Attribute("Licensed")?.Value.ToString();
          lLicensedProduct.LatestTrialOrFreeDownloadURL = lProduct.Attribute("Free")?.Value.ToString();

          DateTime lReleased;
          // The release date is kept unchanged when the attribute is missing or does not parse.
          if (DateTime.TryParse(lProduct.Attribute("Released")?.Value.ToString(), out lReleased))
            lLicensedProduct.LatestVersionReleaseDate = lReleased;
        }
      }

      // After all entries are merged, the update flag is recomputed and completion handlers run on
      // the main thread's dispatcher; Dispatcher.FromThread returns null when that thread has no
      // dispatcher, and then no handler runs.
      CheckForUpdatesLocally();
      Dispatcher.FromThread(fMainThread)?.Invoke(DispatcherPriority.Input, new NotifyCallback(() => {
        UpdateCheckCompleted?.Invoke(null, EventArgs.Empty);
      }));
    }

    /// <summary>
    /// Merges each download element, whose product attribute holds a display name with an optional
    /// " for " platform suffix.
    /// </summary>
    private static void ProcessesDownloadsInfo(XDocument aXml) {
      foreach (var lProduct in aXml.Root.Elements("download")) {
        var lPlatform = lProduct.Attribute("product")?.Value.ToString();

        // For "Foo for Mac", the index is 3, the platform part is Substring(8) = "Mac" and the
        // name becomes "Foo"; without " for " the platform part is "".
        Int32? lForIndex = lPlatform?.IndexOf(" for ");
        Int32 lForOffset = (Int32)(lForIndex == null ? -1 : lForIndex);
        string lPlatformInternal = (lForOffset <= -1 ? "" : lPlatform.Substring(lForOffset + 5));
        if (lForOffset > -1)
          lPlatform = lPlatform.Substring(0, lForOffset);
        string lNameInternal = null;

        // Looks up a product whose DisplayName equals the parsed name, to learn the internal Name
        // it is keyed under.
        foreach (var bp in LiveBase.LicensedProducts.GetProducts()) {
          if (bp.Value.DisplayName == lPlatform) {
            lNameInternal = bp.Value.Name;
            break;
          }
        }

        var lKey = new LicenseCacheKeyPair<string, string>(lPlatform, lPlatformInternal);
        var lKeyInternal = lNameInternal == null ? null : new LicenseCacheKeyPair<string, string>(lNameInternal, lPlatformInternal);

        LicensedProduct lLicensedProduct;
        // Tries the display-name key first, then the internal-name key, and only when both miss
        // adds a new entry under the display-name key.
        if (LiveBase.LicensedProducts.GetProducts().ContainsKey(lKey))
          lLicensedProduct = LiveBase.LicensedProducts[lKey];
        else if (lKeyInternal != null && LiveBase.LicensedProducts.GetProducts().ContainsKey(lKeyInternal))
          lLicensedProduct = LiveBase.LicensedProducts[lKeyInternal];
        else {
          lLicensedProduct = new LicensedProduct();
          lLicensedProduct.Name = lPlatform;
          lLicensedProduct.Platform = lPlatformInternal;

          LiveBase.LicensedProducts.GetProducts()[lKey] = lLicensedProduct;
        }

        var Version = lProduct.Attribute("version")?.Value.ToString();
        // Only the exact string "true" counts; a missing or other value means false.
        var Prerelease = lProduct.Attribute("prerelease")?.Value.ToString() == "true";
        var Expired = lProduct.Attribute("expired")?.Value.ToString() == "true";
        var VersionBuild = LicensedProduct.GetBuildFromVersion(Version);

        // Prerelease builds are tracked apart from released ones, and the expired flag is taken
        // only from non-prerelease entries, the last one read setting it.
        if (Prerelease)
        {
          if (VersionBuild > lLicensedProduct.LatestPrereleaseVersionBuild)
            lLicensedProduct.LatestPrereleaseVersion = Version;
        }
        else
        {
          if (VersionBuild > lLicensedProduct.LatestVersionBuild)
            lLicensedProduct.LatestVersion = Version;
          lLicensedProduct.LatestVersionAccessExpired = Expired;
        }

        DateTime lReleased;
        if (DateTime.TryParse(lProduct.Attribute("Released")?.Value.ToString(), out lReleased))
          lLicensedProduct.LatestVersionReleaseDate = lReleased;
      }

      CheckForUpdatesLocally();
      Dispatcher.FromThread(fMainThread)?.Invoke(DispatcherPriority.Input, new NotifyCallback(() => {
          UpdateCheckCompleted?.Invoke(null, EventArgs.Empty);
      }));
    }

    private static void CheckForUpdatesLocally() {
        // True when at least one known product reports UpdateAvailable.
        Live.UpdatesAvailable = LiveBase.LicensedProducts.GetProducts().Values.Any(p => p.UpdateAvailable);
    }

    private static void TriggerStatusChanged() {
      // Listeners run on the main thread's dispatcher, and only when at least one is registered.
      if (fStatusListeners != null)
        Dispatcher.FromThread(fMainThread)?.Invoke(DispatcherPriority.Input, new NotifyCallback(() => {
          fStatusListeners?.Invoke();
        }));
    }

    /// <summary>
    /// Must be called from the thread that should receive notifications, since that thread is
    /// captured here.
    /// </summary>
    public static void Check(bool aShowRelogInForm = false, Action aAction = null) {
      fStatus = PhaseKind.NotStarted;
      fMainThread = Thread.CurrentThread;

      bool lBypassBecauseOfCustomTime = Live.ShouldDelayVersionCheck();

      // Asking for the re-login form or a delayed version check skips the network step and reports
      // Skipped right away.
      if (aShowRelogInForm || lBypassBecauseOfCustomTime) {
        fStatus = PhaseKind.Skipped;
        TriggerStatusChanged();
      }
      else {
        AsyncHelpers.DeferredAction.ExecuteAsync(() => {
            try {
              fLoggedIn = false;
              if (Live.HasAccount) {
                try {
                  // Any exception here, including the WebException that GetResponse throws for an
                  // HTTP error status, drops to the public version list and marks the fallback.
                  DownloadDownloadsInfo(aAction);
                }
                catch (Exception ex) {
                  fLoggedIn = true;
                  DownloadVersionInfo(aAction);
                }
              }
              else {
                DownloadVersionInfo(aAction);
              }
              fStatus = PhaseKind.OK;
              TriggerStatusChanged();
            }
            catch (Exception ex) {
              // Reached when the fallback request, or the request made without an account, also
              // throws.
              fStatus = PhaseKind.Error;
              TriggerStatusChanged();
            }
        }, true);
      }
    }

    private static void DownloadVersionInfo(Action aAction)
    {
      // Every query value is URL-encoded; this request sends no account token, unlike the
      // downloads request.
      var lUrl = String.Format(LiveBase.ServerUrl + VERSIONINFO_URL + "?name={0}&machine={1}&client={2}", HttpUtility.UrlEncode(LiveBase.AccountUsername), HttpUtility.UrlEncode(LiveBase.MachineID), HttpUtility.UrlEncode(LiveBase.ClientName));
      var lRequest = (HttpWebRequest)WebRequest.Create(new Uri(lUrl));
      using (var lResponse = (HttpWebResponse)lRequest.GetResponse()) {
        if (lResponse == null)
          return; // If no response, then we can just skip this step.

        using (var lDataStream = new StreamReader(lResponse.GetResponseStream())) {
          // DTDs are prohibited and no resolver is set, so the XML is parsed without fetching
          // external resources.
          var lXml = XDocument.Load(XmlReader.Create(lDataStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
          ProcessesVersionInfo(lXml);

          // aAction runs on the background path only after the XML has been merged, and it is
          // skipped when a request throws.
          fStatus = PhaseKind.OK;
          aAction?.Invoke();
        }
      }
    }

    private static void DownloadDownloadsInfo(Action aAction)
    {
        // Same request shape as DownloadVersionInfo plus the account token, which the downloads
        // endpoint takes as a query value.
        var lUrl = String.Format(LiveBase.ServerUrl + DOWNLOADS_URL + "?name={0}&token={1}&machine={2}&client={3}", HttpUtility.UrlEncode(LiveBase.AccountUsername), HttpUtility.UrlEncode(LiveBase.AccountToken), HttpUtility.UrlEncode(LiveBase.MachineID), HttpUtility.UrlEncode(LiveBase.ClientName));
      var lRequest = (HttpWebRequest)WebRequest.Create(new Uri(lUrl));
      using (var lResponse = (HttpWebResponse)lRequest.GetResponse()) {
        if (lResponse == null)
          return; // If no response, then we can just skip this step.

        using (var lDataStream = new StreamReader(lResponse.GetResponseStream())) {
          var lXml = XDocument.Load(XmlReader.Create(lDataStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

          ProcessesDownloadsInfo(lXml);

          fStatus = PhaseKind.OK;
          aAction?.Invoke();
        }
      }
    }

    /// <summary>
    /// Downloads the account's licences again, then checks for updates; aAction runs when the check has finished.
    /// </summary>
    public static void SynchronousRefreshLicensingAndUpdates(bool aShowLogin, Action aAction) {
      // Licences are downloaded again first, so the update check sees the refreshed account state.
      Live.RedownloadLicenses(aShowLogin);
      Check(false, aAction);
    }

    internal delegate void NotifyCallback();
  }
}

namespace BranoMex.Everwood.Live {
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public partial class DownloadingLicensesForm : Window {
    public DownloadingLicensesForm() {
      var lAssemblyName = GetType().Assembly.GetName();
      // Loads the window's XAML from the relative resource path "/<assembly name>;v<assembly
      // version>;component/DownloadingLicensesForm.xaml"; the empty string leaves nothing between
      // "component" and the slash.
      System.Windows.Application.LoadComponent(this, new Uri(String.Format("/{0};v{1};component{2}/{3}.xaml", lAssemblyName.Name, lAssemblyName.Version, String.Empty, "DownloadingLicensesForm"), UriKind.Relative));
      InitializeComponent();
    }

    private void CancelClick(object sender, RoutedEventArgs e) {
      Close();
    }
  }
}

namespace BranoMex.Everwood.Live {
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public partial class InstallingComponentsForm : Window {
    public InstallingComponentsForm() {
      var lAssemblyName = GetType().Assembly.GetName();
      // Same resource path scheme as DownloadingLicensesForm, with this window's XAML name.
      System.Windows.Application.LoadComponent(this, new Uri(String.Format("/{0};v{1};component{2}/{3}.xaml", lAssemblyName.Name, lAssemblyName.Version, String.Empty, "InstallingComponentsForm"), UriKind.Relative));
      InitializeComponent();
    }
  }
}

namespace Licensing {
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal static class LicenseSigner
  {
    /// <summary>
    /// Generates a new 2048-bit RSA key and exports the private parameters as well as the public
    /// ones.
    /// </summary>
    public static RSAParameters GenerateKey()
    {
      var lProvider = new RSACryptoServiceProvider(2048);
      return lProvider.ExportParameters(true);
    }

    /// <summary>
    /// Joins base64 fields with '|': public form is Modulus|Exponent, private form adds D, DP, DQ,
    /// InverseQ, P, Q in the order SignData reads them at indexes 0 to 7.
    /// </summary>
    public static string SaveKey(RSAParameters aInput, bool aPublicOnly)
    {
      if (aPublicOnly)
        return Convert.ToBase64String(aInput.Modulus)+"|"
             + Convert.ToBase64String(aInput.Exponent);
      else
        return Convert.ToBase64String(aInput.Modulus) + "|"
             + Convert.ToBase64String(aInput.Exponent) + "|"
             + Convert.ToBase64String(aInput.D) + "|"
             + Convert.ToBase64String(aInput.DP) + "|"
             + Convert.ToBase64String(aInput.DQ) + "|"
             + Convert.ToBase64String(aInput.InverseQ) + "|"
             + Convert.ToBase64String(aInput.P) + "|"
             + Convert.ToBase64String(aInput.Q);
    }

    public static byte[] SignData(string aPrivateKey, string s)
    {
      RSAParameters Key;
      {
        // Expects the eight-field private form from SaveKey; fewer fields make the indexing below
        // throw.
        var lKeyParts = aPrivateKey?.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        Key.Modulus = Convert.FromBase64String(lKeyParts[0]);
        Key.Exponent = Convert.FromBase64String(lKeyParts[1]);
        Key.D = Convert.FromBase64String(lKeyParts[2]);
        Key.DP = Convert.FromBase64String(lKeyParts[3]);
        Key.DQ = Convert.FromBase64String(lKeyParts[4]);
        Key.InverseQ = Convert.FromBase64String(lKeyParts[5]);
        Key.P = Convert.FromBase64String(lKeyParts[6]);
        Key.Q = Convert.FromBase64String(lKeyParts[7]);
      }

      using (var lRandomNumberGenerator = new RNGCryptoServiceProvider()) {
        var lBytes = new byte[64];
        lRandomNumberGenerator.GetBytes(lBytes);
        // Prepends 64 random bytes as 88 base64 characters plus CRLF, so signing the same text
        // twice gives different signed data. Verify strips this prefix up to the first '\n'.
        s = Convert.ToBase64String(lBytes)+"\r\n" + s;
      }
      
      // The text is signed as UTF-8, with the random prefix included.
      var lPayload = Encoding.UTF8.GetBytes(s);

      var RSA = new RSACryptoServiceProvider();
      var SHA256 = System.Security.Cryptography.SHA256.Create();

      RSA.ImportParameters(Key);
      // Signs with SHA-256 using the RSACryptoServiceProvider PKCS#1 v1.5 scheme; with a 2048-bit
      // key from GenerateKey, the 256-byte signature becomes 344 base64 characters.
      var lSigned = Convert.ToBase64String(RSA.SignData(lPayload, SHA256));

      // Prepend the base64-encoded signature to the payload:
      byte[] lPayloadWithSignature = new byte[lPayload.Length + 1 + lSigned.Length];
      int p = 0;

      // Append the base64-encoded signature...
      for (var i = 0; i < lSigned.Length; i++)
        lPayloadWithSignature[p++] = (byte)lSigned[i];

      lPayloadWithSignature[p++] = (byte)'|'; // separator between signature and payload

      // Followed by the payload:
      for (var i = 0; i < lPayload.Length; i++)
        lPayloadWithSignature[p++] = lPayload[i];

      // Layout is base64 signature, one separator byte, then the UTF-8 payload; base64 text has no
      // '|', so the first '|' always ends the signature.
      return lPayloadWithSignature;
    }

    public static string Verify(string aPublicKey, byte[] aData)
    {
      RSAParameters Key = new RSAParameters();
      {
        // Reads only the first two fields, so either SaveKey form can be passed.
        var lKeyParts = aPublicKey?.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        Key.Modulus = Convert.FromBase64String(lKeyParts[0]);
        Key.Exponent = Convert.FromBase64String(lKeyParts[1]);
      }

      var lZzRSA = new RSACryptoServiceProvider();
      var lZzSHA256 = System.Security.Cryptography.SHA256.Create();

      lZzRSA.ImportParameters(Key);
      // The first byte with value 124 marks the end of the signature text; without one the index
      // is -1 and allocating the signature array throws.
      int lSeparatorIndex = Array.IndexOf(aData, (byte)124);

      // Extract signature
      var lSigChars = new char[lSeparatorIndex];
      for (int i = 0; i < lSeparatorIndex; i++)
        lSigChars[i] = (char)aData[i];

      // Extract payload
      var lPayload = new byte[aData.Length - lSeparatorIndex - 1];
      for (int i = 0; i < aData.Length - lSeparatorIndex - 1; i++)
        lPayload[i] = aData[lSeparatorIndex + 1 + i];

      // Decodes the signature chars back to raw signature bytes for VerifyData.
      var lSignature = Convert.FromBase64CharArray(lSigChars, 0, lSeparatorIndex);

      string lPayloadString = null;
      // On success the random prefix line added by SignData is removed; a signature that fails to
      // verify returns null.
      if (lZzRSA.VerifyData(lPayload, lZzSHA256, lSignature)) {
        lPayloadString = Encoding.UTF8.GetString(lPayload);

        lPayloadString = lPayloadString.Substring(lPayloadString.IndexOf('\n') + 1);
      }

      return lPayloadString;
    }

    /// <summary>
    /// Reads three dash-separated integers as year, month and day; null or fewer than three parts
    /// give DateTime.MaxValue.
    /// </summary>
    public static DateTime TryParseDate(string s) {
      if (s == null)
        return DateTime.MaxValue;
      var lParts = s.Split(new char[] { '-' }, 3);

      if (lParts.Length != 3)
        return DateTime.MaxValue;

      // int.Parse throws on non-numeric parts, and because the split stops at three parts,
      // "1-2-3-4" leaves "3-4" as the last part and also throws.
      return new DateTime(int.Parse(lParts[0]), int.Parse(lParts[1]), int.Parse(lParts[2]));
    }
  }
}
