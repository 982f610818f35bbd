// Stand-in for the remoting SDK's message layer (BranoMex.SDK): a small binary message and its serializer.
// Values are streamed in the order they are written; names are not sent. Default and Native formats encode alike.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BranoMex.SDK.Types;

namespace BranoMex.SDK
{
    /// <summary>A transport end (client or server side) that a message is initialised for.</summary>
    public interface IChannel
    {
    }

    public enum StreamingFormat { Default, Native, AnsiString }

    public enum MessageKind : byte { Request, Response, Event, Exception }

    public interface IMessage
    {
        Guid ClientID { get; set; }
        string InterfaceName { get; }
        string MessageName { get; }

        void InitializeRequestMessage(IChannel aChannel, string aLibraryName, string aInterfaceName, string aMessageName);
        void InitializeResponseMessage(IChannel aChannel, string aLibraryName, string aInterfaceName, string aMessageName);
        void InitializeEventMessage(IChannel aChannel, string aInterfaceName, string aEventName);
        void InitializeExceptionMessage(IChannel aChannel, Exception aException);
        void FinalizeMessage();
        void Clear();

        void Write(string aName, object aValue, Type aType, StreamingFormat aFormat);
        object Read(string aName, Type aType, StreamingFormat aFormat);
        void WriteAnsiString(string aName, string aValue);
        void WriteWideString(string aName, string aValue);
        void WriteInt32(string aName, int aValue);
        void WriteBoolean(string aName, bool aValue);
        string ReadAnsiString(string aName);
        string ReadWideString(string aName);
        int ReadInt32(string aName);
        bool ReadBoolean(string aName);

        /// <summary>Creates the exception that an exception message carries.</summary>
        Exception ReadException();
        void WriteToStream(Stream aStream);
        void ReadFromStream(Stream aStream);
    }

    /// <summary>Reads and writes values in strict order over a binary stream.</summary>
    public abstract class Serializer
    {
        static readonly Encoding AnsiEncoding = Encoding.GetEncoding(28591);

        MemoryStream fBody;
        BinaryWriter fWriter;
        BinaryReader fReader;

        protected Serializer()
        {
            ResetBody(new MemoryStream());
        }

        public bool RecordStrictOrder
        {
            get { return true; }
        }

        protected void RewindBody()
        {
            fBody.Position = 0;
        }

        protected byte[] BodyToArray()
        {
            return fBody.ToArray();
        }

        protected void ResetBody(MemoryStream aBody)
        {
            fBody = aBody;
            fWriter = new BinaryWriter(fBody, Encoding.UTF8);
            fReader = new BinaryReader(fBody, Encoding.UTF8);
        }

        void WriteBytes(byte[] aBytes)
        {
            fWriter.Write(aBytes == null ? -1 : aBytes.Length);
            if (aBytes != null)
                fWriter.Write(aBytes);
        }

        byte[] ReadBytes()
        {
            int length = fReader.ReadInt32();
            return length < 0 ? null : fReader.ReadBytes(length);
        }

        public void WriteInt32(string aName, int aValue) { fWriter.Write(aValue); }
        public int ReadInt32(string aName) { return fReader.ReadInt32(); }
        public void WriteBoolean(string aName, bool aValue) { fWriter.Write(aValue); }
        public bool ReadBoolean(string aName) { return fReader.ReadBoolean(); }
        public void WriteDateTime(string aName, DateTime aValue) { fWriter.Write(aValue.ToBinary()); }
        public DateTime ReadDateTime(string aName) { return DateTime.FromBinary(fReader.ReadInt64()); }

        public void WriteAnsiString(string aName, string aValue)
        {
            WriteBytes(aValue == null ? null : AnsiEncoding.GetBytes(aValue));
        }

        public string ReadAnsiString(string aName)
        {
            byte[] bytes = ReadBytes();
            return bytes == null ? null : AnsiEncoding.GetString(bytes);
        }

        public void WriteWideString(string aName, string aValue)
        {
            WriteBytes(aValue == null ? null : Encoding.Unicode.GetBytes(aValue));
        }

        public string ReadWideString(string aName)
        {
            byte[] bytes = ReadBytes();
            return bytes == null ? null : Encoding.Unicode.GetString(bytes);
        }

        /// <summary>Writes a Binary, an array or a complex type; null is marked by a leading flag.</summary>
        public void Write(string aName, object aValue, Type aType, StreamingFormat aFormat)
        {
            fWriter.Write(aValue != null);
            if (aValue == null)
                return;
            if (aType == typeof(Binary))
                WriteBytes(((Binary)aValue).ToArray());
            else if (aType == typeof(Guid))
                fWriter.Write(((Guid)aValue).ToByteArray());
            else if (aType.IsArray)
            {
                Array array = (Array)aValue;
                fWriter.Write(array.Length);
                foreach (object item in array)
                    Write(aName, item, aType.GetElementType(), aFormat);
            }
            else if (typeof(ComplexType).IsAssignableFrom(aType))
                ((ComplexType)aValue).WriteComplex(this);
            else
                throw new NotSupportedException("Type not streamable: " + aType.FullName);
        }

