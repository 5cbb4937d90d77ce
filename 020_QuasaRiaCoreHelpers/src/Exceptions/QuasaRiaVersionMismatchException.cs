using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Exceptions
{
    /// <summary>
    /// The QuasaRia server's version does not match this application's; the message is shown to the
    /// user as a warning.
    /// </summary>
    [Serializable]
    public class QuasaRiaVersionMismatchException : QuasaRiaException
    {
        public QuasaRiaVersionMismatchException(string message) : base(message) { }
        protected QuasaRiaVersionMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
