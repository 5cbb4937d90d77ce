using Microsoft.Extensions.Logging;
using Serilog.Core;
using Serilog.Events;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// A 'LoggingLevelSwitch' gives the dymamic ability to change the 'Minimum Log Level' of a Serilog logger. Useful for configurability e.g. in development.
    /// </summary>
    public static class LoggingLevelSwitches
    {
        // The logging switches below primarily _control_ the logging levels for the different log sources. It does not have to be used to control the 'out of the box' configuration.

        // The main logging level switch for 'Serilog'. Allows for QuasaRia logs to appear at one level, but other libraries' logs at another
        internal static LoggingLevelSwitch QuasaRiaLoggingLevelSwitch { get; } = new LoggingLevelSwitch(LogEventLevel.Information);

        /// <summary>
        /// Starts at Information; the configurator resets both switches from settings.
        /// </summary>
        internal static LoggingLevelSwitch OtherLoggingLevelSwitch { get; } = new LoggingLevelSwitch(LogEventLevel.Information);

        // Non-serilog switches

        private static LogLevel quasaRiaLogLevel;
        /// <summary>
        /// Setting either level pushes both into the Serilog switches at once, so changes apply to
        /// running loggers.
        /// </summary>
        public static LogLevel QuasaRiaLogLevel
        {
            get => quasaRiaLogLevel;
            set
            {
                quasaRiaLogLevel = value;
                ConfigureLoggingLevelSwitches();
            }
        }

        /// <summary>
        /// Before any set, both backing fields are Trace (0), the enum default.
        /// </summary>
        private static LogLevel otherLogLevel;
        public static LogLevel OtherLogLevel
        {
            get => otherLogLevel;
            set
            {
                otherLogLevel = value;
                ConfigureLoggingLevelSwitches();
            }
        }

        // -------- Utils ---------
        private static void ConfigureLoggingLevelSwitches()
        {
            // None maps to Fatal, so a switch set to None still lets Fatal events through.
            QuasaRiaLoggingLevelSwitch.MinimumLevel = QuasaRiaLogLevel.ToSerilogLoggingLevel();
            OtherLoggingLevelSwitch.MinimumLevel = OtherLogLevel.ToSerilogLoggingLevel();
        }
    }
}