        public object Read(string aName, Type aType, StreamingFormat aFormat)
        {
            if (!fReader.ReadBoolean())
                return null;
            if (aType == typeof(Binary))
                return new Binary(ReadBytes());
            if (aType == typeof(Guid))
                return new Guid(fReader.ReadBytes(16));
            if (aType.IsArray)
            {
                Array array = Array.CreateInstance(aType.GetElementType(), fReader.ReadInt32());
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(Read(aName, aType.GetElementType(), aFormat), i);
                return array;
            }
            if (typeof(ComplexType).IsAssignableFrom(aType))
            {
                RemotableAttribute remotable = aType.GetCustomAttribute<RemotableAttribute>();
                ComplexType value = (ComplexType)(remotable?.ActivatorClass != null
                    ? ((TypeActivator)Activator.CreateInstance(remotable.ActivatorClass)).CreateInstance()
                    : Activator.CreateInstance(aType));
                value.ReadComplex(this);
                return value;
            }
            throw new NotSupportedException("Type not streamable: " + aType.FullName);
        }
    }

    /// <summary>
    /// Binary message: a header (kind, client id, interface and message name) and the streamed values.
    /// </summary>
    public class BinMessage : Serializer, IMessage
    {
        public Guid ClientID { get; set; }
        public MessageKind Kind { get; private set; }
        public string InterfaceName { get; private set; }
        public string MessageName { get; private set; }

        void Initialize(MessageKind aKind, string aInterfaceName, string aMessageName)
        {
            Kind = aKind;
            InterfaceName = aInterfaceName;
            MessageName = aMessageName;
            ResetBody(new MemoryStream());
        }

        public void InitializeRequestMessage(IChannel aChannel, string aLibraryName, string aInterfaceName, string aMessageName)
        {
            Initialize(MessageKind.Request, aInterfaceName, aMessageName);
        }

        public void InitializeResponseMessage(IChannel aChannel, string aLibraryName, string aInterfaceName, string aMessageName)
        {
            Initialize(MessageKind.Response, aInterfaceName, aMessageName);
        }

        public void InitializeEventMessage(IChannel aChannel, string aInterfaceName, string aEventName)
        {
            Initialize(MessageKind.Event, aInterfaceName, aEventName);
        }

        public void InitializeExceptionMessage(IChannel aChannel, Exception aException)
        {
            Initialize(MessageKind.Exception, null, aException.GetType().FullName);
            WriteWideString("Message", aException.Message);
        }

        public void FinalizeMessage()
        {
            RewindBody();
        }

        public void Clear()
        {
            Initialize(MessageKind.Request, null, null);
        }

        /// <summary>
        /// Exceptions derived from ServerException are created again by their type name (as coming
        /// from the server); any other is reported as a ServerException naming its type.
        /// </summary>
        public Exception ReadException()
        {
            if (Kind != MessageKind.Exception)
                return null;
            string message = ReadWideString("Message");
            Type type = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                type = type ?? assembly.GetType(MessageName, false);
            if (type == null || !typeof(ServerException).IsAssignableFrom(type))
                return new ServerException(MessageName + ": " + message, true);
            ConstructorInfo constructor = type.GetConstructor(new[] { typeof(string), typeof(bool) });
            if (constructor != null)
                return (Exception)constructor.Invoke(new object[] { message, true });
            constructor = type.GetConstructor(new[] { typeof(string) });
            return (Exception)(constructor != null ? constructor.Invoke(new object[] { message }) : Activator.CreateInstance(type));
        }

        public void WriteToStream(Stream aStream)
        {
            BinaryWriter writer = new BinaryWriter(aStream, Encoding.UTF8);
            writer.Write((byte)Kind);
            writer.Write(ClientID.ToByteArray());
            writer.Write(InterfaceName ?? "");
            writer.Write(MessageName ?? "");
            byte[] body = BodyToArray();
            writer.Write(body.Length);
            writer.Write(body);
            writer.Flush();
        }

        public void ReadFromStream(Stream aStream)
        {
            BinaryReader reader = new BinaryReader(aStream, Encoding.UTF8);
            Kind = (MessageKind)reader.ReadByte();
            ClientID = new Guid(reader.ReadBytes(16));
            InterfaceName = reader.ReadString();
            MessageName = reader.ReadString();
            int length = reader.ReadInt32();
            ResetBody(new MemoryStream(reader.ReadBytes(length)));
        }
    }
}
