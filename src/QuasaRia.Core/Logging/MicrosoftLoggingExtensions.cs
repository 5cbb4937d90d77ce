/*
 * Extends ILogger with helpers that defer costly work until the level is known to be enabled,
 * shortcuts for opening property scopes, and a converter from the application's own level names or
 * digits to Microsoft log levels. The deferred helpers take delegates instead of values, so
 * building arguments or a message costs nothing when the level is filtered out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Logging
{
    public static class MicrosoftLoggingExtensions
    {
        /// <summary>
        /// Trace counterpart of LogDebugOnly below: the delegates run only after IsEnabled passes.
        /// </summary>
        public static void LogTraceOnly(
            this ILogger logger,
            string messageTemplate,
            params Func<object>[] args) //This will perform filter check first prior to logging.
        {
            if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Trace))
            {
                // Each delegate result is turned into a string, and the string array binds
                // directly as the params object array, so each value fills one template
                // placeholder in order rather than the whole array counting as a single argument.
                logger.LogTrace(messageTemplate, args.Select(x => x().ToString()).ToArray());
            }
        }

        /// <summary>
        /// Debug level logging with param overload.
        /// Use for param statements that may be heavy to convert to string.
        /// </summary>
        public static void LogDebugOnly(
            this ILogger logger,
            string messageTemplate,
            params Func<object>[] args) //This will perform filter check first prior to logging.
        {
            if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                // Same argument handling as the trace helper: delegates are invoked here and not
                // before.
                logger.LogDebug(messageTemplate, args.Select(x => x().ToString()).ToArray());
            }
        }

        /// <summary>
        /// Supported by Serilog.
        /// foreach (var results in result.Results){
        ///     using (log.BeginScope("{BindingVariable}", results.BindingVariable))
        ///     {
        ///         responses.Add(ExecuteResult(ResultEnumerationMode.Batch, results, userParameters));
        ///     }
        /// }
        /// </summary>
        public static IDisposable BeginScope(
            this ILogger logger,
            IEnumerable<KeyValuePair<string, object>> properties)
        {
            // This binds to the ILogger instance method BeginScope with the sequence as state, not
            // back to this extension, so it does not recurse; how the pairs become scope
            // properties is up to the logging provider.
            return logger.BeginScope(properties);
        }

        public static IDisposable BeginScope(
            this ILogger logger,
            string propertyKey,
            object propertyValue)
        {
            // Wraps the single pair into a one-element array so it takes the same path as the
            // sequence overload.
            return BeginScope(logger, new[] { new KeyValuePair<string, object>(propertyKey, propertyValue) });
        }

        /// <summary>
        /// The message delegate is invoked only when Debug is enabled.
        /// </summary>
        public static void LogDebugOnly(
            this ILogger logger, 
            Func<string> messageFunc) //This will perform filter check first prior to logging.
        {
            if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                logger.LogDebug(messageFunc());
            }
        }

        /// <summary>
        /// Names compare case-insensitively while digits must match exactly; for example "WARN" and
        /// "2" give Warning, but "Warning", "Trace", "5" and null match nothing and return
        /// defaultValue.
        /// </summary>
        public static Microsoft.Extensions.Logging.LogLevel ToMicrosoftLoggingLevelFromQuasaRia(this string quasaRiaLogLevel,
          Microsoft.Extensions.Logging.LogLevel defaultValue = Microsoft.Extensions.Logging.LogLevel.Information)
        {
            // string.Equals is static, so a null input compares false on every branch instead of
            // throwing.
            if (string.Equals(quasaRiaLogLevel, "Fatal", StringComparison.OrdinalIgnoreCase) || string.Equals(quasaRiaLogLevel, "0"))
            {
                return Microsoft.Extensions.Logging.LogLevel.Critical;
            }
            else if (string.Equals(quasaRiaLogLevel, "Error", StringComparison.OrdinalIgnoreCase) || string.Equals(quasaRiaLogLevel, "1"))
            {
                return Microsoft.Extensions.Logging.LogLevel.Error;
            }
            else if (string.Equals(quasaRiaLogLevel, "Warn", StringComparison.OrdinalIgnoreCase) || string.Equals(quasaRiaLogLevel, "2"))
            {
                return Microsoft.Extensions.Logging.LogLevel.Warning;
            }
            else if (string.Equals(quasaRiaLogLevel, "Info", StringComparison.OrdinalIgnoreCase) || string.Equals(quasaRiaLogLevel, "3"))
            {
                return Microsoft.Extensions.Logging.LogLevel.Information;
            }
            else if (string.Equals(quasaRiaLogLevel, "Debug", StringComparison.OrdinalIgnoreCase) || string.Equals(quasaRiaLogLevel, "4"))
            {
                return Microsoft.Extensions.Logging.LogLevel.Debug;
            }

            // No input maps to Trace or None; those are reachable only through defaultValue.
            return defaultValue;
        }
    }
}
