// Stand-in for the remoting SDK's data types (BranoMex.SDK.Types, .Exceptions, .Helpers, .Reflection).
using System;
using System.IO;

namespace BranoMex.SDK.Types
{
    /// <summary>Binary data; streamed as its whole content (ToArray), wherever its position is.</summary>
    public class Binary : MemoryStream
    {
        public Binary()
        {
        }

        public Binary(byte[] aData)
        {
            if (aData != null)
                Write(aData, 0, aData.Length);
            Position = 0;
        }

        public void Write(byte[] aBuffer, int aCount)
        {
            Write(aBuffer, 0, aCount);
        }
    }

    /// <summary>A structure that streams its own fields.</summary>
    public abstract class ComplexType
    {
        public abstract void ReadComplex(Serializer aSerializer);
        public abstract void WriteComplex(Serializer aSerializer);
    }
}

namespace BranoMex.SDK.Exceptions
{
    /// <summary>Raised when a call needs a session (e.g. a login) that the caller does not have.</summary>
    public class SessionNotFoundException : ServerException
    {
        public SessionNotFoundException() : base("Session not found")
        {
        }
    }
}

namespace BranoMex.SDK.Helpers
{
    public static class BinHelpers
    {
        /// <summary>The value as 4 bytes, least significant first.</summary>
        public static byte[] Int32ToBuffer(int aValue)
        {
            return new[] { (byte)aValue, (byte)(aValue >> 8), (byte)(aValue >> 16), (byte)(aValue >> 24) };
        }
    }
}

namespace BranoMex.SDK.Reflection
{
    /// <summary>Names an event sink interface and the client-side invoker of its events.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class EventSinkAttribute : Attribute
    {
        public string Name { get; set; }
        public Type InvokerClass { get; set; }
    }
}
