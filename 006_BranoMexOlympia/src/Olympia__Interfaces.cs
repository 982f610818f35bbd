/*
 * Declares the remoting contracts for the Olympia session service and its events.
 * IOlympiaSessionManager holds the session, message, timeout and configuration operations that
 * OlympiaSessionManager implements, and IOlympia extends it with targeted messaging, active-event
 * registration and login. Each synchronous interface has an _Async twin that splits every call
 * into a Begin method, which takes the inputs plus a callback and user state, and an End method,
 * which returns the result and any out values. Each event-sink interface is tied by its attribute
 * to an invoker class.
 */
namespace BranoMex.Olympia
{
	using System;
	
	using BranoMex.SDK;
	using BranoMex.SDK.Exceptions;
	using BranoMex.SDK.Types;
	using BranoMex.SDK.Reflection;
	using BranoMex.SDK.Client;
	using BranoMex.SDK.Server;
	

	


	#region IOlympia

	/// <summary>
	/// Inherits every session-manager operation, so an implementation must provide both sets;
	/// StoreMessageEx differs from StoreMessage by taking an explicit array of destination session
	/// ids.
	/// </summary>
	public interface IOlympia : IOlympiaSessionManager
	{
		void StoreMessageEx(String SourceSessionID, System.Guid[] DestinationSessionIDs, Binary Data);
		void RemoveEventMessage(String SessionID, System.Guid[] EventID);
		void GetMessagesEx(String SessionID, out System.Guid[] EventIDs, out Binary[] EventData);
		void RegisterActiveEvents(System.Guid[] SessionIDs);
		void UnregisterActiveEvents(System.Guid[] SessionIDs);
		void Login(String UserName, String Password);
		void Logout();
	}
	#endregion


	#region IOlympia_Async

	/// <summary>
	/// Extends IOlympiaSessionManager_Async in the same way IOlympia extends
	/// IOlympiaSessionManager, so one async interface reaches both operation sets.
	/// </summary>
	public interface IOlympia_Async : IOlympiaSessionManager_Async
	{

		IAsyncResult BeginStoreMessageEx(String SourceSessionID, System.Guid[] DestinationSessionIDs, Binary Data, AsyncCallback __Callback, object __UserData);
		void EndStoreMessageEx(IAsyncResult __AsyncResult);
		
		IAsyncResult BeginRemoveEventMessage(String SessionID, System.Guid[] EventID, AsyncCallback __Callback, object __UserData);
		void EndRemoveEventMessage(IAsyncResult __AsyncResult);
		
		IAsyncResult BeginGetMessagesEx(String SessionID, AsyncCallback __Callback, object __UserData);
		/// <summary>
		/// The out values of GetMessagesEx move to the End method because they exist only once the
		/// call completes, which is why BeginGetMessagesEx takes just the session id.
		/// </summary>
		void EndGetMessagesEx(IAsyncResult __AsyncResult, out System.Guid[] EventIDs, out Binary[] EventData);
		
		IAsyncResult BeginRegisterActiveEvents(System.Guid[] SessionIDs, AsyncCallback __Callback, object __UserData);
		void EndRegisterActiveEvents(IAsyncResult __AsyncResult);
		
		IAsyncResult BeginUnregisterActiveEvents(System.Guid[] SessionIDs, AsyncCallback __Callback, object __UserData);
		void EndUnregisterActiveEvents(IAsyncResult __AsyncResult);
		
		IAsyncResult BeginLogin(String UserName, String Password, AsyncCallback __Callback, object __UserData);
		void EndLogin(IAsyncResult __AsyncResult);
		
		IAsyncResult BeginLogout(AsyncCallback __Callback, object __UserData);
		void EndLogout(IAsyncResult __AsyncResult);
	}
	#endregion



	#region IOlympiaEvents

	/// <summary>
	/// The attribute links this sink to OlympiaEvents_EventSinkInvoker, the class named for
	/// dispatching its calls.
	/// </summary>
	[EventSink(Name="OlympiaEvents", InvokerClass = typeof(global::BranoMex.Olympia.OlympiaEvents_EventSinkInvoker))]
	public interface IOlympiaEvents : IROEventSink
	{
		/// <summary>
		/// EventID is a String here, whereas GetMessagesEx and RemoveEventMessage handle event ids
		/// as Guid values.
		/// </summary>
		void HaveMessage(System.Guid[] Targets, String EventID, Binary Data);
	}

	#endregion



	#region IOlympiaSessionManager

