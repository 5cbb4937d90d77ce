using QuasaRia.Core.Logging;
using QuasaRia.Core.RuntimeInfo;
using Microsoft.Extensions.Logging;
using Serilog.Events;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// Filters shared by all the sinks.
    /// </summary>
    public static class LoggingFilter
    {
        // Note: This filter does not apply on deployed apps, so DEBUG only.
        public static bool ByLoggingLevelSwitches(LogEvent logEvent)
        {
            // Outside debug builds every event passes; only the Serilog minimum levels apply.
            if (!ConfigurationMode.IsDebug)
            {
                return true;
            }

            return LoggingFilter.BySwitches(LoggingLevelSwitches.QuasaRiaLogLevel, LoggingLevelSwitches.OtherLogLevel, logEvent);
        }

        /// <summary>
        /// Chooses the threshold by source: QuasaRia-prefixed or missing source uses the first
        /// level, any other the second.
        /// </summary>
        public static bool BySwitches(LogLevel quasaRiaLogsLevel, LogLevel otherLogsLogLevel, LogEvent logEvent)
        {
            var logEventLevel = logEvent.Level.ToMicrosoftLoggingLevel();

            // If the log level is below both log levels then it cannot be active.
            if (logEventLevel < quasaRiaLogsLevel && logEventLevel < otherLogsLogLevel)
            {
                return false;
            }

            // Get the log source
            var sourceContext = GetLogSourceContext(logEvent);

            var quasaRiaTargetLevel = true;

            // An event with no SourceContext is treated as a QuasaRia event.
            if (!string.IsNullOrEmpty(sourceContext))
            {
                // Prefix match is ordinal and case-sensitive.
                quasaRiaTargetLevel = sourceContext.StartsWith("QuasaRia", System.StringComparison.Ordinal);
            }

            var logLevelToCheck = quasaRiaTargetLevel ? quasaRiaLogsLevel : otherLogsLogLevel;

            return logEventLevel >= logLevelToCheck;
        }

        /// <summary>
        /// Returns null when the event has no SourceContext property.
        /// </summary>
        public static string GetLogSourceContext(LogEvent logEvent)
        {
            var sourceContext = default(string);

            if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContextValue))
            {
                return sourceContextValue.GetStringValue();
            }

            return sourceContext;
        }
    }
}
