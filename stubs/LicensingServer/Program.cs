// Stand-in for the maker's licensing server: starts StandInServer on 127.0.0.1.
namespace LicensingServer
{
    using System;
    using System.IO;
    using System.Threading;

    public static class Program
    {
        /// <summary>
        /// LicensingServer &lt;port&gt; [product list file]; runs until killed.
        /// </summary>
        public static int Main(string[] args)
        {
            int lPort;
            if ((args.Length < 1) || !Int32.TryParse(args[0], out lPort))
            {
                Console.Error.WriteLine("usage: LicensingServer <port> [products.txt]");
                return 2;
            }
            var lProducts = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.txt");
            using (new StandInServer(lPort, lProducts))
            {
                Console.WriteLine("Licensing server stand-in on http://127.0.0.1:{0}/", lPort);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
