/*
 * Serializable exception type with the three standard constructors plus a serialization
 * constructor, each passing its arguments straight to the QuasaRiaException base.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;

namespace QuasaRia.Core.Olap.Reports
{
    [Serializable]
    public class NoVisibleColumnsException : QuasaRiaException
    {
        public NoVisibleColumnsException()
        {
        }

        public NoVisibleColumnsException(string message) : base(message)
        {
        }

        public NoVisibleColumnsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used during deserialization; any field added to this type would need to be read back
        /// here.
        /// </summary>
        protected NoVisibleColumnsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
