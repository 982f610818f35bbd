/*
 * Defines an exception type with the four usual Exception constructors, each passing its arguments
 * straight to the base class.
 */
using System;
using System.Runtime.InteropServices;

namespace IdeBridge
{
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class IdeInitializationException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from serialized data by letting the base constructor restore its
        /// message and inner exception.
        /// </summary>
        public IdeInitializationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public IdeInitializationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public IdeInitializationException(string message) : base(message)
        {
        }

        public IdeInitializationException()
        {
        }
    }
}
