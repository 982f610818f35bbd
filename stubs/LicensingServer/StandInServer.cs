// Stand-in for the maker's licensing server, which can't be had. It serves only what the licensing
// library calls and always refuses: no licence, no sign-in, no account downloads, no network licence.
// The version feed is built from a product list file (products.txt beside the program).
namespace LicensingServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;

    public sealed class StandInServer : IDisposable
    {
        public const string Refusal = "Invalid user name or password.";

        private readonly HttpListener fListener = new HttpListener();
        private readonly string fProductsFile;

        /// <summary>
        /// Listens on http://127.0.0.1:aPort/ until disposed.
        /// </summary>
        public StandInServer(int aPort, string aProductsFile)
        {
            fProductsFile = aProductsFile;
            fListener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", aPort));
            fListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            fListener.Close();
        }

        private void Serve()
        {
            while (fListener.IsListening)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = fListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(lContext);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        private void Answer(HttpListenerContext aContext)
        {
            var lPath = aContext.Request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine("{0} {1}", aContext.Request.HttpMethod, aContext.Request.Url.PathAndQuery);
            switch (lPath)
            {
                case "/api/licenses":
                    // The library reads a reply under 500 bytes as the refusal text.
                    Reply(aContext, 200, "text/plain", Refusal);
                    break;
                case "/api/login":
                    Reply(aContext, 401, "text/plain", Refusal);
                    break;
                case "/api/downloads":
                    Reply(aContext, 401, "text/plain", "Not signed in.");
                    break;
                case "/api/versions":
                    Reply(aContext, 200, "text/xml", VersionFeed().ToString());
                    break;
                case "/hello":
                    Reply(aContext, 200, "text/plain", "BranoMex Software License Server (stand-in)");
                    break;
                case "/certificate":
                case "/getlicense":
                    Reply(aContext, 403, "text/plain", "No licenses available.");
                    break;
                default:
                    Reply(aContext, 404, "text/plain", "Not found.");
                    break;
            }
        }

        /// <summary>
        /// &lt;Versions&gt; with one &lt;Product Name Edition LatestVersion Released/&gt; per line of the product list.
        /// </summary>
        private XDocument VersionFeed()
        {
            var lProducts = File.ReadAllLines(fProductsFile)
                .Where(l => (l.Trim().Length > 0) && !l.StartsWith("#"))
                .Select(l => l.Split(';'))
                .Select(p => new XElement("Product",
                    new XAttribute("Name", p[0].Trim()),
                    new XAttribute("Edition", p[1].Trim()),
                    new XAttribute("LatestVersion", p[2].Trim()),
                    new XAttribute("Released", p[3].Trim())));
            return new XDocument(new XElement("Versions", lProducts));
        }

        private static void Reply(HttpListenerContext aContext, int aStatus, string aContentType, string aText)
        {
            var lData = Encoding.UTF8.GetBytes(aText);
            aContext.Response.StatusCode = aStatus;
            aContext.Response.ContentType = aContentType;
            aContext.Response.ContentLength64 = lData.Length;
            aContext.Response.OutputStream.Write(lData, 0, lData.Length);
            aContext.Response.Close();
        }
    }
}
