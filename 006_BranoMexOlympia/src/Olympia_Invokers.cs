/*
 * Client-side bindings for a remote session and message service. Calls go out through proxies and
 * events come back through sink invokers. Each proxy method builds one request on the message from
 * __GetMessage(), tagged with the string "ROOlympia", the active interface name and the method
 * name. It writes the arguments, finalizes, dispatches through the client channel, reads any
 * results and then clears the message, so that message is reused from call to call. The event
 * invokers read an incoming event message field by field and pass the values to each registered
 * handler. Olympia_Proxy extends the session-manager proxy, and the Co* classes build either proxy
 * from a message and channel or from a remote service.
 */
namespace BranoMex.Olympia
{
  using System;
  using System.Runtime.InteropServices;
  using BranoMex.DataAbstract;
  using BranoMex.SDK;
  using BranoMex.SDK.Types;

  /// <summary>
  /// Registered through ActivatorAttribute, this activator lets the SDK build OlympiaUserSession
  /// objects without knowing the concrete type, for example when a session value arrives in a
  /// message and must be deserialized.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [ActivatorAttribute]
  public class OlympiaUserSession_Activator : TypeActivator
  {
    public OlympiaUserSession_Activator()
                                         {
                                         }
    /// <summary>
    /// Returns a new, empty session on each call; the caller fills in its fields.
    /// </summary>
    public override Object CreateInstance()
    {
      return new OlympiaUserSession();
    }
  }

  /// <summary>
  /// RemotableAttribute marks this exception as one that can travel between server and client, so a
  /// server-side failure can surface on the client as this type.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [RemotableAttribute()]
  public class OlympiaException : ServerException
  {
    public OlympiaException(String Message)
     : base(Message)
                              {
                              }
    /// <summary>
    /// FromServer is passed straight to ServerException, which tells apart an error raised on the
    /// server from one created locally.
    /// </summary>
    public OlympiaException(String Message, Boolean FromServer)
     : base(Message, FromServer)
                                                                {
                                                                }
  }

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class OlympiaEvents_EventSinkInvoker : EventSinkInvoker
  {
    /// <summary>
    /// Unpacks a HaveMessage event and calls HaveMessage on every handler in __Handlers, in index
    /// order, with the same three values. The cast to IOlympiaEvents throws InvalidCastException if
    /// a registered handler does not implement that interface, and handlers after it in the list
    /// are then not called.
    /// </summary>
    public static void Invoke_HaveMessage(IROEventSinkHandlers __Handlers, IMessage __Message)
    {
      // The disposer collects the objects read from the message so the finally block can release
      // them once all handlers have run. Two objects are registered below, Targets and Data;
      // EventID is a string and is not added.
      ObjectDisposer __disp = new ObjectDisposer(2);
      try
      {
        // Fields are read by name in the order Targets, EventID, Data, and must match how the
        // event was written by the sender.
        Guid[] @Targets = (Guid[])__Message.Read("Targets", typeof(Guid[]), StreamingFormat.Native);
        String @EventID = __Message.ReadAnsiString("EventID");
        Binary @Data = (Binary)__Message.Read("Data", typeof(Binary), StreamingFormat.Native);
        // Targets and Data are added only after all three reads succeed; if a read throws, nothing
        // is in the disposer yet.
        __disp.Add(@Targets);
        __disp.Add(@Data);
        // Every handler gets the same array and Binary instances, so a change one handler makes to
        // them is seen by the handlers after it.
        for (int i = 0; i < __Handlers.Count; i++)
        {
          ((IOlympiaEvents)__Handlers[i]).HaveMessage(@Targets, @EventID, @Data);
        }
      }
      finally {
        // Runs even if a handler throws, so the shared Targets and Data are released. Handlers
        // must therefore not keep references to them after HaveMessage returns.
        __disp.Dispose();
      }
    }
  }

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class OlympiaSessionManagerEvents_EventSinkInvoker : EventSinkInvoker
  {
    /// <summary>
    /// Same pattern as HaveMessage: one array of expired session IDs is read, each handler in
    /// __Handlers is given that array, and the array is disposed in finally. Handlers should copy
    /// the IDs if they need them later.
    /// </summary>
    public static void Invoke_SessionsExpired(IROEventSinkHandlers __Handlers, IMessage __Message)
    {
      ObjectDisposer __disp = new ObjectDisposer(1);
      try
      {
        Guid[] @aExpiredSessionIDs = (Guid[])__Message.Read("aExpiredSessionIDs", typeof(Guid[]), StreamingFormat.Native);
        __disp.Add(@aExpiredSessionIDs);
        for (int i = 0; i < __Handlers.Count; i++)
        {
          ((IOlympiaSessionManagerEvents)__Handlers[i]).SessionsExpired(@aExpiredSessionIDs);
        }
      }
      finally {
        __disp.Dispose();
      }
    }
  }

