/*
 * xUnit tests call the session and message service through IOlympia proxies against a running
 * server process. OlympiaServiceTests share one LongTimeoutServer fixture for the class, and
 * OlympiaExpiryTests share one ShortTimeoutServer. Every test makes fresh GUIDs for its
 * application and session ids, so tests on the same server don't see each other's sessions, and
 * most end by clearing their application. Pushed events reach handler objects on the client
 * receiver's thread and are queued in BlockingCollections, which the test thread reads with
 * timeouts. Text travels as UTF-8 inside Binary values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BranoMex.Olympia;
using BranoMex.SDK;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Types;
using Xunit;

namespace Everwood.Tests.Olympia
{
    /// <summary>The Olympia service through its client proxies, against a running server.</summary>
    public class OlympiaServiceTests : IClassFixture<LongTimeoutServer>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class, so all tests here talk to the same server
        /// process.
        /// </summary>
        readonly LongTimeoutServer fServer;

        public OlympiaServiceTests(LongTimeoutServer aServer)
        {
            fServer = aServer;
        }

        static Binary Data(string aText)
        {
            return new Binary(Encoding.UTF8.GetBytes(aText));
        }

        static string Text(Binary aData)
        {
            return Encoding.UTF8.GetString(aData.ToArray());
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Each call gives a separate, logged-in client; callers own it and dispose it with using.
        /// </summary>
        OlympiaServer.Client LoggedIn()
        {
            OlympiaServer.Client client = fServer.Connect();
            client.Olympia.Login(OlympiaServer.User, OlympiaServer.Password);
            return client;
        }

        class OlympiaEvents : IOlympiaEvents
        {
            /// <summary>
            /// HaveMessage is called on the receiver's polling thread; the BlockingCollection lets
            /// the test thread wait with TryTake and a timeout. Each entry holds the targets, the
            /// event id and the data decoded as text.
            /// </summary>
            public readonly BlockingCollection<Tuple<Guid[], string, string>> Received = new BlockingCollection<Tuple<Guid[], string, string>>();

            public void HaveMessage(Guid[] Targets, string EventID, Binary Data)
            {
                Received.Add(Tuple.Create(Targets, EventID, Text(Data)));
            }
        }

        [Fact]
        public void CallsAreRefusedUntilLoginAndAfterLogout()
        {
            using (OlympiaServer.Client client = fServer.Connect())
            {
                // Before login, calls are refused with SessionNotFoundException; a wrong password
                // throws OlympiaException and leaves the client still logged out, which the next
                // line checks.
                Assert.Throws<SessionNotFoundException>(() => client.Olympia.GetSessionCount(null));
                Assert.Throws<OlympiaException>(() => client.Olympia.Login(OlympiaServer.User, "wrong"));
                Assert.Throws<SessionNotFoundException>(() => client.Olympia.GetSessionCount(null));

                client.Olympia.Login(OlympiaServer.User, OlympiaServer.Password);
                // Only ">= 0" because other tests' sessions may exist on the shared server.
                Assert.True(client.Olympia.GetSessionCount(null) >= 0);

                client.Olympia.Logout();
                // After logout even a well-formed id is refused, which shows the refusal comes
                // from the missing login.
                Assert.Throws<SessionNotFoundException>(() => client.Olympia.CheckSession(NewId()));
            }
        }

        [Fact]
        public void ConfigurationCallsAnswerTheFixedValues()
        {
            using (OlympiaServer.Client client = LoggedIn())
            {
                OlympiaSessionManagerConfiguration configuration = client.Olympia.ReadConfiguration();
                // The expected values are fixed: MaxSessions -1 and both durations int.MaxValue.
                Assert.Equal(new[] { -1, int.MaxValue, int.MaxValue },
                    new[] { configuration.MaxSessions, configuration.SessionDuration, configuration.MessageDuration });
                configuration.MaxSessions = 5;
                // The update and SetTimeout(10) are accepted without error but change nothing: the
                // reads that follow still return the fixed values.
                client.Olympia.UpdateConfiguration(configuration);
                client.Olympia.SetTimeout(10);
                Assert.Equal(-1, client.Olympia.ReadConfiguration().MaxSessions);
                Assert.Equal(int.MaxValue, client.Olympia.GetTimeout());
            }
        }

        [Fact]
        public void SessionsAreCreatedReadUpdatedCountedListedAndDeleted()
        {
            using (OlympiaServer.Client client = LoggedIn())
            {
                IOlympia olympia = client.Olympia;
                string application = NewId(), first = NewId(), second = NewId();
                // One second of slack on both sides of the Created check covers clock resolution
                // and the round trip.
                DateTime before = DateTime.UtcNow.AddSeconds(-1);

                Assert.True(olympia.CreateSession(first, application, Data("first data")));
                // A duplicate id returns false and keeps the original data, which the ReadSession
                // check below confirms as "first data".
                Assert.False(olympia.CreateSession(first, application, Data("again")));
                // ids are accepted in any Guid format and stored in one form
                Assert.True(olympia.CreateSession(new Guid(second).ToString("B").ToUpperInvariant(), application, Data("second data")));

                OlympiaUserSession session = olympia.ReadSession(first);
                Assert.Equal("first data", Text(session.Data));
                Assert.Equal(first, session.SessionID);
                Assert.InRange(session.Created, before, DateTime.UtcNow.AddSeconds(1));
                // An unknown but valid id gives null, a false CheckSession shows the same, and
                // only a string that is not a GUID throws ServerException.
                Assert.Null(olympia.ReadSession(NewId()));
                Assert.True(olympia.CheckSession(second));
                Assert.False(olympia.CheckSession(NewId()));
                Assert.Throws<ServerException>(() => olympia.CheckSession("no guid"));

                olympia.UpdateSession(first, Data("changed"));
                Assert.Equal("changed", Text(olympia.ReadSession(first).Data));

                Assert.Equal(2, olympia.GetSessionCount(application));
                // An empty application name counts every session on the server, so at least these
                // two.
                Assert.True(olympia.GetSessionCount("") >= 2);
                // Both sides are sorted, so list order doesn't matter; the second session, created
                // with a braced uppercase id, comes back as the same Guid.
                Assert.Equal(new[] { new Guid(first), new Guid(second) }.OrderBy(id => id), olympia.GetAllSessions(application).OrderBy(id => id));

                Assert.True(olympia.DeleteSession(first));
                Assert.False(olympia.CheckSession(first));
                Assert.Equal(1, olympia.GetSessionCount(application));

                olympia.ClearSessions(application);
                Assert.Equal(0, olympia.GetSessionCount(application));
                Assert.Empty(olympia.GetAllSessions(application));
            }
        }

        [Fact]
        public void BroadcastMessageIsFetchedOnceAsCountedBlob()
        {
            using (OlympiaServer.Client client = LoggedIn())
            {
                IOlympia olympia = client.Olympia;
                string application = NewId(), first = NewId(), second = NewId();
                olympia.CreateSession(first, application, Data("1"));
                olympia.CreateSession(second, application, Data("2"));

                // StoreMessage takes no targets, and the test expects the other session of the
                // application to receive both messages.
                olympia.StoreMessage(first, Data("to all"));
                olympia.StoreMessage(first, Data("again to all"));

                Assert.Equal(2, olympia.GetMessages(second, out Binary blob));
                // The blob is an Int32 count followed, per message, by an Int32 length and that
                // many bytes. For example "to all" is read as length 6 and then 6 bytes, and
                // BinaryReader reads the integers little-endian.
                BinaryReader reader = new BinaryReader(new MemoryStream(blob.ToArray()));
                Assert.Equal(2, reader.ReadInt32());
                Assert.Equal("to all", Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));
                Assert.Equal("again to all", Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));

                // A second fetch finds nothing, because messages are handed out once, and the blob
                // is only a zero count: four zero bytes.
                Assert.Equal(0, olympia.GetMessages(second, out blob));
                Assert.Equal(new byte[4], blob.ToArray());
                olympia.ClearSessions(application);
            }
        }

        [Fact]
        public void TargetedMessageStaysUntilRemoved()
        {
            using (OlympiaServer.Client client = LoggedIn())
            {
                IOlympia olympia = client.Olympia;
                string application = NewId(), first = NewId(), second = NewId();
                olympia.CreateSession(first, application, Data("1"));
                olympia.CreateSession(second, application, Data("2"));

                // The message is targeted at the second session only.
                olympia.StoreMessageEx(first, new[] { new Guid(second) }, Data("for second"));

                // The sender's own session receives nothing.
                olympia.GetMessagesEx(first, out Guid[] ids, out Binary[] data);
                Assert.Empty(ids);
                Assert.Empty(data);
                // Fetching twice returns the message both times, so targeted messages are not
                // consumed by reading; the uppercase id is accepted as well.
                for (int i = 0; i < 2; i++)
                {
                    olympia.GetMessagesEx(second.ToUpperInvariant(), out ids, out data);
                    Assert.Single(ids);
                    Assert.Equal("for second", Text(data.Single()));
                }

                // Removes by the ids from the last fetch and passes the braced form of the session
                // id; after that, nothing is left.
                olympia.RemoveEventMessage(new Guid(second).ToString("B"), ids);
                olympia.GetMessagesEx(second, out ids, out data);
                Assert.Empty(ids);
                olympia.ClearSessions(application);
            }
        }

        [Fact]
        public void ActiveEventsReplayStoredMessagesAndPushNewOnes()
        {
            // Two clients: the listener registers the handler and active events, and the sender
            // stores messages.
            using (OlympiaServer.Client listener = LoggedIn())
            using (OlympiaServer.Client sender = LoggedIn())
            {
                OlympiaEvents events = new OlympiaEvents();
                // The handler is registered before RegisterActiveEvents so the replay of stored
                // messages cannot arrive with nobody listening.
                listener.Receiver.RegisterEventHandler(events, typeof(IOlympiaEvents));
                string application = NewId(), quiet = NewId(), waiting = NewId();
                sender.Olympia.CreateSession(quiet, application, Data("1"));
                sender.Olympia.CreateSession(waiting, application, Data("2"));
                sender.Olympia.StoreMessageEx(quiet, new[] { new Guid(waiting) }, Data("stored before"));

                // the session without stored events comes first: the one after it still gets its replay
                listener.Olympia.RegisterActiveEvents(new[] { new Guid(quiet), new Guid(waiting) });
                Assert.True(events.Received.TryTake(out Tuple<Guid[], string, string> replayed, 30000));
                Assert.Equal(new[] { new Guid(waiting) }, replayed.Item1);
                Assert.Equal("stored before", replayed.Item3);
                // The event id is only checked to begin with "{", its braced form.
                Assert.StartsWith("{", replayed.Item2);

                // Once registered, a new targeted message is pushed without any fetch.
                sender.Olympia.StoreMessageEx(waiting, new[] { new Guid(quiet) }, Data("pushed"));
                Assert.True(events.Received.TryTake(out Tuple<Guid[], string, string> pushed, 30000));
                Assert.Equal(new[] { new Guid(quiet) }, pushed.Item1);
                Assert.Equal("pushed", pushed.Item3);

                listener.Olympia.UnregisterActiveEvents(new[] { new Guid(quiet), new Guid(waiting) });
                sender.Olympia.StoreMessageEx(waiting, new[] { new Guid(quiet) }, Data("not pushed"));
                // After unregistering, nothing arrives within 1.5 s, while the message is still
                // stored.
                Assert.False(events.Received.TryTake(out pushed, 1500));
                // still stored for fetching
                sender.Olympia.GetMessagesEx(quiet, out Guid[] ids, out Binary[] data);
                Assert.Contains("not pushed", data.Select(Text));
                // Removes this test's sessions from the shared server.
                sender.Olympia.ClearSessions(application);
            }
        }
    }

    /// <summary>Session expiry against a server whose sessions time out after 2 s.</summary>
    public class OlympiaExpiryTests : IClassFixture<ShortTimeoutServer>
    {
        readonly ShortTimeoutServer fServer;

        public OlympiaExpiryTests(ShortTimeoutServer aServer)
        {
            fServer = aServer;
        }

        /// <summary>
        /// SessionsExpired runs on the receiver's thread and queues each batch of expired ids for
        /// the test thread.
        /// </summary>
        class SessionEvents : IOlympiaSessionManagerEvents
        {
            public readonly BlockingCollection<Guid[]> Expired = new BlockingCollection<Guid[]>();

            public void SessionsExpired(Guid[] aExpiredSessionIDs)
            {
                Expired.Add(aExpiredSessionIDs);
            }
        }

        [Fact]
        public void IdleSessionsExpireAndTheirApplicationsManagersAreTold()
        {
            using (OlympiaServer.Client client = fServer.Connect())
            {
                SessionEvents events = new SessionEvents();
                // The handler is registered before login and before RegisterForSessionEvents so no
                // expiry notification can be missed.
                client.Receiver.RegisterEventHandler(events, typeof(IOlympiaSessionManagerEvents));
                IOlympia olympia = client.Olympia;
                olympia.Login(OlympiaServer.User, OlympiaServer.Password);
                string application = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
                Guid first = Guid.NewGuid(), second = Guid.NewGuid(), elsewhere = Guid.NewGuid();
                // Only the application is registered, so the session created under the other
                // application must not be reported; the exact comparison below checks this.
                olympia.RegisterForSessionEvents(application);
                olympia.CreateSession(first.ToString(), application, new Binary(new byte[] { 1 }));
                olympia.CreateSession(second.ToString(), application, new Binary(new byte[] { 2 }));
                olympia.CreateSession(elsewhere.ToString(), other, new Binary(new byte[] { 3 }));

                // one cleanup may catch one session and the next the other
                List<Guid> expired = new List<Guid>();
                // The loop stops once both ids are seen or when 30 s pass with no new batch. For
                // example, a batch of [first] and then one of [second] makes two takes.
                while (expired.Count < 2 && events.Expired.TryTake(out Guid[] ids, 30000))
                    expired.AddRange(ids);
                Assert.Equal(new[] { first, second }.OrderBy(id => id), expired.OrderBy(id => id));

                // a later cleanup deletes them, and the other application's session too (this server's only sessions)
                DateTime deadline = DateTime.UtcNow.AddSeconds(30);
                // Polls every 200 ms for up to 30 s until the server counts no sessions in any
                // application.
                while (olympia.GetSessionCount("") > 0 && DateTime.UtcNow < deadline)
                    System.Threading.Thread.Sleep(200);
                Assert.False(olympia.CheckSession(first.ToString()));
                Assert.False(olympia.CheckSession(elsewhere.ToString()));
                // After deletion, no further notification arrives within 1.5 s, so each expiry is
                // reported once.
                Assert.False(events.Expired.TryTake(out Guid[] again, 1500));
            }
        }
    }
}
