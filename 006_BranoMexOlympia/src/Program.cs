/*
 * Starts the Olympia server as a console process. After the config is read, the DDL script runs on
 * its own connection. The shared engine then gets its schema, pool size, timeouts and logins, and
 * only after that is the HTTP channel opened, so calls reach a configured engine. A
 * self-restarting timer runs the engine's cleanup in the background.
 */
namespace BranoMex.Olympia
{
	using System;
	using System.Configuration;
	using System.Data.Common;
	using System.IO;
	using System.Threading;

	using BranoMex.DataAbstract.Schema;
	using BranoMex.DataAbstract.Server;
	using BranoMex.SDK.Server;

	/// <summary>
	/// Starts the Olympia server with the settings of App.config, or of the settings file given as
	/// the only argument: prepares the database, opens the server channel and runs the cleanup timer.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			Configuration configuration = args.Length > 0
				? ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.GetFullPath(args[0]) }, ConfigurationUserLevel.None)
				: ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;
			ConnectionStringSettings connectionString = configuration.ConnectionStrings.ConnectionStrings["Olympia"];
			string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

			// create the tables when missing
			using (DbConnection connection = DbProviderFactories.GetFactory(connectionString.ProviderName).CreateConnection())
			{
				connection.ConnectionString = connectionString.ConnectionString;
				connection.Open();
				// Statements are split at every ';' with no parsing, so a statement can't contain
				// ';' itself. Empty pieces, such as the one after the last ';', are skipped.
				foreach (string statement in File.ReadAllText(Path.Combine(baseDirectory, settings["DdlFile"].Value)).Split(';'))
				{
					if (statement.Trim().Length == 0)
						continue;
					using (DbCommand command = connection.CreateCommand())
					{
						command.CommandText = statement;
						command.ExecuteNonQuery();
					}
				}
			}

			OlympiaEngine engine = OlympiaEngine.Instance;
			engine.SetSchemaAndConnection(ServiceSchema.Load(Path.Combine(baseDirectory, settings["SchemaFile"].Value)),
				new ConnectionDefinition(connectionString.Name, connectionString.ConnectionString, connectionString.ProviderName),
				int.Parse(settings["PoolSize"].Value));
			// EventTimeout must not be shorter than SessionTimeout, or sessions are deleted without notice
			engine.SessionTimeout = TimeSpan.FromSeconds(int.Parse(settings["SessionTimeoutSeconds"].Value));
			engine.EventTimeout = TimeSpan.FromSeconds(int.Parse(settings["EventTimeoutSeconds"].Value));
			engine.IsAuthenticationRequired = bool.Parse(settings["AuthenticationRequired"].Value);
			foreach (KeyValueConfigurationElement setting in settings)
			{
				// A setting with key Login:admin and value pw registers the user admin with
				// password pw.
				if (setting.Key.StartsWith("Login:", StringComparison.Ordinal))
					engine.RegisterLogin(setting.Key.Substring("Login:".Length), setting.Value);
			}

			string url = settings["ServerUrl"].Value;
			HttpServerChannel channel = new HttpServerChannel(url);
			channel.Open();

			// Seconds become milliseconds, e.g. 300 gives a 300000 ms interval.
			System.Timers.Timer cleanupTimer = new System.Timers.Timer(int.Parse(settings["CleanupPeriodSeconds"].Value) * 1000.0);
			// AutoReset is off and the handler restarts the timer in finally, so cleanups never
			// overlap. Each period counts from the end of the last run, even after a failure.
			cleanupTimer.AutoReset = false;
			cleanupTimer.Elapsed += (sender, e) =>
			{
				try
				{
					engine.Cleanup();
				}
				catch (Exception exception)
				{
					Console.Error.WriteLine("Cleanup failed: " + exception.Message);
				}
				finally
				{
					cleanupTimer.Start();
				}
			};
			cleanupTimer.Start();

			Console.WriteLine("Olympia server listening on " + url);
			// Waiting on an event that is never set keeps the process, and with it the channel,
			// running.
			new ManualResetEvent(false).WaitOne();
		}
	}
}
