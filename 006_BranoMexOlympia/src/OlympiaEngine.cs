/*
 * OlympiaEngine keeps sessions and queued events in a database, and tracks in memory which remote
 * servers and clients are listening for pushed events. The database is reached through a pooled
 * connection manager and a service schema of named commands. Each method that opens its own
 * connection follows one pattern: acquire, begin a transaction (retrying once on a cleared pool),
 * run schema commands or readers, commit, roll back and rethrow on failure, then release in a
 * finally block. SetSchemaAndConnection must run before any database call, because fSchema and the
 * connection definition come only from it. Sending an event stores its rows first and then calls
 * HaveMessage on each registered server whose active clients are affected, while Cleanup deletes
 * stale event users, events and sessions and notifies registered session managers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;
using BranoMex.SDK.Helpers;
using BranoMex.SDK.Server;
using BranoMex.SDK.Types;

namespace BranoMex.Olympia
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class OlympiaEngine
    {
        #region Singleton
        /// <summary>
        /// Throttle window in seconds for UpdateEventUser. A repeat call for the same user within
        /// this many seconds of the last recorded write skips the database. For example, with the
        /// last write at time t, a call at t+30s returns early and a call at t+60s writes again.
        /// </summary>
        private const int EVENT_USER_UPDATE_PERIOD = 60;

        /// <summary>
        /// Set only by the constructor, which throws if it is already set, so at most one engine
        /// exists. The Instance getter relies on the constructor storing itself here.
        /// </summary>
        static OlympiaEngine fInstance;
        static readonly object fInstanceLock = new object();

        public static OlympiaEngine Instance
        {
            get
            {
                // Creating the engine stores it in fInstance through the constructor, so later
                // reads return that same object. The read and the creation are locked together,
                // so two threads that both come first still get one engine.
                lock (fInstanceLock)
                    return fInstance ?? new OlympiaEngine();
            }
        }
        #endregion
        /// <summary>
        /// Lock object guarding fServerGuids and the ActiveClients lists held in its values. Those
        /// lists are shared with snapshots taken in SendEvent and BroadcastEvent, so they are read
        /// under this lock as well.
        /// </summary>
        object fSyncRoot;
        /// <summary>
        /// Pool of database connections. Its size is 1 until SetSchemaAndConnection replaces it
        /// with the caller's pool size.
        /// </summary>
        ConnectionManager fConnectionManager;

        MemorySessionManager fSessionManager;
        MemoryMessageQueueManager fMessageQueue;
        EventSinkManager fEventSink;
        /// <summary>
        /// Uses an OrdinalIgnoreCase comparer, so user names match regardless of case while
        /// passwords are compared exactly in Authenticate.
        /// </summary>
        Dictionary<string, string> fValidLogins; //user -> password
        ServiceSchema fSchema;
        /// <summary>
        /// Holds, per event user id, the UTC time at which UpdateEventUser last wrote that user's
        /// LASTUSE. It only throttles writes, is guarded by locking the dictionary itself, and is
        /// emptied by ExpireEvents.
        /// </summary>
        Dictionary<string, DateTime> fEventUsers; //user -> ttl

        /// <summary>
        /// Maps a server id to the session ids that listen actively through that server.
        /// RegisterEvents fills it, UnregisterEvents prunes the client lists, and SendEvent and
        /// BroadcastEvent read it to route HaveMessage calls.
        /// </summary>
        Dictionary<Guid, ServerRegistrationInfo> fServerGuids; //serverId -> clients
        /// <summary>
        /// Maps a session manager's session id to its application id. ExpireSessions scans it to
        /// find who must hear about expired sessions of an application. It is guarded by locking
        /// the dictionary itself.
        /// </summary>
        Dictionary<Guid, Guid> fActiveSessionManagers; //sessionId -> applicationId
        bool fIsAuthenticationRequired;
        /// <summary>
        /// Both timeouts default to a zero TimeSpan until set. With zero, the cutoff that the
        /// expiry commands receive is simply the current UTC time.
        /// </summary>
        TimeSpan fSessionTimeout;
        TimeSpan fEventTimeout;
        bool fIsConnectionInitialized;

        /// <summary>
        /// Runs a database query on every read, counting sessions of all applications through
        /// GetSessionCount with no filter.
        /// </summary>
        public int SessionCount
        {
            get
            {
                return GetSessionCount();
            }
        }
        /// <summary>
        /// Called once from the constructor. It builds the connection pool, the in-memory session
        /// manager, the message queue and the event sink manager before any schema or connection is
        /// known.
        /// </summary>
        private void InitEngine()
        {
            fConnectionManager = new ConnectionManager();
            fConnectionManager.MaxPoolSize = 1; //allow only one connection at a time

            fSessionManager = new MemorySessionManager();
            fSessionManager.Timeout = int.MaxValue; //never expire

            fMessageQueue = new MemoryMessageQueueManager();

            fEventSink = new EventSinkManager();
            // Event calls made through fEventSink are encoded with this message type.
            fEventSink.Message = new BinMessage();
        }
        #region Connection Management
        /// <summary>
        /// The connection comes from the pool and must be handed back through ReleaseConnection.
        /// Every caller does that in a finally block.
        /// </summary>
        IAbstractConnection AcquireConnection()
        {
            return fConnectionManager.AcquireConnection();
        }

        void ReleaseConnection(IAbstractConnection connection)
        {
            fConnectionManager.ReleaseConnection(connection);
        }

        /// <summary>
        /// Takes the connection by ref because the failure path replaces it. The caller's later
        /// commit, rollback and release then act on the replacement. On the first failure the stale
        /// connection is returned with a false flag, the whole pool is cleared and a fresh
        /// connection is acquired. If the second BeginTransaction also throws, the exception
        /// reaches the caller's catch.
        /// </summary>
        void BeginTransaction(ref IAbstractConnection connection)
        {
            try
            {
                connection.BeginTransaction();
            }
            catch (Exception)
            {
                //sometimes connections can get stale (sql server closing connections due to timeout, etc)
                //so to handle this, close/clear existing connections
                //and try to reopen the connection
                fConnectionManager.ReleaseConnection(connection, false);
                fConnectionManager.ClearPool();
                connection = AcquireConnection();
                connection.BeginTransaction();
            }
        }

        void CommitTransaction(IAbstractConnection connection)
        {
            connection.CommitTransaction();
        }
        void RollbackTransaction(IAbstractConnection connection)
        {
            connection.RollbackTransaction();
        }
        #endregion

        /// <summary>
        /// Runs three deletions in one transaction, so either all of them apply or none do. The
        /// first removes event users whose LASTUSE is older than EventTimeout, and the next two
        /// remove stale per-user event links and events. The in-memory throttle cache is cleared
        /// only after a successful commit.
        /// </summary>
        private void ExpireEvents()
        {
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                fSchema.ExecuteCommand(connection, "DELETEOLDEVENTUSERS",
                                        new[] { "ALASTUSE" },
                                        new object[] { DateTime.UtcNow - EventTimeout });
                fSchema.ExecuteCommand(connection, "DELETEOLDEVENTUSERDATA");
                fSchema.ExecuteCommand(connection, "DELETEOLDEVENTS");

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            // Emptying the cache makes the next UpdateEventUser for any user write to the
            // database. This re-creates rows for users that were just deleted, instead of skipping
            // them for up to EVENT_USER_UPDATE_PERIOD because of a stale entry.
            lock (fEventUsers)
            {
                fEventUsers.Clear();
            }
        }
        /// <summary>
        /// In one transaction, deletes sessions tied to removed event users and marks sessions idle
        /// longer than SessionTimeout as expired. It then reads the expired ids and groups them by
        /// application. After commit, and outside the transaction, it tells each application's
        /// registered session managers which sessions expired.
        /// </summary>
        private void ExpireSessions()
        {
            // Maps an application id to the expired session ids read for it. It stays empty if the
            // read fails or returns no rows.
            Dictionary<Guid, List<Guid>> expiredSessions = new Dictionary<Guid, List<Guid>>();

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                // delete sessions for which the event users where deleted
                fSchema.ExecuteCommand(connection, "DELETEOLDSESSIONS");

                // expire sessions
                fSchema.ExecuteCommand(connection, "EXPIREOLDSESSIONS",
                                                    new[] { "ALASTUSE" },
                                                    new object[] { DateTime.UtcNow - SessionTimeout });

                // check for expired sessions
                try
                {
                    // A new list starts whenever the application id differs from the previous
                    // row's. For example, rows (s1,A), (s2,A), (s3,B) give A->[s1,s2] and B->[s3].
                    // The grouping assumes the reader returns each application's rows
                    // consecutively.
                    Guid lastApplicationID = Guid.Empty;
                    List<Guid> expired = null;
                    IDbCommand cmd;
                    IDataReader reader = fSchema.GetDataReader(
                                                                connection,
                                                                "SESSION_EXPIRED_ID",
                                                                new[] { "ID", "APPLICATIONID" },
                                                                null, null, null,
                                                                out cmd);
                    try
                    {
                        while (reader.Read())
                        {
                            // Both columns are expected as GUID strings. Any exception while
                            // reading ends the loop, and the outer catch below swallows it. The
                            // groups collected so far are still committed and notified.
                            Guid id = new Guid(reader[0] as string);
                            Guid appID = new Guid(reader[1] as string);

                            // Rows with an empty id or an empty application id are skipped and
                            // never notified.
                            if (id == Guid.Empty || appID == Guid.Empty)
                                continue;

                            if (appID != lastApplicationID)
                            {
                                lastApplicationID = appID;
                                expired = new List<Guid>();
                                expiredSessions.Add(lastApplicationID, expired);
                            }
                            expired.Add(id);
                        }
                    }
                    finally
                    {
                        (reader as IDisposable)?.Dispose();
                        // cmd is the command created by GetDataReader through its out parameter.
                        // It is disposed together with the reader.
                        cmd.Dispose();
                    }
                }
                catch (Exception)
                {
                    // do not care if get session expired id does not exist
                }

                // Runs even when the expired-id read failed, so the deletions and expiry marks are
                // kept regardless.
                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            // notify all session managers of affected sessions
            lock (fActiveSessionManagers)
            {
                if (expiredSessions != null)
                {
                    foreach (KeyValuePair<Guid, List<Guid>> sessions in expiredSessions)
                    {
                        Guid applicationId = sessions.Key;

                        //get the session managers registered for this application
                        List<Guid> sessionIDs = new List<Guid>();
                        if (fActiveSessionManagers != null)
                        {
                            // A linear scan of every registration for each application. The
                            // collected keys are the session managers' session ids, which become
                            // the event recipients below.
                            foreach (KeyValuePair<Guid, Guid> val in fActiveSessionManagers)
                            {
                                if (val.Value == applicationId)
                                    sessionIDs.Add(val.Key);
                            }
                        }

                        //skip emtpy notifications
                        if (sessionIDs.Count == 0)
                            continue;

                        //get the session managers' event interface
                        IEventTargets sink = (IEventTargets)new BranoMex.SDK.Server.EventSinks.RecipientListEventTargets(sessionIDs.ToArray());
                        // Obtains a proxy from the global event sink manager that targets only the
                        // collected session manager ids.
                        IOlympiaSessionManagerEvents targets = BranoMex.SDK.Server.EventSinkManager.GlobalEventSinkManager.GetEventSink(Guid.Empty, typeof(IOlympiaSessionManagerEvents), sink) as IOlympiaSessionManagerEvents;

                        //tell clients that the sessions are no longer valid
                        Guid[] array = sessions.Value.ToArray();
                        // Called while fActiveSessionManagers is locked, so register and
                        // unregister calls wait until every notification has been dispatched.
                        targets.SessionsExpired(array);
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes an event user's LASTUSE, which ExpireEvents compares with its cutoff. It runs
        /// on the caller's connection and transaction, so the write commits or rolls back with the
        /// caller's work. The cache entry is set before the write and stays even if the caller
        /// later rolls back.
        /// </summary>
        private void UpdateEventUser(string eventUserID, IAbstractConnection connection)
        {
            //nil UUID -> ignore
            if (eventUserID == "00000000-0000-0000-0000-000000000000")
                return;

            //is it worth updating the event user record?
            DateTime now = DateTime.UtcNow;
            lock (fEventUsers)
            {
                // For a known user, the write is skipped when the last recorded write is under
                // EVENT_USER_UPDATE_PERIOD seconds old. Otherwise the stored time moves to now.
                if (fEventUsers.ContainsKey(eventUserID))
                {
                    //ignore update if workstation user did it recently
                    if (now.Subtract(fEventUsers[eventUserID]).TotalSeconds < EVENT_USER_UPDATE_PERIOD)
                        return;

                    //ok, go on and expire it at a later time
                    fEventUsers[eventUserID] = now;
                }
                else
                {
                    fEventUsers.Add(eventUserID, now);
                }
            }

            int affectedRows;
            // Update-then-insert: zero affected rows means no row exists for this user yet, so an
            // insert follows.
            affectedRows = fSchema.ExecuteCommand(connection, "UPDATEEVENTUSER",
                                                    new[] { "LASTUSE", "USERID" },
                                                    new object[] { now, eventUserID });

            // the user doesn't exist, insert it
            if (affectedRows == 0)
            {
                // Any insert failure is swallowed, so the caller's own work in the same
                // transaction goes on to commit.
                try
                {
                    affectedRows = fSchema.ExecuteCommand(connection, "INSERTEVENTUSER",
                                                            new[] { "LASTUSE", "USERID" },
                                                            new object[] { now, eventUserID });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Protected, so only derived types or the Instance getter can create the engine. It stores
        /// itself in fInstance before building its state, and a second construction throws.
        /// Authentication starts off and the connection starts uninitialized.
        /// </summary>
        protected OlympiaEngine()
        {
            if (fInstance != null)
                throw new Exception("Only one instance allowed of OlympiaEngine");
            fInstance = this;

            fSyncRoot = new object();
            fValidLogins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            fServerGuids = new Dictionary<Guid, ServerRegistrationInfo>();
            fEventUsers = new Dictionary<string, DateTime>();
            fActiveSessionManagers = new Dictionary<Guid, Guid>();

            fIsAuthenticationRequired = false;
            fIsConnectionInitialized = false;
            InitEngine();
        }

        /// <summary>
        /// Replaces every connection definition with the single one given, marked as default, and
        /// sets the pool size. This overrides the size of 1 set in InitEngine. Until this runs,
        /// fSchema is null and database methods cannot work.
        /// </summary>
        public void SetSchemaAndConnection(ServiceSchema schema, ConnectionDefinition connection, int poolSize)
        {
            fSchema = schema;

            connection.Default = true;
            fConnectionManager.ConnectionDefinitions.Clear();
            fConnectionManager.ConnectionDefinitions.Add(connection);
            fConnectionManager.MaxPoolSize = poolSize;

            fIsConnectionInitialized = true;
        }


        /// <summary>
        /// The indexer overwrites the password of an existing user, and a name differing only in
        /// case counts as the same user.
        /// </summary>
        public void RegisterLogin(string username, string password)
        {
            fValidLogins[username] = password;
        }
        /// <summary>
        /// User names match case-insensitively and passwords must match exactly under ordinal
        /// comparison. A null user name makes the dictionary throw ArgumentNullException.
        /// IsAuthenticationRequired is not consulted here.
        /// </summary>
        public bool Authenticate(string username, string password)
        {
            // reject if we dont have this user at all
            if (!fValidLogins.ContainsKey(username))
                return false;

            // we have the user, check if the password matches our records
            return string.Equals(password, fValidLogins[username], StringComparison.Ordinal);
        }

        /// <summary>
        /// Subscribes the server id to both event interfaces. If the global session for that id
        /// already carries an ApplicationID, the session-manager registration is restored. That
        /// value is cast to Guid, so it must have been stored as one.
        /// </summary>
        public void RegisterServer(Guid serverId)
        {
            EventSinkManager.SubscribeClient(serverId, typeof(IOlympiaEvents));
            EventSinkManager.SubscribeClient(serverId, typeof(IOlympiaSessionManagerEvents));

            // if this client has previously registered a SessionManager - re-register that as well
            object appID = SessionManager.GlobalSessionManager.GetSession(serverId)?["ApplicationID"];
            if (appID != null)
                RegisterSessionManagerEvents(serverId, (Guid)appID);
        }

        /// <summary>
        /// Drops the session-manager registration and both event subscriptions. Entries in
        /// fServerGuids are left as they are; UnregisterEvents removes those per session.
        /// </summary>
        public void UnregisterServer(Guid serverId)
        {
            // unregister client from the session manager event list (if set)
            UnregisterSessionManagerEvents(serverId);

            // unregister client from receiving events
            EventSinkManager.UnsubscribeClient(serverId, typeof(IOlympiaEvents));
            EventSinkManager.UnsubscribeClient(serverId, typeof(IOlympiaSessionManagerEvents));
        }

        /// <summary>
        /// Events are expired first, because DELETEOLDSESSIONS removes sessions whose event users
        /// ExpireEvents has just deleted. If ExpireEvents throws, ExpireSessions does not run.
        /// </summary>
        public void Cleanup()
        {
            //housekeeping
            ExpireEvents();
            // expire sessions
            ExpireSessions();
        }

        /// <summary>
        /// Returns true when the filtered reader yields at least one row. The result is read inside
        /// a transaction that is committed even though nothing is written.
        /// </summary>
        public bool SessionExists(string sessionId)
        {
            bool result = false;

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                // The filter is built as an expression tree and passed to the schema as an XML
                // node.
                WhereExpression whereId = new BinaryExpression(new FieldExpression("ID"), new ConstantExpression(sessionId), BinaryOperator.Equal);
                IDbCommand cmd;
                IDataReader reader = fSchema.GetDataReader(connection, "SESSION_ID",
                                                            new[] { "ID" },
                                                            whereId.ToXmlNode(),
                                                            null, null, out cmd);

                try
                {
                    if (reader.Read())
                        result = true;
                }
                finally
                {
                    (reader as IDisposable)?.Dispose();
                    cmd.Dispose();
                }

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }
            return result;
        }

        /// <summary>
        /// A null application id means no filter, so sessions of all applications are counted.
        /// </summary>
        public int GetSessionCount()
        {
            return GetSessionCount(null);
        }

        /// <summary>
        /// Sums the COUNT column over every returned row, so a result split into several rows still
        /// gives one total. A null or empty applicationId counts all sessions.
        /// </summary>
        public int GetSessionCount(string applicationId)
        {
            int count = 0;

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                WhereExpression whereRest = null;
                if (!string.IsNullOrEmpty(applicationId))
                    whereRest = new BinaryExpression(new FieldExpression("APPLICATIONID"), new ConstantExpression(applicationId), BinaryOperator.Equal);

                count = 0;
                IDbCommand cmd;
                IDataReader reader = fSchema.GetDataReader(connection, "SESSIONCOUNT",
                                                            new[] { "COUNT" },
                                                            whereRest == null ? null : whereRest.ToXmlNode(),
                                                            null, null, out cmd);

                try
                {
                    while (reader.Read())
                        count += Convert.ToInt32(reader[0]);
                }
                finally
                {
                    (reader as IDisposable)?.Dispose();
                    cmd.Dispose();
                }

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            return count;
        }

        /// <summary>
        /// Returns the ids of every session of one application, or an empty array when there are
        /// none. It reads through the Schema property, which returns fSchema. Each ID value must be
        /// a GUID string.
        /// </summary>
        public Guid[] GetAllSessions(string applicationId)
        {
            List<Guid> result = new List<Guid>(256);

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                WhereExpression where = new BinaryExpression(new FieldExpression("APPLICATIONID"), new ConstantExpression(applicationId), BinaryOperator.Equal);
                IDbCommand cmd;
                IDataReader reader = Schema.GetDataReader(connection, "SESSION_ID",
                                                            new[] { "ID" },
                                                            where.ToXmlNode(),
                                                            null, null, out cmd);

                try
                {
                    while (reader.Read())
                    {
                        result.Add(new Guid(reader[0] as string));
                    }
                }
                finally
                {
                    (reader as IDisposable)?.Dispose();
                    cmd.Dispose();
                }

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Deletes each session in its own transaction through DeleteSession. If one deletion
        /// fails, the earlier ones stay committed and the exception propagates.
        /// </summary>
        public void ClearSessions(string applicationId)
        {
            Guid[] allSessions = GetAllSessions(applicationId);

            if (allSessions == null) // no sessions
                return;

            for (int i = 0; i < allSessions.Length; i++)
                DeleteSession(allSessions[i].ToString());
        }

        /// <summary>
        /// Inserts the session with both timestamps set to the current UTC time. It also refreshes
        /// the event user named by the same session id in the same transaction, so the session and
        /// its event user row commit together.
        /// </summary>
        public void CreateSession(string sessionId, string applicationId, Binary data)
        {
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                fSchema.ExecuteCommand(connection, "INSERTSESSION",
                                        new[] { "DATA", "ID", "APPLICATIONID", "CREATED", "LASTACCESSED" },
                                        new object[] { data.ToArray(), sessionId, applicationId, DateTime.UtcNow, DateTime.UtcNow });

                UpdateEventUser(sessionId, connection);
                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }
        }
        /// <summary>
        /// All out values keep their defaults (null data, DateTime.MinValue dates) when no row
        /// matches, so a null data value signals a missing session.
        /// </summary>
        public void ReadSession(string sessionId, out DateTime created, out DateTime lastAccessed, out Binary data)
        {
            data = null;
            created = DateTime.MinValue;
            lastAccessed = DateTime.MinValue;

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                WhereExpression whereId = new BinaryExpression(new FieldExpression("ID"), new ConstantExpression(sessionId), BinaryOperator.Equal);
                IDbCommand cmd;
                IDataReader reader = fSchema.GetDataReader(
                                                            connection,
                                                            "SESSION",
                                                            new[] { "ID", "LASTACCESSED", "DATA", "CREATED" },
                                                            whereId.ToXmlNode(),
                                                            null, null,
                                                            out cmd);

                try
                {
                    if (reader.Read())
                    {
                        // Indices follow the requested column order ID, LASTACCESSED, DATA,
                        // CREATED. So [2] is the data, [3] the creation time and [1] the last
                        // access time.
                        data = new Binary(reader[2] as byte[]);
                        created = (DateTime)reader[3];
                        lastAccessed = (DateTime)reader[1];
                    }
                }
                finally
                {
                    (reader as IDisposable)?.Dispose();
                    cmd.Dispose();
                }

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }
        }
        /// <summary>
        /// Writes new data and a fresh LASTACCESSED, and refreshes the event user in the same
        /// transaction. No check is made of how many rows matched.
        /// </summary>
        public void UpdateSession(string sessionId, Binary data)
        {
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                fSchema.ExecuteCommand(connection, "UPDATESESSION",
                                        new[] { "DATA", "ID", "LASTACCESSED" },
                                        new object[] { data.ToArray(), sessionId, DateTime.UtcNow });

                UpdateEventUser(sessionId, connection);
                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }
        }
        /// <summary>
        /// Deletes only the session row, matched through the OLD_ID parameter. Event user rows and
        /// fActiveSessionManagers entries are left untouched.
        /// </summary>
        public void DeleteSession(string sessionId)
        {
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                fSchema.ExecuteCommand(connection, "DELETESESSION",
                                        new[] { "OLD_ID" },
                                        new object[] { sessionId });

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }
        }

        /// <summary>
        /// Stores the event once and links it to each recipient. It then pushes it only to servers
        /// that currently have an affected active client. Recipients with no active server keep the
        /// stored rows and can collect them later through GetActiveEvents, GetOldStyleEvents or
        /// RegisterEvents.
        /// </summary>
        public void SendEvent(string sourceId, Guid[] recipients, Binary data)
        { // notify all recipients
            Guid eventGuid = Guid.NewGuid();
            string eventId = eventGuid.ToString();
            // One GUID serves as the event id in two forms: the default string form is stored in
            // the database, and the braced "B" form is sent with HaveMessage.
            string eventGuidStr = eventGuid.ToString("B");

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                UpdateEventUser(sourceId, connection);
                fSchema.ExecuteCommand(connection, "INSERTEVENTDATA",
                                        new[] { "DATA", "EVENTID", "ORIGIN", "SENT" },
                                        new object[] { data.ToArray(), eventId, sourceId, DateTime.UtcNow });

                for (int i = 0; i < (recipients?.Length ?? 0); i++)
                { // notify as many users as possible
                    fSchema.ExecuteCommand(connection, "INSERTEVENTUSERDATA",
                                            new[] { "EVENTID", "EVENTUSER" },
                                            new object[] { eventId, recipients[i].ToString() });
                }
                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            //broadcast only to affected remoting servers -> not to "me" and avoid copying the list
            List<KeyValuePair<Guid, ServerRegistrationInfo>> registrationInfos = new List<KeyValuePair<Guid, ServerRegistrationInfo>>();
            lock (fSyncRoot)
            {
                registrationInfos.AddRange(fServerGuids);
            }

            for (int i = 0; i < (registrationInfos?.Count ?? 0); i++)
            {
                Guid[] affectedClients;
                lock (fSyncRoot)
                {
                    List<Guid> output = new List<Guid>();
                    IList<Guid> input = registrationInfos[i].Value.ActiveClients;
                    if (input != null)
                    {
                        var en = input.GetEnumerator();
                        if (en != null)
                        {
                            try
                            {
                                while (en.MoveNext())
                                {
                                    Guid id = en.Current;
                                    // A null recipient list matches no client.
                                    int index = recipients == null ? -1 : Array.IndexOf(recipients, id);
                                    if (index != -1)
                                        output.Add(id);
                                }
                            }
                            finally
                            {
                                en.Dispose();
                            }
                        }
                    }
                    affectedClients = output.ToArray();
                }

                // Servers with no affected client get no call at all.
                if (affectedClients.Length > 0)
                {
                    // The proxy targets only this one server, and the call is made outside the
                    // lock.
                    IOlympiaEvents targets =
                        fEventSink.GetEventSink(Guid.Empty, typeof(IOlympiaEvents),
                        new BranoMex.SDK.Server.EventSinks.RecipientListEventTargets(
                            new[] { registrationInfos[i].Key })) as IOlympiaEvents;
                    targets.HaveMessage(affectedClients, eventGuidStr, data);
                }
            }
        }

        /// <summary>
        /// Stores the event once and links it to every event user through a single schema command.
        /// It then pushes it to every registered server with that server's full active client list.
        /// </summary>
        public void BroadcastEvent(string sourceId, Binary data)
        {
            // notify all recipients
            Guid eventGuid = Guid.NewGuid();
            string eventId = eventGuid.ToString();
            string eventGuidStr = eventGuid.ToString("B");

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                UpdateEventUser(sourceId, connection);
                fSchema.ExecuteCommand(connection, "INSERTEVENTDATA",
                                        new[] { "DATA", "EVENTID", "ORIGIN", "SENT" },
                                        new object[] { data.ToArray(), eventId, sourceId, DateTime.UtcNow });

                fSchema.ExecuteCommand(connection, "INSERT_EVENTDATA_FOR_ALL_USERS",
                                        new[] { "EVENTID" },
                                        new object[] { eventId });

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            //broadcast only to affected remoting servers -> not to "me" and avoid copying the list
            List<KeyValuePair<Guid, ServerRegistrationInfo>> registrationInfos = new List<KeyValuePair<Guid, ServerRegistrationInfo>>();
            lock (fSyncRoot)
            {
                registrationInfos.AddRange(fServerGuids);
            }

            for (int i = 0; i < (registrationInfos?.Count ?? 0); i++)
            {
                Guid[] activeClients;
                lock (fSyncRoot)
                {
                    // Each list is copied under fSyncRoot, so later changes by RegisterEvents or
                    // UnregisterEvents do not affect this dispatch.
                    List<Guid> list = new List<Guid>(registrationInfos[i].Value.ActiveClients);
                    activeClients = list.ToArray();
                }

                IOlympiaEvents targets =
                    fEventSink.GetEventSink(Guid.Empty, typeof(IOlympiaEvents),
                    new BranoMex.SDK.Server.EventSinks.RecipientListEventTargets(
                        new[] { registrationInfos[i].Key })) as IOlympiaEvents;
                // Made for every registered server, even when its active client list is empty.
                targets.HaveMessage(activeClients, eventGuidStr, data);
            }
        }

        /// <summary>
        /// Packs all pending events of a session into one Binary: a 4-byte count, then for each
        /// event a 4-byte length followed by its bytes. For example, events of 3 and 5 bytes give 4
        /// + (4+3) + (4+5) = 20 bytes with a count of 2. It returns the count and deletes the
        /// delivered links afterwards.
        /// </summary>
        public int GetOldStyleEvents(string sessionId, out Binary data)
        {
            data = new Binary();
            // placeholder for the events count
            data.WriteByte(0);
            // These four zero bytes reserve the slot that the count overwrites once all rows are
            // read.
            data.WriteByte(0);
            data.WriteByte(0);
            data.WriteByte(0);

            int resultCounter = 0;
            List<Guid> eventIds = new List<Guid>();
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                IDbCommand cmd;
                IDataReader reader = fSchema.GetDataReader(connection, "EVENTSFORUSER",
                                                            new[] { "EVENTID", "ORIGIN", "SENT", "DATA" },
                                                            null, new[] { "EVENTUSER" }, new object[] { sessionId }, out cmd);

                try
                {
                    // read events from database
                    while (reader.Read())
                    {
                        Guid eventId = new Guid(reader[0] as string);
                        var buffer = reader[3] as byte[];

                        // same format as with message queue servers
                        data.Write(BinHelpers.Int32ToBuffer(buffer.Length), 4);
                        data.Write(buffer, buffer.Length);
                        resultCounter++;

                        // mark event as sent and delete after the client confirmed reception
                        eventIds.Add(eventId);
                    }
                }
                finally
                {
                    (reader as IDisposable)?.Dispose();
                    cmd.Dispose();
                }

                byte[] count = BinHelpers.Int32ToBuffer(resultCounter);
                // write counter into the position we initially left empty
                data.Position = 0;
                data.Write(count, 4);

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            // Runs after the read transaction has committed and its connection has been released,
            // in a transaction of its own. If it throws, the packed data is never returned to the
            // caller.
            DeleteEvents(sessionId, eventIds.ToArray());
            return resultCounter;
        }

        /// <summary>
        /// Returns the pending events of one session keyed by event id, or null rather than an
        /// empty list when none are pending. Nothing is deleted here; the links stay until
        /// DeleteEvents is called.
        /// </summary>
        public List<KeyValuePair<Guid, Binary>> GetActiveEvents(string sessionId)
        {
            List<KeyValuePair<Guid, Binary>> result = null;

            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                IDbCommand cmd;
                IDataReader reader = fSchema.GetDataReader(connection, "EVENTSFORUSER",
                                                            new[] { "EVENTID", "ORIGIN", "SENT", "DATA" },
                                                            null, new[] { "EVENTUSER" }, new object[] { sessionId }, out cmd);

                try
                {
                    while (reader.Read())
                    {
                        if (result == null)
                            result = new List<KeyValuePair<Guid, Binary>>();

                        Guid eventId = new Guid(reader[0] as string);
                        Binary eventData = new Binary(reader[3] as byte[]);

                        result.Add(new KeyValuePair<Guid, Binary>(eventId, eventData));
                    }
                }
                finally
                {
                    (reader as IDisposable)?.Dispose();
                    cmd.Dispose();
                }

                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            return result;
        }

        /// <summary>
        /// Removes only this session's link to each event, not the event data rows, which
        /// ExpireEvents clears later. A null or empty array still refreshes the event user.
        /// </summary>
        public void DeleteEvents(string sessionId, Guid[] events)
        {
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                for (int i = 0; i < (events?.Length ?? 0); i++)
                {
                    fSchema.ExecuteCommand(connection, "DELETEEVENTUSERDATA",
                                            new[] { "OLD_EVENTID", "OLD_EVENTUSER" },
                                            new object[] { events[i].ToString(), sessionId });
                }

                // update user list
                UpdateEventUser(sessionId, connection);
                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }
        }

        /// <summary>
        /// Refreshes the event users of all sessions in one transaction. For active listeners, it
        /// adds each session to the server's active client list, without duplicates, and replays
        /// every pending event of each session to that server. Replayed events are not deleted
        /// here.
        /// </summary>
        public void RegisterEvents(Guid serverId, Guid[] sessions, bool activeListener)
        {
            IAbstractConnection connection = AcquireConnection();
            try
            {
                BeginTransaction(ref connection);

                for (int i = 0; i < (sessions?.Length ?? 0); i++)
                {
                    UpdateEventUser(sessions[i].ToString(), connection);
                }
                CommitTransaction(connection);
            }
            catch (Exception)
            {
                RollbackTransaction(connection);
                throw;
            }
            finally
            {
                ReleaseConnection(connection);
            }

            if (!activeListener)
                return;

            //update registration info
            lock (fSyncRoot)
            {
                for (int i = 0; i < (sessions?.Length ?? 0); i++)
                {
                    Guid sessionId = sessions[i];
                    ServerRegistrationInfo sessionInfo;
                    // The server entry is created on the first session, so an empty or null
                    // sessions array adds no entry.
                    if (!fServerGuids.TryGetValue(serverId, out sessionInfo))
                    {
                        sessionInfo = new ServerRegistrationInfo();
                        fServerGuids.Add(serverId, sessionInfo);
                    }

                    if (!sessionInfo.ActiveClients.Contains(sessionId))
                        sessionInfo.ActiveClients.Add(sessionId);
                }
            }

            for (int i = 0; i < (sessions?.Length ?? 0); i++)
            {
                //Check for events
                List<KeyValuePair<Guid, Binary>> events = GetActiveEvents(sessions[i].ToString());
                //If no events, go on with the next session
                if ((events?.Count ?? 0) == 0)
                    continue;

                //Forward all events to new user
                IOlympiaEvents targets =
                    fEventSink.GetEventSink(Guid.Empty, typeof(IOlympiaEvents),
                    new BranoMex.SDK.Server.EventSinks.RecipientListEventTargets(new[] { serverId })) as IOlympiaEvents;
                for (int j = 0; j < events.Count; j++)
                {
                    // The braced "B" form matches the event id format that SendEvent and
                    // BroadcastEvent push.
                    targets.HaveMessage(new[] { sessions[i] }, events[j].Key.ToString("B"), events[j].Value);
                }
            }
        }
        /// <summary>
        /// Unregisters events on RO-Server level (not knowing remote lifecylce)
        /// </summary>
        /// <param name="sessions"></param>
        /// <param name="unregisterActiveEvents"></param>
        public void UnregisterEvents(Guid[] sessions, bool unregisterActiveEvents)
        {            // Remove event users
            // Database rows are removed only when unregisterActiveEvents is false. The in-memory
            // registrations below are removed in both cases.
            if (!unregisterActiveEvents)
            {
                IAbstractConnection connection = AcquireConnection();
                try
                {
                    BeginTransaction(ref connection);

                    for (int i = 0; i < (sessions?.Length ?? 0); i++)
                    {
                        // Deletes the event user row and all of its pending event links, so stored
                        // events for these sessions are dropped too.
                        fSchema.ExecuteCommand(connection, "DELETEEVENTUSER",
                                                new[] { "OLD_USERID" },
                                                new object[] { sessions[i].ToString() });

                        fSchema.ExecuteCommand(connection, "DELETE_USER_EVENTUSERDATA",
                                                new[] { "USERID" },
                                                new object[] { sessions[i].ToString() });
                    }
                    CommitTransaction(connection);
                }
                catch (Exception)
                {
                    RollbackTransaction(connection);
                    throw;
                }
                finally
                {
                    ReleaseConnection(connection);
                }
            }

            // Remove registrations
            lock (fSyncRoot)
            {
                // Each session is removed from every server's list. Removing an absent id changes
                // nothing.
                for (int i = 0; i < (sessions?.Length ?? 0); i++)
                {
                    Guid sessionId = sessions[i];
                    if (fServerGuids != null)
                    {
                        foreach (ServerRegistrationInfo info in fServerGuids.Values)
                        {
                            info.ActiveClients.Remove(sessionId);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Registers session manager events on application level
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="applicationId"></param>
        public void RegisterSessionManagerEvents(Guid sessionId, Guid applicationId)
        {
            // application.GUID == Guid.Empty
            if (applicationId == Guid.Empty || sessionId == Guid.Empty)
                return;

            // Both the map and the session's ApplicationID value are written under this lock.
            // Registering the same session id again replaces its application id. The lock also
            // makes this wait while ExpireSessions is notifying.
            lock (fActiveSessionManagers)
            {
                fActiveSessionManagers[sessionId] = applicationId;
                fSessionManager.GetSession(sessionId)["ApplicationID"] = applicationId;
            }
        }

        /// <summary>
        /// Unregisters session manager events on application level
        /// </summary>
        /// <param name="sessionId"></param>
        public void UnregisterSessionManagerEvents(Guid sessionId)
        {
            // Taking the same lock that ExpireSessions holds while notifying keeps the map from
            // changing during dispatch. An unknown id is ignored.
            lock (fActiveSessionManagers)
            {
                if (fActiveSessionManagers.ContainsKey(sessionId))
                {
                    fActiveSessionManagers.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Null until SetSchemaAndConnection has run.
        /// </summary>
        public ServiceSchema Schema
        {
            get
            {
                return fSchema;
            }
        }

        /// <summary>
        /// Only stored and returned; no method here reads it.
        /// </summary>
        public bool IsAuthenticationRequired
        {
            get
            {
                return fIsAuthenticationRequired;
            }
            set
            {
                fIsAuthenticationRequired = value;
            }
        }

        /// <summary>
        /// ExpireSessions subtracts this from the current UTC time to get the cutoff for
        /// EXPIREOLDSESSIONS.
        /// </summary>
        public TimeSpan SessionTimeout
        {
            get
            {
                return fSessionTimeout;
            }
            set
            {
                fSessionTimeout = value;
            }
        }

        /// <summary>
        /// ExpireEvents subtracts this from the current UTC time to get the cutoff for
        /// DELETEOLDEVENTUSERS.
        /// </summary>
        public TimeSpan EventTimeout
        {
            get
            {
                return fEventTimeout;
            }
            set
            {
                fEventTimeout = value;
            }
        }

        /// <summary>
        /// Returns the connection manager's default connection name, which is the definition set
        /// through SetSchemaAndConnection.
        /// </summary>
        public string ConnectionName
        {
            get
            {
                return fConnectionManager.DefaultConnectionName;
            }
        }

        /// <summary>
        /// Set to true by SetSchemaAndConnection and writable from outside. The database methods do
        /// not check it.
        /// </summary>
        public bool IsConnectionInitialized
        {
            get
            {
                return fIsConnectionInitialized;
            }
            set
            {
                fIsConnectionInitialized = value;
            }
        }
    }
}
