/*
 * Starts the service executable as a separate mono process for tests, on a free loopback port,
 * with its own temporary folder holding a generated settings file and a SQLite database. The
 * constructor blocks until the process prints its first standard-output line, and it fails if that
 * line does not announce that the server is listening. The two subclasses differ only in the
 * session timeout written into the settings. Connect hands out Client bundles that each pair an
 * HTTP channel with a receiver polling for events and a service proxy on that channel. Dispose
 * kills the process and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BranoMex.Olympia;
using BranoMex.SDK;
using BranoMex.SDK.Client;

namespace Everwood.Tests.Olympia
{
    /// <summary>
    /// Runs BranoMex.Olympia.exe as its own process (the engine is a singleton) on a free port of
    /// 127.0.0.1, with authentication on and a settings file and database of its own.
    /// </summary>
    public class OlympiaServer : IDisposable
    {
        /// <summary>
        /// Written into the settings as the only Login entry while AuthenticationRequired is true,
        /// so tests log in with exactly this pair.
        /// </summary>
        public const string User = "appserver";
        public const string Password = "test-password";

        readonly Process fProcess;
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no hyphens) gives each instance a folder of its
        /// own, so two fixtures never share settings or a database.
        /// </summary>
        readonly string fFolder = Path.Combine(Path.GetTempPath(), "olympia-test-" + Guid.NewGuid().ToString("N"));

        protected OlympiaServer(int aSessionTimeoutSeconds)
        {
            // Port 0 makes the OS choose a free port; the listener is stopped at once so the child
            // process can bind that port, which Url carries.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/bin/";

            Directory.CreateDirectory(fFolder);
            string settings = Path.Combine(fFolder, "olympia.config");
            // The generated settings hold the session timeout passed in, a pool size of 1 and a
            // cleanup every second, so a short timeout shows up within a few seconds. Setting does
            // no escaping, so values must not contain quotes or angle brackets.
            File.WriteAllText(settings,
                "<configuration><connectionStrings><add name=\"Olympia\" connectionString=\"Data Source=" + Path.Combine(fFolder, "olympia.db") +
                "\" providerName=\"Mono.Data.Sqlite\" /></connectionStrings><appSettings>" +
                Setting("ServerUrl", Url) + Setting("PoolSize", "1") +
                Setting("SessionTimeoutSeconds", aSessionTimeoutSeconds.ToString()) + Setting("EventTimeoutSeconds", "3600") +
                Setting("CleanupPeriodSeconds", "1") + Setting("AuthenticationRequired", "true") + Setting("Login:" + User, Password) +
                Setting("SchemaFile", "Olympia.daSchema") + Setting("DdlFile", "Olympia.sql") + "</appSettings></configuration>");

            // The executable is expected beside the assembly that defines OlympiaEngine; CodeBase
            // is a URI, and LocalPath turns it into a file path.
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(OlympiaEngine).Assembly.CodeBase).LocalPath), "BranoMex.Olympia.exe");
            // Both paths are quoted so that folders with spaces stay single arguments; stdout is
            // redirected so the startup line can be read below.
            fProcess = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + settings + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            StringBuilder errors = new StringBuilder();
            // The handler runs on another thread, and the builder is also read when the exception
            // message is built, hence the lock.
            fProcess.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
            fProcess.BeginErrorReadLine();
            Task<string> started = fProcess.StandardOutput.ReadLineAsync();
            // Waits up to 60 s for one line. A null result means stdout closed before any line,
            // which is treated as failure like a timeout or any other text.
            if (!started.Wait(60000) || started.Result == null || !started.Result.StartsWith("Olympia server listening"))
            {
                // The caller never receives an object from a throwing constructor, so the process
                // and folder are cleaned up here first.
                Dispose();
                throw new InvalidOperationException("Olympia server did not start: " + (started.IsCompleted ? started.Result : "timeout") + " " + errors);
            }
        }

        static string Setting(string aKey, string aValue)
        {
            return "<add key=\"" + aKey + "\" value=\"" + aValue + "\" />";
        }

        public string Url { get; }

        /// <summary>A client of its own (new client id), not logged in; its events poll every 100 ms.</summary>
        public Client Connect()
        {
            return new Client(Url);
        }

        public void Dispose()
        {
            // Waiting up to 10 s lets the process release the database file before the folder is
            // deleted; an IOException from the delete is swallowed and leaves the folder behind.
            if (!fProcess.HasExited)
                fProcess.Kill();
            fProcess.WaitForExit(10000);
            try
            {
                Directory.Delete(fFolder, true);
            }
            catch (IOException)
            {
            }
        }

        public class Client : IDisposable
        {
            public Client(string aUrl)
            {
                Channel = new HttpClientChannel(aUrl);
                // Events are polled every 100 ms; tests register their handlers on this receiver.
                Receiver = new EventReceiver(Channel, 100);
                Olympia = CoOlympia.Create(new BinMessage(), Channel);
            }

            public HttpClientChannel Channel { get; }
            public EventReceiver Receiver { get; }
            public IOlympia Olympia { get; }

            public void Dispose()
            {
                Receiver.Dispose();
            }
        }
    }

    public class LongTimeoutServer : OlympiaServer
    {
        /// <summary>
        /// An hour-long timeout keeps sessions alive for the whole run of the service tests.
        /// </summary>
        public LongTimeoutServer() : base(3600)
        {
        }
    }

    public class ShortTimeoutServer : OlympiaServer
    {
        /// <summary>
        /// Two seconds, together with the one-second cleanup period, lets the expiry test see
        /// sessions expire quickly.
        /// </summary>
        public ShortTimeoutServer() : base(2)
        {
        }
    }
}
