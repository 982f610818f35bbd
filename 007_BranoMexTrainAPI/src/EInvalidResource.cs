/*
 * Defines an exception type whose four constructors each pass their arguments straight to the
 * matching Exception constructor, adding no state of its own.
 */
namespace BranoMex.Train.API
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class EInvalidResource : Exception
    {
        public EInvalidResource(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data; the base constructor restores the message and
        /// inner exception.
        /// </summary>
        public EInvalidResource(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public EInvalidResource(string message) : base(message)
        {
        }

        public EInvalidResource()
        {
        }
    }
}
