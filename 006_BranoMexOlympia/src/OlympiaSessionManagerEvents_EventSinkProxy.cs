/*
 * Turns calls on the session-manager event interface into outgoing event messages. Each call fills
 * the message passed to the constructor with the interface and event names and the arguments, then
 * hands it to the server event channel for delivery to the given event targets.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.Olympia;

namespace BranoMex.Olympia {
	[BranoMex.SDK.Server.EventSinkProxyAttribute(Name = "OlympiaSessionManagerEvents", EventSink = typeof(IOlympiaSessionManagerEvents))]
	public class OlympiaSessionManagerEvents_EventSinkProxy : BranoMex.SDK.Server.EventSinkProxy, IOlympiaSessionManagerEvents {
		/// <summary>
		/// Supplies the interface name that SessionsExpired writes into each event message it
		/// starts.
		/// </summary>
		protected override string __GetInterfaceName() { 
			return "OlympiaSessionManagerEvents";
		}
	
		protected override Type __GetEventSinkType() { 
			return typeof(IOlympiaSessionManagerEvents);
		}
		
		public OlympiaSessionManagerEvents_EventSinkProxy(BranoMex.SDK.IMessage aMessage, BranoMex.SDK.Server.IServerEventChannel aServerEventChannel, BranoMex.SDK.Server.IEventTargets aEventTargets) : base(aMessage, aServerEventChannel, aEventTargets) {
		}
		
		public virtual void SessionsExpired(Guid[] aExpiredSessionIDs) {
			__Message.InitializeEventMessage(__ServerEventChannel, this.__GetInterfaceName(), "SessionsExpired");
			// The ID array is written under its parameter name, and no null or empty check is made
			// here.
			__Message.Write("aExpiredSessionIDs", aExpiredSessionIDs, typeof(Guid[]), StreamingFormat.Default);
			__Message.FinalizeMessage();
			__ServerEventChannel.DispatchEvent(__Message, this.__GetEventSinkType(), __EventTargets);
        }
    }
}
