/*
 * Server-side plumbing for the Olympia remote service: invoker classes turn request messages into
 * calls on IOlympiaSessionManager or IOlympia and write the replies, activators create service and
 * complex-type instances, and two remotable types define how configuration and session records are
 * streamed. Each invoker method reads its named parameters from __Message, calls the service, then
 * calls InitializeResponseMessage on that same message object and writes the results into it.
 * Every method finishes reading before it starts the response, and new methods should keep that
 * order because the reply is built in the object the request was read from. Values that are not
 * plain strings, ints or bools are registered with an ObjectDisposer and released in a finally
 * block. The event proxy at the top serializes HaveMessage calls into event messages and hands
 * them to the server event channel.
 */
using System;
namespace BranoMex.Olympia {
#region "Events"
/// <summary>
/// Turns calls on IOlympiaEvents into outgoing event messages. The base class holds the message,
/// channel and targets passed to the constructor, and the two overrides below supply the interface
/// name and sink type used when each event is built and dispatched.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.Server.EventSinkProxyAttribute(Name="OlympiaEvents", EventSink=typeof(IOlympiaEvents))]
public class OlympiaEvents_EventSinkProxy : BranoMex.SDK.Server.EventSinkProxy, IOlympiaEvents {
    /// <summary>
    /// Written into the header of every event message. It is the same text as the Name in the
    /// EventSinkProxyAttribute above, so both name the sink the same way.
    /// </summary>
    protected override string __GetInterfaceName() {
        return "OlympiaEvents";
    }
    
    
    /// <summary>
    /// Passed to DispatchEvent so the channel gets the sink interface that the event belongs to.
    /// </summary>
    protected override System.Type __GetEventSinkType() {
        return typeof(IOlympiaEvents);
    }
    
    
    /// <summary>
    /// All three arguments go straight to the base class. The proxy keeps no state of its own, and
    /// every event reuses the single __Message it was given here.
    /// </summary>
    public OlympiaEvents_EventSinkProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.Server.IServerEventChannel aServerEventChannel, BranoMex.SDK.Server.IEventTargets aEventTargets) : 
            base(aMessage, aServerEventChannel, aEventTargets) {
    }
    
    
    /// <summary>
    /// Builds one event in a fixed sequence: start the message as an event for interface
    /// OlympiaEvents and member HaveMessage, write the three fields, finalize, then dispatch.
    /// Targets goes out as a Guid array, EventID as an Ansi string and Data as Binary, so a
    /// receiver has to read them with those same kinds and names.
    /// </summary>
    public virtual void HaveMessage(System.Guid[] Targets, string EventID, BranoMex.SDK.Types.Binary Data) {
        this.__Message.InitializeEventMessage(((BranoMex.SDK.IChannel)(this.__ServerEventChannel)), this.__GetInterfaceName(), "HaveMessage");
        this.__Message.Write("Targets", ((object)(Targets)), typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
        this.__Message.WriteAnsiString("EventID", EventID);
        this.__Message.Write("Data", ((object)(Data)), typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
        this.__Message.FinalizeMessage();
        // Targets travels inside the message body, while __EventTargets from the constructor is
        // passed separately to the channel together with the sink type.
        this.__ServerEventChannel.DispatchEvent(this.__Message, this.__GetEventSinkType(), this.__EventTargets);
    }
}
#endregion
#region "Services"
#region "OlympiaSessionManager"
#region "OlympiaSessionManager Invoker"
/// <summary>
/// Has one static entry point per IOlympiaSessionManager operation, and all of them share one
/// signature: the service instance, the request message, the channel info and an out
/// ResponseOptions. Each one casts __Instance to IOlympiaSessionManager, so a service object that
/// does not implement it fails with InvalidCastException before anything is read. Operations that
/// return a value answer with NoEventQueueFlush, and operations that return nothing answer with
/// FlushEventQueue.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.Server.InvokerAttribute()]
public class OlympiaSessionManager_Invoker : BranoMex.SDK.Server.Invoker {
    
    public OlympiaSessionManager_Invoker() {
    }
    
    
    /// <summary>
    /// Takes no parameters, so nothing is read before the call. If ReadConfiguration throws, Result
    /// was never added and the finally block disposes an empty disposer.
    /// </summary>
    public static void Invoke_ReadConfiguration(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        OlympiaSessionManagerConfiguration Result;
        // In every method of this document, the number passed to ObjectDisposer equals the number
        // of Add calls that method makes: one here.
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            Result = ((IOlympiaSessionManager)(__Instance)).ReadConfiguration();
            // Registered right after the call, so the configuration is released in finally once it
            // has been written, and also if writing or finalizing throws.
            Disposer.Add(((object)(Result)));
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "ReadConfigurationResponse");
            __Message.Write("Result", ((object)(Result)), typeof(OlympiaSessionManagerConfiguration), BranoMex.SDK.StreamingFormat.Default);
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// The configuration is read under the name Configuration and registered for disposal before
    /// the service call. That way it is released even when UpdateConfiguration throws. The reply
    /// carries no body.
    /// </summary>
    public static void Invoke_UpdateConfiguration(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            OlympiaSessionManagerConfiguration Configuration = ((OlympiaSessionManagerConfiguration)(__Message.Read("Configuration", typeof(OlympiaSessionManagerConfiguration), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(Configuration)));
            ((IOlympiaSessionManager)(__Instance)).UpdateConfiguration(Configuration);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "UpdateConfigurationResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// Reads SessionID and ApplicationID as Ansi strings and SessionData as Binary, in that order,
    /// and passes all three to CreateSession. The bool result is the only field of the reply. Only
    /// SessionData goes to the disposer, because strings are never added.
    /// </summary>
    public static void Invoke_CreateSession(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        bool Result;
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string SessionID = __Message.ReadAnsiString("SessionID");
            string ApplicationID = __Message.ReadAnsiString("ApplicationID");
            BranoMex.SDK.Types.Binary SessionData = ((BranoMex.SDK.Types.Binary)(__Message.Read("SessionData", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(SessionData)));
            Result = ((IOlympiaSessionManager)(__Instance)).CreateSession(SessionID, ApplicationID, SessionData);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "CreateSessionResponse");
            __Message.WriteBoolean("Result", Result);
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// The OlympiaUserSession is written through the generic Write with its type, so its own
    /// WriteComplex decides the field order. It is disposed only after the reply has been
    /// finalized.
    /// </summary>
    public static void Invoke_ReadSession(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        OlympiaUserSession Result;
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string SessionID = __Message.ReadAnsiString("SessionID");
            Result = ((IOlympiaSessionManager)(__Instance)).ReadSession(SessionID);
            Disposer.Add(((object)(Result)));
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "ReadSessionResponse");
            __Message.Write("Result", ((object)(Result)), typeof(OlympiaUserSession), BranoMex.SDK.StreamingFormat.Default);
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// A string in and a bool out, so there is no disposer and no try/finally. An exception from
    /// CheckSession escapes before InitializeResponseMessage is reached, so no partial response is
    /// started.
    /// </summary>
    public static void Invoke_CheckSession(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        bool Result;
        string SessionID = __Message.ReadAnsiString("SessionID");
        Result = ((IOlympiaSessionManager)(__Instance)).CheckSession(SessionID);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "CheckSessionResponse");
        __Message.WriteBoolean("Result", Result);
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
    }
    
    
    /// <summary>
    /// Same input shape as CreateSession, minus ApplicationID and minus a result. The reply is
    /// empty and asks for the event queue to be flushed.
    /// </summary>
    public static void Invoke_UpdateSession(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string SessionID = __Message.ReadAnsiString("SessionID");
            BranoMex.SDK.Types.Binary SessionData = ((BranoMex.SDK.Types.Binary)(__Message.Read("SessionData", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(SessionData)));
            ((IOlympiaSessionManager)(__Instance)).UpdateSession(SessionID, SessionData);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "UpdateSessionResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// Like CheckSession, this method has no disposer. It returns the service's bool as the only
    /// reply field.
    /// </summary>
    public static void Invoke_DeleteSession(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        bool Result;
        string SessionID = __Message.ReadAnsiString("SessionID");
        Result = ((IOlympiaSessionManager)(__Instance)).DeleteSession(SessionID);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "DeleteSessionResponse");
        __Message.WriteBoolean("Result", Result);
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
    }
    
    
    /// <summary>
    /// Takes only an application ID and returns nothing, so the reply is empty and no disposer is
    /// needed.
    /// </summary>
    public static void Invoke_ClearSessions(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        string ApplicationID = __Message.ReadAnsiString("ApplicationID");
        ((IOlympiaSessionManager)(__Instance)).ClearSessions(ApplicationID);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "ClearSessionsResponse");
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
    }
    
    
    /// <summary>
    /// The count is written with WriteInt32, so it crosses the wire as a 32-bit value under the
    /// name Result.
    /// </summary>
    public static void Invoke_GetSessionCount(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        int Result;
        string ApplicationID = __Message.ReadAnsiString("ApplicationID");
        Result = ((IOlympiaSessionManager)(__Instance)).GetSessionCount(ApplicationID);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "GetSessionCountResponse");
        __Message.WriteInt32("Result", Result);
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
    }
    
    
    /// <summary>
    /// The result is a Guid array. Clients therefore receive session identifiers as Guids here,
    /// while the other operations take SessionID as an Ansi string. The array is registered for
    /// disposal like the other non-simple results.
    /// </summary>
    public static void Invoke_GetAllSessions(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        System.Guid[] Result;
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string ApplicationID = __Message.ReadAnsiString("ApplicationID");
            Result = ((IOlympiaSessionManager)(__Instance)).GetAllSessions(ApplicationID);
            Disposer.Add(((object)(Result)));
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "GetAllSessionsResponse");
            __Message.Write("Result", ((object)(Result)), typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// Stores MessageData under SourceSessionID. No destination list is read here, unlike
    /// StoreMessageEx in the Olympia invoker, which also takes DestinationSessionIDs.
    /// </summary>
    public static void Invoke_StoreMessage(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string SourceSessionID = __Message.ReadAnsiString("SourceSessionID");
            BranoMex.SDK.Types.Binary MessageData = ((BranoMex.SDK.Types.Binary)(__Message.Read("MessageData", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(MessageData)));
            ((IOlympiaSessionManager)(__Instance)).StoreMessage(SourceSessionID, MessageData);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "StoreMessageResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// GetMessages has an int return and an out Binary, and the reply writes Result first and
    /// MessageData second. MessageData is added to the disposer only after the call returns,
    /// because the out value is not assigned until then.
    /// </summary>
    public static void Invoke_GetMessages(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        int Result;
        BranoMex.SDK.Types.Binary MessageData;
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string SessionID = __Message.ReadAnsiString("SessionID");
            Result = ((IOlympiaSessionManager)(__Instance)).GetMessages(SessionID, out MessageData);
            Disposer.Add(((object)(MessageData)));
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "GetMessagesResponse");
            __Message.WriteInt32("Result", Result);
            __Message.Write("MessageData", ((object)(MessageData)), typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// No parameters and an int result, so the whole exchange is one service call and one
    /// WriteInt32.
    /// </summary>
    public static void Invoke_GetTimeout(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        int Result = ((IOlympiaSessionManager)(__Instance)).GetTimeout();
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "GetTimeoutResponse");
        __Message.WriteInt32("Result", Result);
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
    }
    
    
    public static void Invoke_SetTimeout(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        // The new timeout arrives as Int32 under the name value. It is passed on without any range
        // check here, so zero or negative numbers reach SetTimeout unchanged.
        int value = __Message.ReadInt32("value");
        ((IOlympiaSessionManager)(__Instance)).SetTimeout(value);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "SetTimeoutResponse");
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
    }
    
    
    /// <summary>
    /// Reads its parameter under the name aApplicationID, which differs from the ApplicationID name
    /// used by ClearSessions and GetSessionCount.
    /// </summary>
    public static void Invoke_RegisterForSessionEvents(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        string aApplicationID = __Message.ReadAnsiString("aApplicationID");
        ((IOlympiaSessionManager)(__Instance)).RegisterForSessionEvents(aApplicationID);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "OlympiaSessionManager", "RegisterForSessionEventsResponse");
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
    }
}
#endregion

#region "OlympiaSessionManager Activator"
/// <summary>
/// Creates the service object behind the session manager operations. Each CreateInstance call
/// returns a new OlympiaSessionManager, so the activator itself shares no state between instances.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.ActivatorAttribute()]
public class OlympiaSessionManager_Activator : BranoMex.SDK.Server.ServiceActivator {
    
    public OlympiaSessionManager_Activator() {
    }
    
    
    public override BranoMex.SDK.IROService CreateInstance() {
        return new OlympiaSessionManager();
    }
}
#endregion
#endregion

#region "Olympia"
#region "Olympia Invoker"
/// <summary>
/// Adds the Olympia-only operations. Each one casts __Instance to IOlympia and names the service
/// Olympia in its reply, while the operations in the base invoker still write OlympiaSessionManager
/// as the service name.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.Server.InvokerAttribute()]
public class Olympia_Invoker : OlympiaSessionManager_Invoker {
    
    public Olympia_Invoker() {
    }
    
    
    /// <summary>
    /// Reads three parameters: the source session as Ansi, the destination sessions as a Guid array
    /// and the payload as Binary. Both non-string values are read before either is registered,
    /// which accounts for the two Add calls and ObjectDisposer(2). All three values go to
    /// StoreMessageEx in one call.
    /// </summary>
    public static void Invoke_StoreMessageEx(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(2);
        try {
            string SourceSessionID = __Message.ReadAnsiString("SourceSessionID");
            System.Guid[] DestinationSessionIDs = ((System.Guid[])(__Message.Read("DestinationSessionIDs", typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default)));
            BranoMex.SDK.Types.Binary Data = ((BranoMex.SDK.Types.Binary)(__Message.Read("Data", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(DestinationSessionIDs)));
            Disposer.Add(((object)(Data)));
            ((IOlympia)(__Instance)).StoreMessageEx(SourceSessionID, DestinationSessionIDs, Data);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "StoreMessageExResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// EventID arrives as a Guid array, not a single Guid. The whole array is passed with the
    /// session ID to RemoveEventMessage.
    /// </summary>
    public static void Invoke_RemoveEventMessage(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            string SessionID = __Message.ReadAnsiString("SessionID");
            System.Guid[] EventID = ((System.Guid[])(__Message.Read("EventID", typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(EventID)));
            ((IOlympia)(__Instance)).RemoveEventMessage(SessionID, EventID);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "RemoveEventMessageResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// Both outputs come back through out parameters and are added to the disposer only after
    /// GetMessagesEx returns. They are then written as EventIDs followed by EventData, a Guid array
    /// and a Binary array.
    /// </summary>
    public static void Invoke_GetMessagesEx(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        System.Guid[] EventIDs;
        BranoMex.SDK.Types.Binary[] EventData;
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(2);
        try {
            string SessionID = __Message.ReadAnsiString("SessionID");
            ((IOlympia)(__Instance)).GetMessagesEx(SessionID, out EventIDs, out EventData);
            Disposer.Add(((object)(EventIDs)));
            Disposer.Add(((object)(EventData)));
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "GetMessagesExResponse");
            __Message.Write("EventIDs", ((object)(EventIDs)), typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default);
            __Message.Write("EventData", ((object)(EventData)), typeof(BranoMex.SDK.Types.Binary[]), BranoMex.SDK.StreamingFormat.Default);
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.NoEventQueueFlush;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// Takes an array of session Guids and returns nothing. UnregisterActiveEvents below has the
    /// same input and differs only in the service method called and the response name.
    /// </summary>
    public static void Invoke_RegisterActiveEvents(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            System.Guid[] SessionIDs = ((System.Guid[])(__Message.Read("SessionIDs", typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(SessionIDs)));
            ((IOlympia)(__Instance)).RegisterActiveEvents(SessionIDs);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "RegisterActiveEventsResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// Mirror of RegisterActiveEvents. The array is disposed in finally whether or not the service
    /// call succeeds.
    /// </summary>
    public static void Invoke_UnregisterActiveEvents(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        BranoMex.SDK.ObjectDisposer Disposer = new BranoMex.SDK.ObjectDisposer(1);
        try {
            System.Guid[] SessionIDs = ((System.Guid[])(__Message.Read("SessionIDs", typeof(System.Guid[]), BranoMex.SDK.StreamingFormat.Default)));
            Disposer.Add(((object)(SessionIDs)));
            ((IOlympia)(__Instance)).UnregisterActiveEvents(SessionIDs);
            __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "UnregisterActiveEventsResponse");
            __Message.FinalizeMessage();
            __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
        }
        finally {
            Disposer.Dispose();
        }
    }
    
    
    /// <summary>
    /// UserName and Password are read with ReadWideString, while every other string in this
    /// document is Ansi, so clients have to stream these two fields as wide strings. Neither string
    /// is placed in the disposer.
    /// </summary>
    public static void Invoke_Login(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        string UserName = __Message.ReadWideString("UserName");
        string Password = __Message.ReadWideString("Password");
        ((IOlympia)(__Instance)).Login(UserName, Password);
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "LoginResponse");
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
    }
    
    
    /// <summary>
    /// Reads no parameters from the request, and the service call takes no arguments. The reply is
    /// empty and flushes the event queue.
    /// </summary>
    public static void Invoke_Logout(BranoMex.SDK.IROService __Instance, BranoMex.SDK.IMessage __Message, BranoMex.SDK.Server.IServerChannelInfo __ServerChannelInfo, out BranoMex.SDK.Server.ResponseOptions __oResponseOptions) {
        ((IOlympia)(__Instance)).Logout();
        __Message.InitializeResponseMessage(((BranoMex.SDK.IChannel)(__ServerChannelInfo)), "ROOlympia", "Olympia", "LogoutResponse");
        __Message.FinalizeMessage();
        __oResponseOptions = BranoMex.SDK.Server.ResponseOptions.FlushEventQueue;
    }
}
#endregion

#region "Olympia Activator"
/// <summary>
/// Derives from the session manager activator but overrides CreateInstance to return an Olympia.
/// This activator therefore yields an Olympia on every call, never a plain OlympiaSessionManager.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.ActivatorAttribute()]
public class Olympia_Activator : OlympiaSessionManager_Activator {
    
    public Olympia_Activator() {
    }
    
    
    public override BranoMex.SDK.IROService CreateInstance() {
        return new Olympia();
    }
}
#endregion
#endregion
#endregion
#region "Remotables"
#region "OlympiaSessionManagerConfiguration"
/// <summary>
/// Three int settings streamed as a complex type. The RemotableAttribute names
/// OlympiaSessionManagerConfiguration_Activator as the class that creates empty instances of it.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(OlympiaSessionManagerConfiguration_Activator))]
public class OlympiaSessionManagerConfiguration : BranoMex.SDK.Types.ComplexType {
    
    /// <summary>
    /// None of the three backing fields is checked. The setters accept any int, including zero and
    /// negatives, and both serializers stream the values unchanged.
    /// </summary>
    private int __MaxSessions;
    
    private int __SessionDuration;
    
    private int __MessageDuration;
    
    /// <summary>
    /// Field order depends on RecordStrictOrder. In strict mode the order is MaxSessions,
    /// SessionDuration, MessageDuration, the declaration order. Otherwise it is MaxSessions,
    /// MessageDuration, SessionDuration, which is alphabetical. For example, MaxSessions 100,
    /// SessionDuration 20 and MessageDuration 5 are read as 100, 20, 5 in strict mode and as 100,
    /// 5, 20 otherwise.
    /// </summary>
    public override void ReadComplex(BranoMex.SDK.Serializer aSerializer) {
        if (aSerializer.RecordStrictOrder) {
            this.MaxSessions = aSerializer.ReadInt32("MaxSessions");
            this.SessionDuration = aSerializer.ReadInt32("SessionDuration");
            this.MessageDuration = aSerializer.ReadInt32("MessageDuration");
        }
        else {
            this.MaxSessions = aSerializer.ReadInt32("MaxSessions");
            this.MessageDuration = aSerializer.ReadInt32("MessageDuration");
            this.SessionDuration = aSerializer.ReadInt32("SessionDuration");
        }
    }
    
    
    /// <summary>
    /// Mirrors ReadComplex branch for branch. Any change to the order in one method has to be made
    /// in the other, or values written in one mode would be read back into the wrong fields.
    /// </summary>
    public override void WriteComplex(BranoMex.SDK.Serializer aSerializer) {
        if (aSerializer.RecordStrictOrder) {
            aSerializer.WriteInt32("MaxSessions", this.MaxSessions);
            aSerializer.WriteInt32("SessionDuration", this.SessionDuration);
            aSerializer.WriteInt32("MessageDuration", this.MessageDuration);
        }
        else {
            aSerializer.WriteInt32("MaxSessions", this.MaxSessions);
            aSerializer.WriteInt32("MessageDuration", this.MessageDuration);
            aSerializer.WriteInt32("SessionDuration", this.SessionDuration);
        }
    }
    
    public virtual int MaxSessions {
        get {
            return this.__MaxSessions;
        }
        set {
            this.__MaxSessions = value;
        }
    }
    
    public virtual int SessionDuration {
        get {
            return this.__SessionDuration;
        }
        set {
            this.__SessionDuration = value;
        }
    }
    
    public virtual int MessageDuration {
        get {
            return this.__MessageDuration;
        }
        set {
            this.__MessageDuration = value;
        }
    }
    
    public OlympiaSessionManagerConfiguration() {
    }
}
#endregion

#region "OlympiaSessionManagerConfiguration Activator"
/// <summary>
/// Creates empty configurations for the RemotableAttribute on OlympiaSessionManagerConfiguration.
/// Each call returns a new object with all three settings at zero.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.ActivatorAttribute()]
public class OlympiaSessionManagerConfiguration_Activator : BranoMex.SDK.TypeActivator {
    
    public OlympiaSessionManagerConfiguration_Activator() {
    }
    
    
    public override object CreateInstance() {
        return new OlympiaSessionManagerConfiguration();
    }
}
#endregion

#region "OlympiaUserSession"
/// <summary>
/// Record of one session: an Ansi session ID, creation and last-access times, and opaque Binary
/// data. It is streamed as a complex type and is returned by ReadSession.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
[BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(OlympiaUserSession_Activator))]
public class OlympiaUserSession : BranoMex.SDK.Types.ComplexType {
    
    private string __SessionID;
    
    private System.DateTime __Created;
    
    private System.DateTime __LastAccessed;
    
    private BranoMex.SDK.Types.Binary __Data;
    
    /// <summary>
    /// Strict order follows declaration: SessionID, Created, LastAccessed, Data. Otherwise the
    /// order is alphabetical: Created, Data, LastAccessed, SessionID. SessionID is read with
    /// ReadAnsiString, which matches the AnsiString StreamAs attribute on the property.
    /// </summary>
    public override void ReadComplex(BranoMex.SDK.Serializer aSerializer) {
        if (aSerializer.RecordStrictOrder) {
            this.SessionID = aSerializer.ReadAnsiString("SessionID");
            this.Created = aSerializer.ReadDateTime("Created");
            this.LastAccessed = aSerializer.ReadDateTime("LastAccessed");
            this.Data = ((BranoMex.SDK.Types.Binary)(aSerializer.Read("Data", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
        }
        else {
            this.Created = aSerializer.ReadDateTime("Created");
            this.Data = ((BranoMex.SDK.Types.Binary)(aSerializer.Read("Data", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
            this.LastAccessed = aSerializer.ReadDateTime("LastAccessed");
            this.SessionID = aSerializer.ReadAnsiString("SessionID");
        }
    }
    
    
    /// <summary>
    /// Writes in exactly the order ReadComplex reads for the same mode. DateTime values use
    /// WriteDateTime, and Data uses the generic Write with the Binary type.
    /// </summary>
    public override void WriteComplex(BranoMex.SDK.Serializer aSerializer) {
        if (aSerializer.RecordStrictOrder) {
            aSerializer.WriteAnsiString("SessionID", this.SessionID);
            aSerializer.WriteDateTime("Created", this.Created);
            aSerializer.WriteDateTime("LastAccessed", this.LastAccessed);
            aSerializer.Write("Data", ((object)(this.Data)), typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
        }
        else {
            aSerializer.WriteDateTime("Created", this.Created);
            aSerializer.Write("Data", ((object)(this.Data)), typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
            aSerializer.WriteDateTime("LastAccessed", this.LastAccessed);
            aSerializer.WriteAnsiString("SessionID", this.SessionID);
        }
    }
    
    /// <summary>
    /// Sets the Ansi streaming format for this property, consistent with the ReadAnsiString and
    /// WriteAnsiString calls above. The DateTime and Binary properties carry no such attribute.
    /// </summary>
    [BranoMex.SDK.StreamAsAttribute(BranoMex.SDK.StreamingFormat.AnsiString)]
    public virtual string SessionID {
        get {
            return this.__SessionID;
        }
        set {
            this.__SessionID = value;
        }
    }
    
    public virtual System.DateTime Created {
        get {
            return this.__Created;
        }
        set {
            this.__Created = value;
        }
    }
    
    public virtual System.DateTime LastAccessed {
        get {
            return this.__LastAccessed;
        }
        set {
            this.__LastAccessed = value;
        }
    }
    
    /// <summary>
    /// The setter stores whatever it is given, null included, without any check.
    /// </summary>
    public virtual BranoMex.SDK.Types.Binary Data {
        get {
            return this.__Data;
        }
        set {
            this.__Data = value;
        }
    }
    
    public OlympiaUserSession() {
    }
}
#endregion

#endregion
}
