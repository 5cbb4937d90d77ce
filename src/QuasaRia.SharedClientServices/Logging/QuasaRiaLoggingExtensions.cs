using QuasaRia.Core.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Events;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// Registers the logging adapter, the scoped property store and enricher, and binds the
    /// "Logging" configuration section to LoggingAppSettings.
    /// </summary>
    public static class QuasaRiaLoggingExtensions
    {
        /// <summary>
        /// If a service which needs logging requests it then it will get a class which implements <see cref="IOldLogger"/>,
        /// and that class will be given an <see cref="ILogger"/> which can be used to actually write the logging.
        /// </summary>
        public static IServiceCollection AddCoreLoggingServices(this IServiceCollection services, IConfiguration configuration)
        {
            // Provides a transient implementation of an oldlogger  provides a transient so that the log is not reused, e.g. a service

            services.AddTransient<IOldLogger, QuasaRiaLoggerToMicrosoftLogging>();

            // Scoped so each scope gets its own store and enricher, letting per-scope event
            // properties stay apart.
            services.AddScoped<IEventPropertyStore, EventPropertyStore>();
            services.AddScoped<LogEventEnricher, LogEventEnricher>();

            // Configure settings
            services.Configure<LoggingAppSettings>(configuration.GetSection("Logging"));

            return services;
        }

        /// <summary>
        /// Direct cast: both enums run Verbose/Trace=0 up to Fatal/Critical=5 in the same order.
        /// </summary>
        public static LogLevel ToMicrosoftLoggingLevel(this LogEventLevel logEventLevel) => (LogLevel)logEventLevel;

        /// <summary>
        /// LogLevel.None (6) has no Serilog counterpart, so it maps to Fatal, the highest Serilog
        /// level; every other value casts straight across.
        /// </summary>
        public static LogEventLevel ToSerilogLoggingLevel(this LogLevel logLevel) => logLevel == LogLevel.None ? LogEventLevel.Fatal : (LogEventLevel)logLevel;      
    }
}
