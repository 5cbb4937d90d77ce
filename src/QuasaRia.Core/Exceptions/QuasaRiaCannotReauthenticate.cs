using System;

namespace QuasaRia.Core.Exceptions
{
    /// <summary>
    /// Exception thrown when the client is unable to reauthenticate against the server
    /// </summary>
    public class QuasaRiaCannotReauthenticate : Exception
    {
        /// <summary>
        /// Derives from Exception directly, so catches of QuasaRiaException won't see it.
        /// </summary>
        public QuasaRiaCannotReauthenticate(string message) : base(message) { }
    }
}
