using System;

namespace QuasaRia.Core.Exceptions
{
    /// <summary>
    /// The client and the QuasaRia Server differ in version; its message is shown to the user as a warning.
    /// </summary>
    [Serializable]
    public class QuasaRiaVersionMismatchException : QuasaRiaException
    {
        public QuasaRiaVersionMismatchException(string message) : base(message) { }
    }
}
