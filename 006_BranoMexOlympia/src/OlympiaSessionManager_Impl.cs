/*
 * Exposes the Olympia session store as a remote service by forwarding each call to the shared
 * OlympiaEngine singleton fetched in the constructor. Every interface method first runs
 * CheckAuthentication. Most then normalize their GUID string arguments through
 * ClearGuidParameterValue, so the engine receives canonical GUID text. Creating a session
 * registers it for events under this service's own SessionID, and deleting a session unregisters
 * it. Configuration and timeout calls report fixed values and ignore updates.
 */
namespace BranoMex.Olympia
{
	using System;
	using System.Linq;
	using System.Runtime.InteropServices;

	using BranoMex.SDK.Server;
	using BranoMex.SDK;
	using BranoMex.SDK.Types;
	using BranoMex.SDK.Server.ClassFactories;

	[StandardClassFactory]
	[Service(Name = "OlympiaSessionManager", InvokerClass = typeof(BranoMex.Olympia.OlympiaSessionManager_Invoker), ActivatorClass = typeof(BranoMex.Olympia.OlympiaSessionManager_Activator))]
	public class OlympiaSessionManager : Service, IOlympiaSessionManager
	{
		// Olympia singleton
		OlympiaEngine fOlympiaEngine;
		
		private void InitializeComponent()
		{
		}
        protected override void Dispose(bool disposing)
        {
			if (disposing)
			{
				if (components != null)	components.Dispose();
			}
            base.Dispose(disposing);
        }		

		/// <summary>
		/// When the engine requires authentication, any value under the "Authenticated" key of this
		/// service's Session passes, and its absence raises SessionNotFoundException before any
		/// parameter is examined.
		/// </summary>
		protected void CheckAuthentication()
		{
			if(!fOlympiaEngine.IsAuthenticationRequired)
				return;

			// If service authentication is enabled check authentication credentials
			if (Session["Authenticated"] == null)
				throw new BranoMex.SDK.Exceptions.SessionNotFoundException();
		}

		private System.ComponentModel.Container components = null;

		public OlympiaSessionManager()
		{
			// Assigned before anything else because every method, starting with
			// CheckAuthentication, dereferences fOlympiaEngine.
			fOlympiaEngine = OlympiaEngine.Instance;
			InitializeComponent();
		}

		//IOlympiaSessionManager
		public OlympiaSessionManagerConfiguration ReadConfiguration()
		{
			CheckAuthentication();
			
			OlympiaSessionManagerConfiguration config = new OlympiaSessionManagerConfiguration();
			
			// currently this is not configurable
			config.MaxSessions = -1; 
			config.SessionDuration = Int32.MaxValue; // infinite
			config.MessageDuration = Int32.MaxValue; // infinite
			
			return config;
		}

		public void UpdateConfiguration(OlympiaSessionManagerConfiguration configuration)
		{
			CheckAuthentication();
			
			// currently this is not configurable
		}

		public bool CheckSession(string sessionId)
		{
			CheckAuthentication();
			
			// A malformed or empty id throws ArgumentOutOfRangeException rather than returning
			// false.
			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
			
			return fOlympiaEngine.SessionExists( sessionId );			
		}

		public bool CreateSession(string sessionId, string applicationId, Binary sessionData)
		{
			CheckAuthentication();
			
			// Both ids are normalized outside the try block, so a malformed id throws instead of
			// yielding false, and the later new Guid(sessionId) parses normalized text.
			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
			applicationId = applicationId.ClearGuidParameterValue( "Application Id", false );
			
			try
			{
				// Any exception from the engine becomes a false result, and the event registration
				// below is then skipped.
				fOlympiaEngine.CreateSession(sessionId, applicationId, sessionData);
			}
			catch(Exception)
			{
				return false;
			}

			// register the session to receive events
			fOlympiaEngine.RegisterEvents(SessionID, new Guid[] {new Guid(sessionId)}, false);
				
			return true;		
		}