	public interface IOlympiaSessionManager : IROService
	{
		OlympiaSessionManagerConfiguration ReadConfiguration();
		void UpdateConfiguration(OlympiaSessionManagerConfiguration Configuration);
		/// <summary>
		/// In OlympiaSessionManager both ids must parse as non-empty GUIDs or an exception is
		/// thrown, so false means the engine itself failed to create the session.
		/// </summary>
		bool CreateSession(String SessionID, String ApplicationID, Binary SessionData);
		/// <summary>
		/// OlympiaSessionManager returns null when the engine reports neither data nor a creation
		/// time.
		/// </summary>
		OlympiaUserSession ReadSession(String SessionID);
		bool CheckSession(String SessionID);
		void UpdateSession(String SessionID, Binary SessionData);
		bool DeleteSession(String SessionID);
		void ClearSessions(String ApplicationID);
		/// <summary>
		/// In OlympiaSessionManager a null or empty ApplicationID counts the sessions of all
		/// applications.
		/// </summary>
		Int32 GetSessionCount(String ApplicationID);
		System.Guid[] GetAllSessions(String ApplicationID);
		void StoreMessage(String SourceSessionID, Binary MessageData);
		/// <summary>
		/// The Int32 result is whatever the engine's GetOldStyleEvents returns alongside
		/// MessageData.
		/// </summary>
		Int32 GetMessages(String SessionID, out Binary MessageData);
		/// <summary>
		/// OlympiaSessionManager returns Int32.MaxValue, and its SetTimeout has no effect.
		/// </summary>
		Int32 GetTimeout();
		void SetTimeout(Int32 value);
		void RegisterForSessionEvents(String aApplicationID);
	}
	#endregion

	#region IOlympiaSessionManager_Async

	/// <summary>
	/// The Begin/End pairs follow IOlympiaSessionManager method for method and in the same order,
	/// and each End call takes the IAsyncResult returned by its Begin call.
	/// </summary>
	public interface IOlympiaSessionManager_Async : IROService_Async
	{
		IAsyncResult BeginReadConfiguration(AsyncCallback __Callback, object __UserData);
		OlympiaSessionManagerConfiguration EndReadConfiguration(IAsyncResult __AsyncResult);

		IAsyncResult BeginUpdateConfiguration(OlympiaSessionManagerConfiguration Configuration, AsyncCallback __Callback, object __UserData);
		void EndUpdateConfiguration(IAsyncResult __AsyncResult);

		IAsyncResult BeginCreateSession(String SessionID, String ApplicationID, Binary SessionData, AsyncCallback __Callback, object __UserData);
		bool EndCreateSession(IAsyncResult __AsyncResult);

		IAsyncResult BeginReadSession(String SessionID, AsyncCallback __Callback, object __UserData);
		OlympiaUserSession EndReadSession(IAsyncResult __AsyncResult);

		IAsyncResult BeginCheckSession(String SessionID, AsyncCallback __Callback, object __UserData);
		bool EndCheckSession(IAsyncResult __AsyncResult);

		IAsyncResult BeginUpdateSession(String SessionID, Binary SessionData, AsyncCallback __Callback, object __UserData);
		void EndUpdateSession(IAsyncResult __AsyncResult);

		IAsyncResult BeginDeleteSession(String SessionID, AsyncCallback __Callback, object __UserData);
		bool EndDeleteSession(IAsyncResult __AsyncResult);

		IAsyncResult BeginClearSessions(String ApplicationID, AsyncCallback __Callback, object __UserData);
		void EndClearSessions(IAsyncResult __AsyncResult);

		IAsyncResult BeginGetSessionCount(String ApplicationID, AsyncCallback __Callback, object __UserData);
		Int32 EndGetSessionCount(IAsyncResult __AsyncResult);

		IAsyncResult BeginGetAllSessions(String ApplicationID, AsyncCallback __Callback, object __UserData);
		System.Guid[] EndGetAllSessions(IAsyncResult __AsyncResult);

		IAsyncResult BeginStoreMessage(String SourceSessionID, Binary MessageData, AsyncCallback __Callback, object __UserData);
		void EndStoreMessage(IAsyncResult __AsyncResult);

		IAsyncResult BeginGetMessages(String SessionID, AsyncCallback __Callback, object __UserData);
		Int32 EndGetMessages(IAsyncResult __AsyncResult, out Binary MessageData);

		IAsyncResult BeginGetTimeout(AsyncCallback __Callback, object __UserData);
		Int32 EndGetTimeout(IAsyncResult __AsyncResult);

		IAsyncResult BeginSetTimeout(Int32 value, AsyncCallback __Callback, object __UserData);
		void EndSetTimeout(IAsyncResult __AsyncResult);

		IAsyncResult BeginRegisterForSessionEvents(String aApplicationID, AsyncCallback __Callback, object __UserData);
		void EndRegisterForSessionEvents(IAsyncResult __AsyncResult);
	}
	#endregion



	#region IOlympiaSessionManagerEvents

	[EventSink(Name="OlympiaSessionManagerEvents", InvokerClass = typeof(global::BranoMex.Olympia.OlympiaSessionManagerEvents_EventSinkInvoker))]
	public interface IOlympiaSessionManagerEvents : IROEventSink
	{
		/// <summary>
		/// Delivers the ids of expired sessions as one array per call.
		/// </summary>
		void SessionsExpired(System.Guid[] aExpiredSessionIDs);
	}

	#endregion


}
