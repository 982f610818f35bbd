// Stand-in for the remoting SDK's core types (BranoMex.SDK): service and sink markers, attributes,
// activators, the disposer, the server exception and the client proxy base.
using System;
using System.Collections.Generic;

namespace BranoMex.SDK
{
    public interface IROService
    {
    }

    public interface IROEventSink
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivatorAttribute : Attribute
    {
    }

    /// <summary>Marks a streamable type; ActivatorClass creates its instances when read.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RemotableAttribute : Attribute
    {
        public Type ActivatorClass { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StreamAsAttribute : Attribute
    {
        public StreamAsAttribute(StreamingFormat aFormat)
        {
        }
    }

    public abstract class TypeActivator
    {
        public abstract object CreateInstance();
    }

    /// <summary>Disposes the disposable objects added to it.</summary>
    public class ObjectDisposer : IDisposable
    {
        readonly List<object> fObjects;

        public ObjectDisposer(int aCapacity)
        {
            fObjects = new List<object>(aCapacity);
        }

        public void Add(object aObject)
        {
            fObjects.Add(aObject);
        }

        public void Dispose()
        {
            foreach (object item in fObjects)
                (item as IDisposable)?.Dispose();
            fObjects.Clear();
        }
    }

    public class ServerException : Exception
    {
        public ServerException(string aMessage) : base(aMessage)
        {
        }

        public ServerException(string aMessage, bool aFromServer) : base(aMessage)
        {
        }
    }

    public interface IClientChannel : IChannel
    {
        /// <summary>Sends the message and replaces its content with the reply; throws a remote exception.</summary>
        void Dispatch(IMessage aMessage);
    }

    /// <summary>A message and channel pair that proxies can be built on.</summary>
    public interface IRemoteService
    {
        IMessage Message { get; }
        IClientChannel ClientChannel { get; }
    }

    /// <summary>Base of the client proxies: holds the message and channel a call travels through.</summary>
    public abstract class Proxy
    {
        readonly string fOverrideInterfaceName;

        protected Proxy(IMessage aMessage, IClientChannel aClientChannel) : this(aMessage, aClientChannel, null)
        {
        }

        protected Proxy(IMessage aMessage, IClientChannel aClientChannel, string aOverrideInterfaceName)
        {
            __Message = aMessage;
            __ClientChannel = aClientChannel;
            fOverrideInterfaceName = aOverrideInterfaceName;
        }

        protected Proxy(IRemoteService aRemoteService) : this(aRemoteService.Message, aRemoteService.ClientChannel, null)
        {
        }

        protected Proxy(IRemoteService aRemoteService, string aOverrideInterfaceName)
            : this(aRemoteService.Message, aRemoteService.ClientChannel, aOverrideInterfaceName)
        {
        }

        protected IMessage __Message { get; }

        protected IClientChannel __ClientChannel { get; }

        protected IMessage __GetMessage()
        {
            return __Message;
        }

        protected abstract string __GetInterfaceName();

        protected string __GetActiveInterfaceName()
        {
            return fOverrideInterfaceName ?? __GetInterfaceName();
        }
    }

    /// <summary>Base of the client-side event sink invokers (static Invoke_&lt;event&gt; methods).</summary>
    public abstract class EventSinkInvoker
    {
    }

    /// <summary>The handlers registered on the client for one event sink.</summary>
    public interface IROEventSinkHandlers
    {
        int Count { get; }
        object this[int aIndex] { get; }
    }
}