		public OlympiaUserSession ReadSession(string sessionId)
		{
			CheckAuthentication();

			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
			
			DateTime created, lastAccessed;
			Binary sessionData;
			
			fOlympiaEngine.ReadSession(sessionId, out created, out lastAccessed, out sessionData);
			
			// The session counts as unknown only when both hold, so a session with null data but a
			// real creation time is still returned.
			if (sessionData == null && created == DateTime.MinValue)
				return null;
			
			OlympiaUserSession userSession = new OlympiaUserSession();
			userSession.SessionID = sessionId;
			userSession.Created = created;
			userSession.Data = sessionData;
			userSession.LastAccessed = lastAccessed;
			
			return userSession;
		}

		public void UpdateSession(string sessionId, Binary sessionData)
		{
			CheckAuthentication();
			
			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
			fOlympiaEngine.UpdateSession(sessionId, sessionData);
		}

		public bool DeleteSession(string sessionId)
		{
			CheckAuthentication();
			
			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
				
			// The result is true whenever both engine calls return; failure surfaces only as a
			// thrown exception.
			fOlympiaEngine.DeleteSession(sessionId);

			// unregister the session from receiving events
			fOlympiaEngine.UnregisterEvents(new Guid[] {new Guid(sessionId)}, false);

			return true;
		}

		public void ClearSessions(string applicationId)
		{
			CheckAuthentication();
			
			applicationId = applicationId.ClearGuidParameterValue( "Application Id", false );
			
			fOlympiaEngine.ClearSessions(applicationId);
		}

		public Int32 GetSessionCount(string applicationId)
		{
			CheckAuthentication();
			
			// Only null or empty text reaches the all-sessions count; other text must parse as a
			// non-empty GUID or the call throws.
			if (String.IsNullOrEmpty(applicationId))
				// return all sessions count
				return fOlympiaEngine.GetSessionCount();
			else
			{
				// get applicationId sessions count
				applicationId = applicationId.ClearGuidParameterValue( "Application Id", false );
				return fOlympiaEngine.GetSessionCount(applicationId);
			}			
		}

		public Guid[] GetAllSessions(string applicationId)
		{
			CheckAuthentication();
			
			applicationId = applicationId.ClearGuidParameterValue( "Application Id", false );
			
			return fOlympiaEngine.GetAllSessions(applicationId);
		}

		public void StoreMessage(string sourceId, Binary message)
		{
			CheckAuthentication();
			
			// allowEmptyGuid is true here, so an unparseable source id is broadcast as the empty
			// GUID's text instead of being rejected.
			fOlympiaEngine.BroadcastEvent( sourceId.ClearGuidParameterValue( "Event Source Id", true ), message );
		}

		public Int32 GetMessages(string sessionId, out Binary messages)
		{
			CheckAuthentication();

			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
						
			return fOlympiaEngine.GetOldStyleEvents(sessionId, out messages);
		}

		public Int32 GetTimeout()
		{
			CheckAuthentication();
			
			// currently this is not configurable
			return Int32.MaxValue; // infinite
		}

		public void SetTimeout(Int32 value)
		{
			CheckAuthentication();
			
			// currently this is not configurable
		}
		
		public void RegisterForSessionEvents(string applicationId)
		{
			CheckAuthentication();
			
			// Unlike the other methods, applicationId is parsed directly, so malformed text throws
			// FormatException, null throws ArgumentNullException, and the empty GUID is accepted.
			fOlympiaEngine.RegisterSessionManagerEvents(SessionID, new Guid(applicationId));
		}
	}
	
	public static class __Extensions
	{
		/// <summary>
		/// Any parse failure, including null, is swallowed and leaves guid at Guid.Empty. A braced
		/// uppercase id comes back unbraced and lowercase, because the result is Guid.ToString().
		/// The exception's ParamName is "sessionId" for every caller, and parameterName appears
		/// only in the message.
		/// </summary>
		public static string ClearGuidParameterValue( this string self, string parameterName, bool allowEmptyGuid )
		{
			var guid = Guid.Empty;
			try
			{
				guid = new Guid( self );
			}
			catch ( Exception )
			{
			}
			if ( !allowEmptyGuid && guid == Guid.Empty )
				throw new ArgumentOutOfRangeException( "sessionId", String.Format( "Incorrect {0} parameter value: {1}", parameterName, self ?? "<< no value >>" ) );
			return guid.ToString();

		}

	}
}
