// Example of the Olympia client library: an application server's calls to a running Olympia server.
// Usage: OlympiaClient.exe <server url> <user> <password> <session data> [seconds to wait for expiry]
using System;
using System.Text;
using System.Threading;
using BranoMex.Olympia;
using BranoMex.SDK;
using BranoMex.SDK.Client;
using BranoMex.SDK.Types;

/// <summary>
/// Receives the server's expiry callbacks; it only prints the IDs and signals Expired.
/// </summary>
class SessionEvents : IOlympiaSessionManagerEvents
{
    /// <summary>
    /// Starts unset; once any expiry notice arrives, whichever sessions it names, WaitOne in Run
    /// returns true.
    /// </summary>
    public readonly ManualResetEvent Expired = new ManualResetEvent(false);

    public void SessionsExpired(Guid[] aExpiredSessionIDs)
    {
        Console.WriteLine("SessionsExpired: " + string.Join(", ", aExpiredSessionIDs));
        Expired.Set();
    }
}

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("Usage: OlympiaClient.exe <server url> <user> <password> <session data> [seconds to wait for expiry]");
            return 2;
        }
        HttpClientChannel channel = new HttpClientChannel(args[0]);
        EventReceiver receiver = new EventReceiver(channel, 200);
        SessionEvents events = new SessionEvents();
        receiver.RegisterEventHandler(events, typeof(IOlympiaSessionManagerEvents));
        IOlympia olympia = CoOlympia.Create(new BinMessage(), channel);
        // Any exception from Run, a failed login included, is printed and gives exit code 1;
        // finally disposes the receiver on every path.
        try
        {
            return Run(olympia, events, args);
        }
        catch (Exception e)
        {
            Console.WriteLine("Error: " + e.GetType().Name + ": " + e.Message);
            return 1;
        }
        finally
        {
            receiver.Dispose();
        }
    }

    static int Run(IOlympia olympia, SessionEvents events, string[] args)
    {
        olympia.Login(args[1], args[2]);
        Console.WriteLine("Login: ok");
        // A fresh GUID as application name keeps this run's session count apart from other
        // applications. Session IDs are GUID strings so second can become a Guid recipient for
        // StoreMessageEx.
        string application = Guid.NewGuid().ToString();
        string first = Guid.NewGuid().ToString();
        string second = Guid.NewGuid().ToString();
        olympia.RegisterForSessionEvents(application);

        Console.WriteLine("CreateSession: " + olympia.CreateSession(first, application, new Binary(Encoding.UTF8.GetBytes(args[3]))));
        OlympiaUserSession session = olympia.ReadSession(first);
        Console.WriteLine("ReadSession: " + Encoding.UTF8.GetString(session.Data.ToArray()) + ", created " + session.Created.ToString("u"));
        Console.WriteLine("CreateSession (second): " + olympia.CreateSession(second, application, new Binary()));
        Console.WriteLine("GetSessionCount: " + olympia.GetSessionCount(application));

        // GetMessagesEx returns parallel arrays, one id and one payload per message, and exactly
        // those ids are then removed.
        olympia.StoreMessageEx(first, new[] { new Guid(second) }, new Binary(Encoding.UTF8.GetBytes("message for " + second)));
        olympia.GetMessagesEx(second, out Guid[] eventIds, out Binary[] eventData);
        for (int i = 0; i < eventIds.Length; i++)
            Console.WriteLine("GetMessagesEx: " + eventIds[i] + " " + Encoding.UTF8.GetString(eventData[i].ToArray()));
        olympia.RemoveEventMessage(second, eventIds);

        Console.WriteLine("DeleteSession (second): " + olympia.DeleteSession(second));
        // A value of 5 leaves first to expire and waits up to 5000 ms for the event; 0 or no
        // argument deletes first at once. A non-numeric value makes int.Parse throw, which Main
        // reports.
        int wait = args.Length > 4 ? int.Parse(args[4]) : 0;
        if (wait > 0)
        {
            Console.WriteLine("Waiting up to " + wait + " s for the first session to expire");
            Console.WriteLine(events.Expired.WaitOne(wait * 1000) ? "CheckSession after expiry: " + WaitForDeletion(olympia, first) : "no expiry seen");
        }
        else
            Console.WriteLine("DeleteSession: " + olympia.DeleteSession(first));
        Console.WriteLine("GetSessionCount: " + olympia.GetSessionCount(application));
        olympia.Logout();
        return 0;
    }

    // an expired session is deleted by the server's next cleanup
    static bool WaitForDeletion(IOlympia aOlympia, string aSessionId)
    {
        // Polls up to 50 times, 200 ms apart (about 10 s), while the session exists; the final
        // CheckSession is printed, so False means it was deleted.
        for (int i = 0; i < 50 && aOlympia.CheckSession(aSessionId); i++)
            Thread.Sleep(200);
        return aOlympia.CheckSession(aSessionId);
    }
}
