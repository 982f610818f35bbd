// Example: points the licensing library at a licensing server, checks for updates and checks one
// product's licence.
namespace LicensingStatus
{
    using System;
    using System.Threading;
    using BranoMex.Everwood.Live;
    using Licensing;

    internal static class Program
    {
        /// <summary>
        /// LicensingStatus &lt;server url&gt; &lt;product name&gt;
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: LicensingStatus <server url> <product name>");
                return 2;
            }
            LiveBase.ServerUrl = args[0];
            LiveBase.ClientName = "LicensingStatus";

            UpdateChecker.Check();
            // Polls every 100 ms while the status still reads NotStarted, at most 300 times (about
            // 30 s), then prints whatever the status is by then.
            for (var i = 0; (i < 300) && (UpdateChecker.GetCurrentStatus() == PhaseKind.NotStarted); i++)
                Thread.Sleep(100);
            Console.WriteLine("Update check: {0}", UpdateChecker.GetCurrentStatus());
            foreach (var lProduct in LiveBase.LicensedProducts.GetProducts().Values)
                Console.WriteLine("  {0}: latest {1}, installed {2}, update {3}", lProduct.FullName, lProduct.LatestVersion, lProduct.Installed, lProduct.UpdateAvailable);
            Console.WriteLine("Updates available: {0}", Live.UpdatesAvailable);

            License lLicense;
            // Asks about the named product with mkpAny, an empty GUID, zero for both numbers and
            // the current UTC time; only the result is printed and the licence from out is not
            // used.
            var lResult = new Statement().ConfirmService(args[1], ModeKind.mkpAny, Guid.Empty, 0, 0, false, DateTime.UtcNow, false, out lLicense);
            Console.WriteLine("Licence of {0}: {1}", args[1], lResult);
            return 0;
        }
    }
}
