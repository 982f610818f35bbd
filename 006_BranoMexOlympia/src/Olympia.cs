namespace BranoMex.Olympia
{
	using System;
	using System.Collections.Generic;

	using BranoMex.SDK.Server;
	using BranoMex.SDK.Types;
	using BranoMex.SDK.Server.ClassFactories;

	/// <summary>
	/// Service object for the Olympia interface: the session-manager operations plus targeted
	/// messages, active events and login. All state lives in the shared engine.
	/// </summary>
	[StandardClassFactory]
	[Service(Name = "Olympia", InvokerClass = typeof(BranoMex.Olympia.Olympia_Invoker), ActivatorClass = typeof(BranoMex.Olympia.Olympia_Activator))]
	public class Olympia : OlympiaSessionManager, IOlympia
	{
		public void StoreMessageEx(string sourceId, Guid[] destinationIds, Binary data)
		{
			CheckAuthentication();

			OlympiaEngine.Instance.SendEvent(sourceId.ClearGuidParameterValue( "Event Source Id", true ), destinationIds, data);
		}

		public void RemoveEventMessage(string sessionId, Guid[] eventIds)
		{
			CheckAuthentication();

			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );
			OlympiaEngine.Instance.DeleteEvents(sessionId, eventIds);
		}

		public void GetMessagesEx(string sessionId, out Guid[] eventIds, out Binary[] eventData)
		{
			CheckAuthentication();

			sessionId = sessionId.ClearGuidParameterValue( "Session Id", false );

			// The events stay stored until the client removes them with RemoveEventMessage.
			List<KeyValuePair<Guid, Binary>> events = OlympiaEngine.Instance.GetActiveEvents(sessionId);
			int count = events?.Count ?? 0;
			eventIds = new Guid[count];
			eventData = new Binary[count];
			for (int i = 0; i < count; i++)
			{
				eventIds[i] = events[i].Key;
				eventData[i] = events[i].Value;
			}
		}

		public void RegisterActiveEvents(Guid[] sessionIds)
		{
			CheckAuthentication();

			OlympiaEngine.Instance.RegisterEvents(SessionID, sessionIds, true);
		}

		public void UnregisterActiveEvents(Guid[] sessionIds)
		{
			CheckAuthentication();

			OlympiaEngine.Instance.UnregisterEvents(sessionIds, true);
		}

		public void Login(string userName, string password)
		{
			OlympiaEngine engine = OlympiaEngine.Instance;
			if (engine.IsAuthenticationRequired && !engine.Authenticate(userName, password))
				throw new OlympiaException("Invalid user name or password");

			Session["Authenticated"] = true;
			// subscribe the calling server to the Olympia and session manager events
			engine.RegisterServer(SessionID);
		}

		public void Logout()
		{
			OlympiaEngine.Instance.UnregisterServer(SessionID);
			Session["Authenticated"] = null;
		}
	}
}
