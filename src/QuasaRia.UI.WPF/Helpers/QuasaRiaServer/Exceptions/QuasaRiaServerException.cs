using System;
using System.Runtime.Serialization;

namespace QuasaRia.UI.WPF.Helpers.QuasaRiaServer.Exceptions
{
    /// <summary>
    /// The exception that is thrown when there is an error communicating with QuasaRia Server.
    /// </summary>
    [Serializable]
    public class QuasaRiaServerException : Exception
    {
        public QuasaRiaServerException()
        {
        }

        public QuasaRiaServerException(string message) : base(message)
        {
        }

        public QuasaRiaServerException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Needed by [Serializable] so the exception can be restored from serialized data; derived
        /// types can chain to it.
        /// </summary>
        protected QuasaRiaServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