  /// <summary>
  /// Proxy that turns IOlympiaSessionManager calls into request messages. The four constructors
  /// either take an explicit message and channel or get them from an IRemoteService. Either form
  /// can also take an interface name that replaces the default one.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class OlympiaSessionManager_Proxy : Proxy, IOlympiaSessionManager
  {
    /// <summary>
    /// Default interface name for requests. Requests themselves use __GetActiveInterfaceName(), so
    /// a name given to a constructor is the one used when present.
    /// </summary>
    protected override String __GetInterfaceName()
    {
      return "OlympiaSessionManager";
    }

    public OlympiaSessionManager_Proxy(IMessage aMessage, IClientChannel aClientChannel)
     : base(aMessage, aClientChannel)
                                                                                        {
                                                                                        }
    public OlympiaSessionManager_Proxy(IMessage aMessage, IClientChannel aClientChannel, String aOverrideInterfaceName)
     : base(aMessage, aClientChannel, aOverrideInterfaceName)
                                                                                                                            {
                                                                                                                            }
    public OlympiaSessionManager_Proxy(IRemoteService aRemoteService)
     : base(aRemoteService)
                     {
                     }
    public OlympiaSessionManager_Proxy(IRemoteService aRemoteService, String aOverrideInterfaceName)
     : base(aRemoteService, aOverrideInterfaceName)
                                                     {
                                                     }
    /// <summary>
    /// Sends a request with no arguments and reads the Result field as an
    /// OlympiaSessionManagerConfiguration object.
    /// </summary>
    public virtual OlympiaSessionManagerConfiguration ReadConfiguration()
    {
      IMessage __local_message = __GetMessage();
      // The third argument is the interface name and the fourth the method name. Both must match
      // what the server exposes, or the request cannot be routed.
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "ReadConfiguration");
      // FinalizeMessage must follow the last Write; anything written after it is not part of the
      // request.
      __local_message.FinalizeMessage();
      // The result is read right after Dispatch returns, so the code relies on the reply being in
      // place by then.
      __ClientChannel.Dispatch(__local_message);
      OlympiaSessionManagerConfiguration __locapResult = (OlympiaSessionManagerConfiguration)__Message.Read("Result", typeof(OlympiaSessionManagerConfiguration), StreamingFormat.Native);
      // Clear resets the message so that the next call through this proxy starts empty. It is not
      // reached if Dispatch or a read throws.
      __local_message.Clear();
      return __locapResult;
    }

