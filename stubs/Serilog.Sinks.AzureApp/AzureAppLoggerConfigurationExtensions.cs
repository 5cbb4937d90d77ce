// Stand-in for Serilog.Sinks.AzureApp: writes events to the process's trace listeners, which the
// Azure App Service log stream reads.
using System.Diagnostics;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class AzureAppLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AzureApp(this LoggerSinkConfiguration sinkConfiguration, string outputTemplate)
        {
            return sinkConfiguration.Sink(new TraceSink(new MessageTemplateTextFormatter(outputTemplate)));
        }

        private sealed class TraceSink : ILogEventSink
        {
            private readonly ITextFormatter formatter;

            internal TraceSink(ITextFormatter formatter)
            {
                this.formatter = formatter;
            }

            public void Emit(LogEvent logEvent)
            {
                var writer = new StringWriter();
                this.formatter.Format(logEvent, writer);
                Trace.Write(writer.ToString());
            }
        }
    }
}
