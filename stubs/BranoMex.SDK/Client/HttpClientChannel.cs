// Stand-in for the remoting SDK's client side (BranoMex.SDK.Client): the HTTP client channel and the
// event receiver that polls the server for queued events and hands them to the registered handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using BranoMex.SDK.Reflection;

namespace BranoMex.SDK.Client
{
    public interface IROService_Async
    {
    }

    public class HttpClientChannel : IClientChannel
    {
        public HttpClientChannel(string aTargetUrl)
        {
            TargetUrl = aTargetUrl;
        }

        public string TargetUrl { get; }

        /// <summary>Identifies this client to the server (its session and event queue).</summary>
        public Guid ClientID { get; } = Guid.NewGuid();

        /// <summary>Receives the events that come back with replies and polls.</summary>
        public EventReceiver EventReceiver { get; set; }

        public void Dispatch(IMessage aMessage)
        {
            aMessage.ClientID = ClientID;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(TargetUrl);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            using (Stream stream = request.GetRequestStream())
                aMessage.WriteToStream(stream);
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                ReadEvents(stream);
                aMessage.ReadFromStream(stream);
            }
            Exception exception = aMessage.ReadException();
            if (exception != null)
                throw exception;
        }

        /// <summary>Asks the server for this client's queued events.</summary>
        public void Poll()
        {
            using (WebResponse response = WebRequest.Create(TargetUrl + "?ClientID=" + ClientID).GetResponse())
            using (Stream stream = response.GetResponseStream())
                ReadEvents(stream);
        }

        void ReadEvents(Stream aStream)
        {
            BinaryReader reader = new BinaryReader(aStream);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                byte[] data = reader.ReadBytes(reader.ReadInt32());
                EventReceiver?.Enqueue(data);
            }
        }
    }

    /// <summary>
    /// Polls the channel every interval and calls [EventSink].InvokerClass.Invoke_&lt;event&gt; for the
    /// handlers registered for the event's sink interface, on its own thread.
    /// </summary>
    public class EventReceiver : IDisposable
    {
        class Handlers : List<object>, IROEventSinkHandlers
        {
        }

        readonly HttpClientChannel fChannel;
        readonly int fPollInterval;
        readonly Queue<byte[]> fEvents = new Queue<byte[]>();
        readonly Dictionary<string, KeyValuePair<Type, Handlers>> fHandlers = new Dictionary<string, KeyValuePair<Type, Handlers>>();
        readonly AutoResetEvent fWake = new AutoResetEvent(false);
        readonly Thread fThread;
        volatile bool fStopped;

        public EventReceiver(HttpClientChannel aChannel, int aPollIntervalMilliseconds)
        {
            fChannel = aChannel;
            fPollInterval = aPollIntervalMilliseconds;
            aChannel.EventReceiver = this;
            fThread = new Thread(Run) { IsBackground = true, Name = "EventReceiver" };
            fThread.Start();
        }

        public void RegisterEventHandler(object aHandler, Type aEventSinkType)
        {
            string name = aEventSinkType.GetCustomAttribute<EventSinkAttribute>().Name;
            lock (fHandlers)
            {
                if (!fHandlers.ContainsKey(name))
                    fHandlers.Add(name, new KeyValuePair<Type, Handlers>(aEventSinkType, new Handlers()));
                fHandlers[name].Value.Add(aHandler);
            }
        }

        internal void Enqueue(byte[] aEvent)
        {
            lock (fEvents)
                fEvents.Enqueue(aEvent);
            fWake.Set();
        }

        void Run()
        {
            while (!fStopped)
            {
                if (!fWake.WaitOne(fPollInterval))
                {
                    try
                    {
                        fChannel.Poll();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("EventReceiver: " + e.Message);
                    }
                }
                while (!fStopped)
                {
                    byte[] data;
                    lock (fEvents)
                    {
                        if (fEvents.Count == 0)
                            break;
                        data = fEvents.Dequeue();
                    }
                    Deliver(data);
                }
            }
        }

        void Deliver(byte[] aData)
        {
            BinMessage message = new BinMessage();
            message.ReadFromStream(new MemoryStream(aData));
            KeyValuePair<Type, Handlers> entry;
            lock (fHandlers)
            {
                if (!fHandlers.TryGetValue(message.InterfaceName, out entry))
                    return;
            }
            Type invoker = entry.Key.GetCustomAttribute<EventSinkAttribute>().InvokerClass;
            MethodInfo method = invoker.GetMethod("Invoke_" + message.MessageName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            try
            {
                method.Invoke(null, new object[] { entry.Value, message });
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine("EventReceiver: " + e.InnerException?.Message);
            }
        }

        /// <summary>Stops polling; waits for a poll or delivery under way to end.</summary>
        public void Dispose()
        {
            fStopped = true;
            fWake.Set();
            fThread.Join();
        }
    }
}
