/*
 * Writes batches of Serilog events into the repository's log. Each event becomes an entry with
 * level, source context, rendered message, exception text and string-valued properties, and the
 * whole batch is appended in one call. Nothing is written when no repository service is registered
 * or its version is below 20. A failed append is discarded without being raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Repository;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// This is an in-house developed implementation of a Serilog log event recipient. It is enough to be plugged into the Serilog's logging pipeline.
    ///  Emitted log events are to applied to the QuasaRia repository.
    /// </summary>
    public class RepositoryLogEventSink : IBatchedLogEventSink
    {
        /// <summary>
        /// The :l specifier renders string values without quotation marks, so the stored message
        /// reads as plain text.
        /// </summary>
        static readonly MessageTemplateTextFormatter formatter = new MessageTemplateTextFormatter("{Message:l}", null);

        public RepositoryLogEventSink()
        {
            // Construction fails the contract check in any application other than the server.
            Contract.Requires(ApplicationInfo.Instance.ApplicationCode == QuasaRiaApplication.QuasaRiaServer,
                $"{nameof(RepositoryLogEventSink)} should only be used by QuasaRia Server.");
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            if (IocContainer.Instance.TryGetService<IQuasaRiaRepository>(out IQuasaRiaRepository quasaRiaRepo))
            {
                if (quasaRiaRepo.RepositoryVersion < 20)
                {
                    //older repos do not have the LogEntries table
                    return;
                }
                IEnumerable<LogEntryModel> logEntries = batch.Select(CreateLogEntry);
                try
                {
                    await quasaRiaRepo.Log.Append(logEntries);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// An empty batch needs no work.
        /// </summary>
        public Task OnEmptyBatchAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Date is when the entry is built, in UTC, not the event's own timestamp. Exception stays
        /// an empty string, not null, when the event has none.
        /// </summary>
        static LogEntryModel CreateLogEntry(LogEvent logEvent)
        {
            var logEntry = new LogEntryModel()
            {
                LogLevel = logEvent.Level.ToMicrosoftLoggingLevel(),
                Logger = LoggingFilter.GetLogSourceContext(logEvent),
                Date = DateTime.UtcNow,
                Exception = String.Empty,
                Properties = ConvertPropertiesToDictionary(logEvent),
            };

            using (var writer = new StringWriter())
            {
                formatter.Format(logEvent, writer);
                logEntry.Message = writer.ToString();
            }

            if (logEvent.Exception != null)
            {
                logEntry.Exception = logEvent.Exception.ToString();
            }
            return logEntry;
        }

        private static Dictionary<string, string> ConvertPropertiesToDictionary(LogEvent logEvent)
        {
            // Each property value is flattened to a string by GetStringValue.
            return logEvent.Properties.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.GetStringValue());
        }
    }
}
