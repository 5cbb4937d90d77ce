using QuasaRia.Core;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using Serilog.Events;
using Serilog.Formatting.Display;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// Shared helpers for sinks that send log entries to the server API.
    /// </summary>
    public abstract class QuasaRiaServerApiSinkBase
    {
        /// <summary>
        /// Returns false unless the container holds a connection and it is authenticated, so sinks
        /// skip sending before login.
        /// </summary>
        protected bool TryGetValidApiConnection(out QuasaRiaServerApiConnection apiConnection)
        {
            apiConnection = null;

            bool found = IocContainer.Instance.TryGetService(out QuasaRiaServerApiConnection cachedConnection);

            if (found && cachedConnection.IsAuthenticated)
            {
                apiConnection = cachedConnection;
            }

            return apiConnection != null;
        }

        /// <summary>
        /// Builds the wire model for one event; Date is the send time in UTC, not the event's own
        /// timestamp.
        /// </summary>
        protected LogEntryModel CreateLogEntry(LogEvent logEvent)
        {
            var model = new LogEntryModel
            {
                Date = DateTime.UtcNow,
                Exception = string.Empty,
                LogLevel = logEvent.Level.ToMicrosoftLoggingLevel(),
                Logger = LoggingFilter.GetLogSourceContext(logEvent),
                Message = logEvent.RenderMessage(),
                Properties = GetProperties(logEvent)
            };

            // Overwrites the rendered message with the literal-format rendering, so string
            // arguments appear without quotes.
            using (var writer = new StringWriter())
            {
                formatter.Format(logEvent, writer);
                model.Message = writer.ToString();
            }

            // Exception stays an empty string rather than null when the event carries none.
            if (logEvent.Exception != null)
            {
                model.Exception = logEvent.Exception.ToString();
            }

            return model;
        }

        // The input will be complex log event properties e.g. args can be sent as scalar objects. To make appropriate for a string message going over http to the server them 
        // convert it to string in a way that is appropriate e.g.value of a string would not have its quotes represented in the ToString() but would when converting to a string value.
        private static Dictionary<string, string> GetProperties(LogEvent logEvent) => logEvent.Properties.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.GetStringValue());

        // This strips off formatting characters e.g. {Arg}
        private static readonly MessageTemplateTextFormatter formatter = new MessageTemplateTextFormatter("{Message:l}");
    }
}
