// Stand-in for the remoting SDK's server-side events (BranoMex.SDK.Server): event sink proxies, subscriptions,
// recipient lists and the per-client event queues that the server channel hands to the clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BranoMex.SDK.Server
{
    /// <summary>Names an event sink proxy class and the sink interface it implements.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EventSinkProxyAttribute : Attribute
    {
        public string Name { get; set; }
        public Type EventSink { get; set; }
    }

    /// <summary>The clients that an event is meant for.</summary>
    public interface IEventTargets
    {
        Guid[] Recipients { get; }
    }

    public interface IServerEventChannel : IChannel
    {
        /// <summary>Queues the finished event message for each target that is subscribed to the sink type.</summary>
        void DispatchEvent(IMessage aMessage, Type aEventSinkType, IEventTargets aEventTargets);
    }

    /// <summary>Base of the server-side sink proxies: each call writes an event message and dispatches it.</summary>
    public abstract class EventSinkProxy
    {
        protected EventSinkProxy(IMessage aMessage, IServerEventChannel aServerEventChannel, IEventTargets aEventTargets)
        {
            __Message = aMessage;
            __ServerEventChannel = aServerEventChannel;
            __EventTargets = aEventTargets;
        }

        protected IMessage __Message { get; }
        protected IServerEventChannel __ServerEventChannel { get; }
        protected IEventTargets __EventTargets { get; }

        protected abstract string __GetInterfaceName();
        protected abstract Type __GetEventSinkType();
    }

    /// <summary>Holds which clients receive which event sinks, and hands out sink proxies.</summary>
    public class EventSinkManager
    {
        static readonly Dictionary<Guid, HashSet<Type>> fSubscriptions = new Dictionary<Guid, HashSet<Type>>();
        static EventSinkManager fGlobalEventSinkManager;

        public static EventSinkManager GlobalEventSinkManager
        {
            get
            {
                lock (fSubscriptions)
                    return fGlobalEventSinkManager ?? (fGlobalEventSinkManager = new EventSinkManager());
            }
        }

        /// <summary>The message whose type each sink proxy gets a fresh instance of.</summary>
        public IMessage Message { get; set; }

        public static void SubscribeClient(Guid aClientID, Type aEventSinkType)
        {
            lock (fSubscriptions)
            {
                if (!fSubscriptions.TryGetValue(aClientID, out HashSet<Type> types))
                    fSubscriptions.Add(aClientID, types = new HashSet<Type>());
                types.Add(aEventSinkType);
            }
        }

        public static void UnsubscribeClient(Guid aClientID, Type aEventSinkType)
        {
            lock (fSubscriptions)
            {
                if (fSubscriptions.TryGetValue(aClientID, out HashSet<Type> types))
                    types.Remove(aEventSinkType);
            }
        }

        public static bool IsSubscribed(Guid aClientID, Type aEventSinkType)
        {
            lock (fSubscriptions)
                return fSubscriptions.TryGetValue(aClientID, out HashSet<Type> types) && types.Contains(aEventSinkType);
        }

        /// <summary>
        /// Creates the proxy class marked as sink proxy for the interface, over a fresh message and the
        /// global event queue.
        /// </summary>
        public object GetEventSink(Guid aSessionID, Type aEventSinkType, IEventTargets aEventTargets)
        {
            foreach (Type type in aEventSinkType.Assembly.GetTypes())
            {
                EventSinkProxyAttribute attribute = type.GetCustomAttribute<EventSinkProxyAttribute>();
                if (attribute?.EventSink != aEventSinkType)
                    continue;
                IMessage message = Message == null ? new BinMessage() : (IMessage)Activator.CreateInstance(Message.GetType());
                return Activator.CreateInstance(type, message, MemoryMessageQueueManager.GlobalMessageQueueManager, aEventTargets);
            }
            throw new InvalidOperationException("No event sink proxy for " + aEventSinkType.FullName);
        }
    }

    /// <summary>In-memory per-client queues of event messages; the first one created serves the server channel.</summary>
    public class MemoryMessageQueueManager : IServerEventChannel
    {
        static MemoryMessageQueueManager fGlobalMessageQueueManager;
        readonly Dictionary<Guid, Queue<byte[]>> fQueues = new Dictionary<Guid, Queue<byte[]>>();

        public MemoryMessageQueueManager()
        {
            lock (typeof(MemoryMessageQueueManager))
            {
                if (fGlobalMessageQueueManager == null)
                    fGlobalMessageQueueManager = this;
            }
        }

        public static MemoryMessageQueueManager GlobalMessageQueueManager
        {
            get
            {
                lock (typeof(MemoryMessageQueueManager))
                    return fGlobalMessageQueueManager ?? new MemoryMessageQueueManager();
            }
        }

        public void DispatchEvent(IMessage aMessage, Type aEventSinkType, IEventTargets aEventTargets)
        {
            MemoryStream stream = new MemoryStream();
            aMessage.WriteToStream(stream);
            byte[] data = stream.ToArray();
            lock (fQueues)
            {
                foreach (Guid clientID in aEventTargets.Recipients)
                {
                    if (!EventSinkManager.IsSubscribed(clientID, aEventSinkType))
                        continue;
                    if (!fQueues.TryGetValue(clientID, out Queue<byte[]> queue))
                        fQueues.Add(clientID, queue = new Queue<byte[]>());
                    queue.Enqueue(data);
                }
            }
        }

        /// <summary>Takes all queued event messages of the client.</summary>
        public byte[][] TakeEvents(Guid aClientID)
        {
            lock (fQueues)
            {
                if (!fQueues.TryGetValue(aClientID, out Queue<byte[]> queue))
                    return new byte[0][];
                fQueues.Remove(aClientID);
                return queue.ToArray();
            }
        }
    }
}

namespace BranoMex.SDK.Server.EventSinks
{
    public class RecipientListEventTargets : IEventTargets
    {
        public RecipientListEventTargets(Guid[] aRecipients)
        {
            Recipients = aRecipients;
        }

        public Guid[] Recipients { get; }
    }
}
