/*
 * Exception for QuasaRia Server demanding authentication, with the usual four constructors. It
 * derives from Exception directly, not from QuasaRiaServerException, so a catch block for that
 * type does not catch it.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.UI.WPF.Helpers.QuasaRiaServer.Exceptions
{
    /// <summary>
    /// The exception that is thrown when QuasaRia Server requires authentication.
    /// </summary>
    [Serializable]
    public class QuasaRiaServerRequiresAuthenticationException : Exception
    {
        public QuasaRiaServerRequiresAuthenticationException()
        {
        }

        public QuasaRiaServerRequiresAuthenticationException(string message) : base(message)
        {
        }

        public QuasaRiaServerRequiresAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets runtime serialization rebuild the exception, as its Serializable attribute
        /// requires.
        /// </summary>
        protected QuasaRiaServerRequiresAuthenticationException(SerializationInfo info, StreamingContext context) : base(
            info, context)
        {
        }
    }
}
