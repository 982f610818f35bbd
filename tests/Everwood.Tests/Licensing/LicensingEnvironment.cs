namespace Everwood.Tests.LicensingTests;

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BranoMex.Everwood.Live;
using LicensingServer;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The licensing tests share the registry settings and the library's static state: one collection, run one by one.
/// </summary>
[CollectionDefinition("Licensing")]
public class LicensingCollection
{
}

/// <summary>
/// Starts the licensing server stand-in on a free port with a product list, and points
/// LiveBase.ServerUrl at it until disposed.
/// </summary>
internal sealed class ServerScope : IDisposable
{
    private readonly StandInServer fServer;
    private readonly string fProducts;
    private readonly object fOldUrl;

    public ServerScope(params string[] aProductLines)
    {
        Port = FreePort();
        fProducts = Path.GetTempFileName();
        File.WriteAllLines(fProducts, aProductLines);
        fServer = new StandInServer(Port, fProducts);
        using (var lKey = Registry.CurrentUser.CreateSubKey(LiveBase.SettingsKey))
            fOldUrl = lKey.GetValue("ServerUrl");
        LiveBase.ServerUrl = Url;
    }

    public int Port { get; }
    public string Url => "http://127.0.0.1:" + Port;

    public void Dispose()
    {
        fServer.Dispose();
        File.Delete(fProducts);
        using (var lKey = Registry.CurrentUser.CreateSubKey(LiveBase.SettingsKey))
        {
            if (fOldUrl == null)
                lKey.DeleteValue("ServerUrl", false);
            else
                lKey.SetValue("ServerUrl", fOldUrl);
        }
    }

    public static int FreePort()
    {
        var lListener = new TcpListener(IPAddress.Loopback, 0);
        lListener.Start();
        var lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
        lListener.Stop();
        return lPort;
    }
}

/// <summary>
/// Records a trial end date for a product in the registry (as the product's installer does) and removes it again.
/// </summary>
internal sealed class TrialScope : IDisposable
{
    private const string TrialsKey = "Software\\BranoMex\\Everwood\\Live\\Trials";
    private readonly string fProduct;

    public TrialScope(string aProduct, DateTime aEndDate)
    {
        fProduct = aProduct;
        using (var lKey = Registry.CurrentUser.CreateSubKey(TrialsKey))
            lKey.SetValue(aProduct, aEndDate.ToString("yyyy-MM-dd"));
    }

    public void Dispose()
    {
        using (var lKey = Registry.CurrentUser.CreateSubKey(TrialsKey))
            lKey.DeleteValue(fProduct, false);
    }
}
