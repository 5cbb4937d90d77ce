using System.Diagnostics;

namespace QuasaRia.UI.WPF.Helpers.DataBinding
{
    public class DebugTraceListener : TraceListener
    {
        // This Class is needed to break the debugger on any WPF binding failures
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            // Every completed trace line stops an attached debugger; partial Write calls are
            // ignored.
            Debugger.Break();
        }
    }
}
