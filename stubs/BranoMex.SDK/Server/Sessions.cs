// Stand-in for the remoting SDK's session managers (BranoMex.SDK.Server): per-client value stores.
using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server
{
    public interface ISession
    {
        object this[string aName] { get; set; }
    }

    public abstract class SessionManager
    {
        static SessionManager fGlobalSessionManager;

        /// <summary>The first session manager created; the server channel gives each service its session from it.</summary>
        public static SessionManager GlobalSessionManager
        {
            get
            {
                lock (typeof(SessionManager))
                    return fGlobalSessionManager ?? new MemorySessionManager();
            }
        }

        protected SessionManager()
        {
            lock (typeof(SessionManager))
            {
                if (fGlobalSessionManager == null)
                    fGlobalSessionManager = this;
            }
        }

        /// <summary>The session of the given client, created when it has none.</summary>
        public abstract ISession GetSession(Guid aSessionID);
    }

    public class MemorySessionManager : SessionManager
    {
        class MemorySession : ISession
        {
            readonly Dictionary<string, object> fValues = new Dictionary<string, object>();

            public object this[string aName]
            {
                get { lock (fValues) return fValues.TryGetValue(aName, out object value) ? value : null; }
                set { lock (fValues) fValues[aName] = value; }
            }
        }

        readonly Dictionary<Guid, MemorySession> fSessions = new Dictionary<Guid, MemorySession>();

        /// <summary>Idle seconds after which a session is dropped; its only caller sets int.MaxValue (never), so sessions are kept.</summary>
        public int Timeout { get; set; }

        public override ISession GetSession(Guid aSessionID)
        {
            lock (fSessions)
            {
                if (!fSessions.TryGetValue(aSessionID, out MemorySession session))
                    fSessions.Add(aSessionID, session = new MemorySession());
                return session;
            }
        }
    }
}
