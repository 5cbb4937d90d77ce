using QuasaRia.Core.Exceptions;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Helpers.Clipboard
{
    /// <summary>
    /// The clipboard could not be reached (another program may hold it); the message is shown to
    /// the user as a warning.
    /// </summary>
    [Serializable]
    public class ClipboardUnavailableException : QuasaRiaException
    {
        public ClipboardUnavailableException(Exception inner)
            : base("The clipboard is unavailable: another program may be using it. Please try again.", inner)
        {
        }

        protected ClipboardUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
