/*
 * Carries a message text, an error flag and any exceptions behind the message.
 */
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.Helpers.MessagePanel
{
    public class MessageDisplayParams
    {
        public IEnumerable<System.Exception> Exceptions { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; }
    }
}
