// Stand-in for the remoting SDK's server side (BranoMex.SDK.Server): services, their activators and invokers.
using System;
using System.ComponentModel;

namespace BranoMex.SDK.Server
{
    public enum ResponseOptions
    {
        NoEventQueueFlush,
        /// <summary>The caller's queued events travel back with the response.</summary>
        FlushEventQueue
    }

    /// <summary>The channel a request came in on, handed to the invokers.</summary>
    public interface IServerChannelInfo
    {
    }

    /// <summary>Publishes a service under Name; InvokerClass holds its static Invoke_&lt;method&gt; methods.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public Type InvokerClass { get; set; }
        public Type ActivatorClass { get; set; }
    }

    public abstract class ServiceActivator
    {
        public abstract IROService CreateInstance();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InvokerAttribute : Attribute
    {
    }

    public abstract class Invoker
    {
    }

    /// <summary>Base of the services: one instance per call, with the caller's id and session.</summary>
    public abstract class Service : Component, IROService
    {
        public Guid SessionID { get; set; }

        public ISession Session { get; set; }
    }
}

namespace BranoMex.SDK.Server.ClassFactories
{
    /// <summary>A new service instance is created for each call and disposed after it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StandardClassFactoryAttribute : Attribute
    {
    }
}
