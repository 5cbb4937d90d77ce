using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Logging;
using QuasaRia.Core.RuntimeInfo;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using System;
using System.IO;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// Configure Serilog.
    /// </summary>
    public class LoggingConfigurator
    {
        /// <summary>
        /// Adds settings-driven sinks, enrichers and level switches to a configuration the caller
        /// later builds.
        /// </summary>
        private readonly LoggerConfiguration loggerConfiguration;
        private readonly LoggingAppSettings loggingAppSettings;
        private const string OutputTemplateConsoleDebug = "{Timestamp:HH:mm:ss.fff} {Level:u3} {AppName}: {Message:lj}{NewLine}{Exception}";

        public LoggingConfigurator(IServiceProvider serviceProvider, LoggerConfiguration loggerConfiguration)
        {
            this.loggerConfiguration = loggerConfiguration;
            // Throws if the logging options are not registered.
            this.loggingAppSettings = serviceProvider.GetRequiredService<IOptions<LoggingAppSettings>>().Value;
        }

        /// <summary>
        /// This should be called once in the Main entry method for an application at the earliest point so it's present while the application is initialized.
        /// </summary>
        public static void ConfigureInitialStaticLogger()
        {
            // Bootstrap logger with fixed sinks and default levels, replaced once the full
            // configuration is built.
            LoggerConfiguration config = new LoggerConfiguration().WriteTo
                .Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo
                .Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");

            if (EnvironmentVars.Azure.IsAzureCloudDeployment())
            {
                config.WriteTo.AzureApp(outputTemplate: "{Message}{NewLine}{Exception}");
            }

            Log.Logger = config.CreateLogger();
        }

        public void Configure()
        {
            // Must run before the overrides below, because setting the levels also updates the
            // switches they reference.
            ConfigureLogLevelFromAppSettings();

            // Sources prefixed "QuasaRia" follow one switch; every other source follows the other.
            this.loggerConfiguration.MinimumLevel.Override("QuasaRia", LoggingLevelSwitches.QuasaRiaLoggingLevelSwitch);
            this.loggerConfiguration.MinimumLevel.ControlledBy(LoggingLevelSwitches.OtherLoggingLevelSwitch);

            this.loggerConfiguration.Enrich.FromLogContext();
            // Adds the event property store's values to each event.
            this.loggerConfiguration.Enrich.With(new EventPropertyStoreLogEventEnricher());

            ConfigureConsoleSink();

            // Add Azure Sink
            if (EnvironmentVars.Azure.IsAzureCloudDeployment())
            {
                // Each sink is wrapped in the switch filter, which filters only in debug builds.
                this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
                {
                    c.AzureApp(outputTemplate: "{Message}{NewLine}{Exception}");
                });
            }

            ConfigureFileLoggingSink();

            // Add Application Insights Sink
            this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
            {
                c.ApplicationInsights(TelemetryConfigurationProvider.Configuration, TelemetryConverter.Traces);
            });

            // Add QuasaRia Repository Sinks
            ConfigureQuasaRiaServerRepositorySink();

            // In debug builds this runs last, so its minimum levels replace the switch-based ones
            // set above.
            if (ConfigurationMode.IsDebug)
            {
                ConfigureLoggingDuringDevelopment();
            }
        }

        /// <summary>
        /// The server API apps get no console sink.
        /// </summary>
        private void ConfigureConsoleSink()
        {
            //The QuasaRia Server can be restarted remotely. To be able to show the lauch logging in the console we don't want to have console logging by default for the Web Service.
            if (ApplicationInfo.Instance.ApplicationCode == QuasaRia.Core.Applications.QuasaRiaApplication.CloudServerWebFacingApi ||
                ApplicationInfo.Instance.ApplicationCode == QuasaRia.Core.Applications.QuasaRiaApplication.CloudServerApi1 ||
                ApplicationInfo.Instance.ApplicationCode == QuasaRia.Core.Applications.QuasaRiaApplication.CloudServerApi2)
            {
                return;
            }

            this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
            {
                c.Console(outputTemplate: OutputTemplateConsoleDebug);
            });
        }

        /// <summary>
        /// Picks the server-bound sink by application; any unlisted application code throws, so a
        /// new application must be added here.
        /// </summary>
        private void ConfigureQuasaRiaServerRepositorySink()
        {
            switch (ApplicationInfo.Instance.ApplicationCode)
            {
                case Core.Applications.QuasaRiaApplication.CloudServerWebFacingApi:
                case Core.Applications.QuasaRiaApplication.CloudServerApi1:
                case Core.Applications.QuasaRiaApplication.CloudServerApi2:

                    // Default batching options for the server API apps.
                    var batchingOptionsApiSink = new Serilog.Configuration.BatchingOptions();

                    this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
                    {
                        c.Sink(new QuasaRiaServerApiSinkBatched(), batchingOptionsApiSink);
                    });

                    break;

                case Core.Applications.QuasaRiaApplication.QuasaRiaBackgroundWorker:
                    var batchingOptionsFcServer = new Serilog.Configuration.BatchingOptions();

                    this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
                    {
                        c.Sink(new RepositoryLogEventSink(), batchingOptionsFcServer);
                    });

                    break;

                case Core.Applications.QuasaRiaApplication.Cloud:
                case Core.Applications.QuasaRiaApplication.CloudModelDevTool:
                case Core.Applications.QuasaRiaApplication.GatewayService:
                case Core.Applications.QuasaRiaApplication.WorkerService:
                case Core.Applications.QuasaRiaApplication.ReaderWebApp:

                    this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
                    {
                        c.Sink(new QuasaRiaServerApiSinkRealTime());
                    });

                    break;

                // Configuring logging fails outright for an unknown application code.
                default:
                    throw new NotImplementedException(ApplicationInfo.Instance.ApplicationCode.ToString());
            }
        }

        /// <summary>
        /// Only added when EnableFileLogging is set.
        /// </summary>
        private void ConfigureFileLoggingSink()
        {
            if (!this.loggingAppSettings.EnableFileLogging)
            {
                return;
            }

            // * Get Default folder path
            var logFolderPath = FolderHelper.GetDefaultLogFileFolderForApp();

            // * Get File Destination path and append File Name to it
            var logFileName = "Log.txt";
            var logFilePath = Path.Combine(logFolderPath, logFileName);

            // Overrid the default destination path if there is a 'LogFilePath' value set in app.settings
            var optionalLogFilePath = this.loggingAppSettings.LogFilePath;
            // A non-empty LogFilePath replaces the default folder and name entirely.
            if (!string.IsNullOrEmpty(optionalLogFilePath))
            {
                logFilePath = optionalLogFilePath;
            }

            // Written through the static logger, because the logger being configured does not
            // exist yet.
            Log.Information("Logging to file. Path: {Path}", logFilePath);

            this.loggerConfiguration.WriteTo.Conditional(LoggingFilter.ByLoggingLevelSwitches, (c) =>
            {
                // Rolls at 10485760 bytes (10 MB) and keeps 5 files, capping the log at about 50
                // MB.
                c.File(
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3}: {Message:lj}{NewLine}Properties: {Properties:j}{NewLine}{Exception}",
                    path: logFilePath,
                    fileSizeLimitBytes: 10485760,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 5);
            });
        }

        private void ConfigureLogLevelFromAppSettings()
        {
            ConfigureQuasaRiaLogLevel();
            ConfigureOtherLibrariesLogLevel();
        }

        /// <summary>
        /// Reads Logging:LogLevel:Default. Defaults to Information; accepts a Microsoft LogLevel
        /// name first, then a QuasaRia level name.
        /// </summary>
        private void ConfigureQuasaRiaLogLevel()
        {
            var defaultLevel = LogLevel.Information;
            string logLevel = null;
            this.loggingAppSettings.LogLevel?.TryGetValue("Default", out logLevel);

            if (!string.IsNullOrEmpty(logLevel))
            {
                // Try to parse log level as a Microsoft Logging dotnet Log Level. If success then simply use that. They are a perfect match.
                if (Enum.TryParse(logLevel, out LogLevel msLogLevel))
                {
                    defaultLevel = msLogLevel;
                }
                else
                {
                    // Next try to parse as a QuasaRia log level.

                    // Map onto the FC Log Levels
                    defaultLevel = logLevel.ToMicrosoftLoggingLevelFromQuasaRia(LogLevel.None);
                    // None is used as the not-recognised sentinel, so an unknown name throws
                    // instead of disabling logging.
                    if (defaultLevel == LogLevel.None)
                    {
                        throw new InvalidOperationException($"The Logging Level '{logLevel}' is unrecognized. Valid values are: Trace, Debug, Information, Warning or Error.");
                    }
                }
            }

            LoggingLevelSwitches.QuasaRiaLogLevel = defaultLevel;
        }

        /// <summary>
        /// Defaults to Warning and accepts only Microsoft LogLevel names; anything else throws.
        /// </summary>
        private void ConfigureOtherLibrariesLogLevel()
        {
            var defaultLevel = LogLevel.Warning;

            if (!string.IsNullOrEmpty(this.loggingAppSettings.OtherLibrariesLogLevel))
            {
                if (Enum.TryParse(this.loggingAppSettings.OtherLibrariesLogLevel, out LogLevel msLogLevel))
                {
                    defaultLevel = msLogLevel;
                }
                else
                {
                    throw new InvalidOperationException($"The Logging Level '{this.loggingAppSettings.OtherLibrariesLogLevel}' is unrecognized. Valid values are: Trace, Debug, Information, Warning or Error.");
                }
            }

            LoggingLevelSwitches.OtherLogLevel = defaultLevel;
        }

        private void ConfigureLoggingDuringDevelopment()
        {
            // NOTE: If you then change these to higher levels then Console and Debug will show nothing because the controlling switches win for that sink. Showing File occurs because LoggerConfiguration controls the file sink.
            //       That's what allows it to even be tested on.
            this.loggerConfiguration.MinimumLevel.Override("QuasaRia", new LoggingLevelSwitch(LogEventLevel.Verbose));
            // Verbose for QuasaRia sources and Debug otherwise, so events reach the debug sink's
            // filter below.
            this.loggerConfiguration.MinimumLevel.ControlledBy(new LoggingLevelSwitch(LogEventLevel.Debug));

            LogLevel DebugWindowQuasaRiaLogsLevel = LogLevel.Debug;
            LogLevel DebugWindowOtherLogsLevel = LogLevel.Warning;

            // The debug window shows QuasaRia events from Debug and other sources from Warning.
            Func<LogEvent, bool> predicate = log => LoggingFilter.BySwitches(DebugWindowQuasaRiaLogsLevel, DebugWindowOtherLogsLevel, log);

            this.loggerConfiguration.WriteTo.Conditional(predicate, c =>
            {
                c.Debug(outputTemplate: OutputTemplateConsoleDebug);
            });

            // Disable Tracing information for Application logs during development
            // Otherwise we get Console App line like this when reporting events: [11:28:49 INF]  (0) Shutdown complete
            TelemetryDebugWriter.IsTracingDisabled = true;
        }
    }
}