    public virtual void UpdateConfiguration(OlympiaSessionManagerConfiguration Configuration)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "UpdateConfiguration");
      __local_message.Write("Configuration", Configuration, typeof(OlympiaSessionManagerConfiguration), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// SessionID and ApplicationID go out as ANSI strings and SessionData as a Binary; the server's
    /// Boolean answer is returned unchanged.
    /// </summary>
    public virtual Boolean CreateSession(String SessionID, String ApplicationID, Binary SessionData)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "CreateSession");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.WriteAnsiString("ApplicationID", ApplicationID);
      __local_message.Write("SessionData", SessionData, typeof(Binary), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Boolean __locapResult = __Message.ReadBoolean("Result");
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// Reading the Result field as OlympiaUserSession is where an activator such as the one above
    /// can be needed to create the session object.
    /// </summary>
    public virtual OlympiaUserSession ReadSession(String SessionID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "ReadSession");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      OlympiaUserSession __locapResult = (OlympiaUserSession)__Message.Read("Result", typeof(OlympiaUserSession), StreamingFormat.Native);
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// Returns the server's Boolean for this session ID. This proxy adds no meaning to true or
    /// false.
    /// </summary>
    public virtual Boolean CheckSession(String SessionID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "CheckSession");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Boolean __locapResult = __Message.ReadBoolean("Result");
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// A one-way update in form: nothing is read back, so a failure shows only as an exception from
    /// Dispatch.
    /// </summary>
    public virtual void UpdateSession(String SessionID, Binary SessionData)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "UpdateSession");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.Write("SessionData", SessionData, typeof(Binary), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// Returns the server's Boolean answer for the delete request without reading it further.
    /// </summary>
    public virtual Boolean DeleteSession(String SessionID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "DeleteSession");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Boolean __locapResult = __Message.ReadBoolean("Result");
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// Sends the application ID as the only argument and reads no reply.
    /// </summary>
    public virtual void ClearSessions(String ApplicationID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "ClearSessions");
      __local_message.WriteAnsiString("ApplicationID", ApplicationID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// The count comes back as an Int32 in the Result field.
    /// </summary>
    public virtual Int32 GetSessionCount(String ApplicationID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetSessionCount");
      __local_message.WriteAnsiString("ApplicationID", ApplicationID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Int32 __locapResult = __Message.ReadInt32("Result");
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// Session IDs come back as a Guid array, although the session calls above send a session ID as
    /// an ANSI string.
    /// </summary>
    public virtual Guid[] GetAllSessions(String ApplicationID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetAllSessions");
      __local_message.WriteAnsiString("ApplicationID", ApplicationID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Guid[] __locapResult = (Guid[])__Message.Read("Result", typeof(Guid[]), StreamingFormat.Native);
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// Sends one Binary message payload tagged with the sender's session ID;
    /// Olympia_Proxy.StoreMessageEx adds a list of target sessions.
    /// </summary>
    public virtual void StoreMessage(String SourceSessionID, Binary MessageData)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "StoreMessage");
      __local_message.WriteAnsiString("SourceSessionID", SourceSessionID);
      __local_message.Write("MessageData", MessageData, typeof(Binary), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// Returns the Int32 Result and also sets the out parameter from the MessageData field. Both
    /// values are read before Clear, because Clear empties the message they come from.
    /// </summary>
    public virtual Int32 GetMessages(String SessionID, out Binary MessageData)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetMessages");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Int32 __locapResult = __Message.ReadInt32("Result");
      MessageData = (Binary)__local_message.Read("MessageData", typeof(Binary), StreamingFormat.Native);
      __local_message.Clear();
      return __locapResult;
    }

    /// <summary>
    /// GetTimeout and SetTimeout form a property pair on the server; the value is sent and received
    /// as a plain Int32 and this proxy does no range check.
    /// </summary>
    public virtual Int32 GetTimeout()
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetTimeout");
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      Int32 __locapResult = __Message.ReadInt32("Result");
      __local_message.Clear();
      return __locapResult;
    }

    public virtual void SetTimeout(Int32 value)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "SetTimeout");
      __local_message.WriteInt32("value", value);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// The argument name "aApplicationID" differs in style from the other calls; the name written
    /// must match the server's parameter name exactly.
    /// </summary>
    public virtual void RegisterForSessionEvents(String aApplicationID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "RegisterForSessionEvents");
      __local_message.WriteAnsiString("aApplicationID", aApplicationID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }
  }

  /// <summary>
  /// Factories that return the proxy typed as IOlympiaSessionManager, so callers depend only on the
  /// interface.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class CoOlympiaSessionManager
  {
    public static IOlympiaSessionManager Create(IMessage aMessage, IClientChannel aClientChannel)
    {
      return new OlympiaSessionManager_Proxy(aMessage, aClientChannel);
    }
    public static IOlympiaSessionManager Create(IRemoteService aRemoteService)
    {
      return new OlympiaSessionManager_Proxy(aRemoteService);
    }
  }

  /// <summary>
  /// Adds message-routing, event-registration and login calls on top of every session-manager call.
  /// Because it derives from OlympiaSessionManager_Proxy, an IOlympia proxy can also be used where
  /// an IOlympiaSessionManager is expected.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class Olympia_Proxy : OlympiaSessionManager_Proxy, IOlympia
  {
    /// <summary>
    /// Replaces "OlympiaSessionManager" as the default interface name for this proxy.
    /// </summary>
    protected override String __GetInterfaceName()
    {
      return "Olympia";
    }

    public Olympia_Proxy(IMessage aMessage, IClientChannel aClientChannel)
     : base(aMessage, aClientChannel)
                                                                        {
                                                                        }
    public Olympia_Proxy(IMessage aMessage, IClientChannel aClientChannel, String aOverrideInterfaceName)
     : base(aMessage, aClientChannel, aOverrideInterfaceName)
                                                                                                      {
                                                                                                      }
    public Olympia_Proxy(IRemoteService aRemoteService)
     : base(aRemoteService)
                     {
                     }
    public Olympia_Proxy(IRemoteService aRemoteService, String aOverrideInterfaceName)
     : base(aRemoteService, aOverrideInterfaceName)
                                                     {
                                                     }
    /// <summary>
    /// Writes the source session, the destination session IDs and the payload in that order. The
    /// order and names must match the server's parameter list.
    /// </summary>
    public virtual void StoreMessageEx(String SourceSessionID, Guid[] DestinationSessionIDs, Binary Data)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "StoreMessageEx");
      __local_message.WriteAnsiString("SourceSessionID", SourceSessionID);
      __local_message.Write("DestinationSessionIDs", DestinationSessionIDs, typeof(Guid[]), StreamingFormat.Native);
      __local_message.Write("Data", Data, typeof(Binary), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// Despite the singular name, EventID is a Guid array, so several event messages can be named
    /// in one call.
    /// </summary>
    public virtual void RemoveEventMessage(String SessionID, Guid[] EventID)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "RemoveEventMessage");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.Write("EventID", EventID, typeof(Guid[]), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// Both out arrays are read from the same reply before Clear. The server is expected to return
    /// EventIDs and EventData in matching order; this code does not check that their lengths agree.
    /// </summary>
    public virtual void GetMessagesEx(String SessionID, out Guid[] EventIDs, out Binary[] EventData)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "GetMessagesEx");
      __local_message.WriteAnsiString("SessionID", SessionID);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      EventIDs = (Guid[])__local_message.Read("EventIDs", typeof(Guid[]), StreamingFormat.Native);
      EventData = (Binary[])__local_message.Read("EventData", typeof(Binary[]), StreamingFormat.Native);
      __local_message.Clear();
    }

    /// <summary>
    /// RegisterActiveEvents and UnregisterActiveEvents send the same single Guid-array argument and
    /// read nothing back.
    /// </summary>
    public virtual void RegisterActiveEvents(Guid[] SessionIDs)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "RegisterActiveEvents");
      __local_message.Write("SessionIDs", SessionIDs, typeof(Guid[]), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    public virtual void UnregisterActiveEvents(Guid[] SessionIDs)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "UnregisterActiveEvents");
      __local_message.Write("SessionIDs", SessionIDs, typeof(Guid[]), StreamingFormat.Native);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// Unlike the other string arguments in this file, user name and password are written as wide
    /// strings, so non-ANSI characters are kept.
    /// </summary>
    public virtual void Login(String UserName, String Password)
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "Login");
      __local_message.WriteWideString("UserName", UserName);
      __local_message.WriteWideString("Password", Password);
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }

    /// <summary>
    /// Sends an empty request; any session state involved is held by the channel or the server, not
    /// by this proxy.
    /// </summary>
    public virtual void Logout()
    {
      IMessage __local_message = __GetMessage();
      __local_message.InitializeRequestMessage(__ClientChannel, "ROOlympia", __GetActiveInterfaceName(), "Logout");
      __local_message.FinalizeMessage();
      __ClientChannel.Dispatch(__local_message);
      __local_message.Clear();
    }
  }

  /// <summary>
  /// Factories that return an Olympia proxy typed as IOlympia, which also exposes all
  /// IOlympiaSessionManager members.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class CoOlympia
  {
    public static IOlympia Create(IMessage aMessage, IClientChannel aClientChannel)
    {
      return new Olympia_Proxy(aMessage, aClientChannel);
    }
    public static IOlympia Create(IRemoteService aRemoteService)
    {
      return new Olympia_Proxy(aRemoteService);
    }
  }
}
