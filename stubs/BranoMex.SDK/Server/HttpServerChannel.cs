// Stand-in for the remoting SDK's HTTP server channel (BranoMex.SDK.Server). A POST carries one binary
// message and is answered with the caller's queued events (when the call flushes them) and the response
// message; a GET with ?ClientID= polls for queued events only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;

namespace BranoMex.SDK.Server
{
    public class HttpServerChannel : IServerChannelInfo, IChannel
    {
        readonly HttpListener fListener = new HttpListener();
        readonly Dictionary<string, ServiceAttribute> fServices = new Dictionary<string, ServiceAttribute>();

        /// <param name="aUrl">The listener prefix, e.g. http://127.0.0.1:8099/bin/</param>
        public HttpServerChannel(string aUrl)
        {
            fListener.Prefixes.Add(aUrl);
        }

        /// <summary>Publishes the services found in the loaded assemblies and starts listening.</summary>
        public void Open()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    ServiceAttribute service = type?.GetCustomAttribute<ServiceAttribute>(false);
                    if (service != null)
                        fServices[service.Name] = service;
                }
            }
            fListener.Start();
            new Thread(Listen) { IsBackground = true, Name = "HttpServerChannel" }.Start();
        }

        void Listen()
        {
            while (fListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = fListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        void Handle(HttpListenerContext aContext)
        {
            try
            {
                IMessage message = null;
                Guid clientID;
                bool flush = true;
                if (aContext.Request.HttpMethod == "POST")
                {
                    message = new BinMessage();
                    message.ReadFromStream(aContext.Request.InputStream);
                    clientID = message.ClientID;
                    flush = Dispatch(message) == ResponseOptions.FlushEventQueue;
                }
                else
                    clientID = new Guid(aContext.Request.QueryString["ClientID"]);

                MemoryStream body = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(body);
                byte[][] events = flush ? MemoryMessageQueueManager.GlobalMessageQueueManager.TakeEvents(clientID) : new byte[0][];
                writer.Write(events.Length);
                foreach (byte[] item in events)
                {
                    writer.Write(item.Length);
                    writer.Write(item);
                }
                message?.WriteToStream(body);
                aContext.Response.ContentType = "application/octet-stream";
                aContext.Response.ContentLength64 = body.Length;
                aContext.Response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
                aContext.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("HttpServerChannel: " + e.Message);
                aContext.Response.StatusCode = 400;
                aContext.Response.Close();
            }
        }

        /// <summary>
        /// Runs the service's static Invoke_&lt;message&gt; (found through the invoker's hierarchy) on a
        /// new instance that carries the caller's id and session; a failure becomes an exception message.
        /// </summary>
        ResponseOptions Dispatch(IMessage aMessage)
        {
            Guid clientID = aMessage.ClientID;
            try
            {
                if (!fServices.TryGetValue(aMessage.InterfaceName, out ServiceAttribute service))
                    throw new ServerException("Unknown service " + aMessage.InterfaceName);
                MethodInfo method = service.InvokerClass.GetMethod("Invoke_" + aMessage.MessageName,
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (method == null)
                    throw new ServerException("Unknown method " + aMessage.InterfaceName + "." + aMessage.MessageName);

                // Every call gets a new instance from the activator, and that instance is disposed
                // after the call, whatever class factory the service declares. The real SDK takes
                // instances from the service's class factory, which may keep or pool them.
                IROService instance = ((ServiceActivator)Activator.CreateInstance(service.ActivatorClass)).CreateInstance();
                try
                {
                    if (instance is Service serviceInstance)
                    {
                        serviceInstance.SessionID = clientID;
                        serviceInstance.Session = SessionManager.GlobalSessionManager.GetSession(clientID);
                    }
                    object[] arguments = { instance, aMessage, this, null };
                    method.Invoke(null, arguments);
                    return (ResponseOptions)arguments[3];
                }
                finally
                {
                    (instance as IDisposable)?.Dispose();
                }
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                aMessage.InitializeExceptionMessage(this, e);
                aMessage.ClientID = clientID;
                return ResponseOptions.NoEventQueueFlush;
            }
        }
    }
}
