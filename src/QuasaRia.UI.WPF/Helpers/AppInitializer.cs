/*
 * Runs the desktop client's startup steps in a fixed order: upgrading stored user settings, fixing
 * the debug mode from settings, building the global logger, choosing the WPF render mode, loading
 * the server URL, recording the benchmark switch and the machine name, then logging completion.
 * The closing debug message goes through the global Serilog logger, so it depends on
 * ConfigureLogging having run earlier in the same call. All collaborators arrive through the
 * constructor, and each step acts on shared settings or static state rather than returning
 * anything.
 */
using System;
using System.Linq;
using System.Windows.Media;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Logging;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.UI.WPF.Helpers.QuasaRiaServer;
using Microsoft.Extensions.Logging;
using Serilog;

namespace QuasaRia.UI.WPF.Helpers
{
    public class AppInitializer
    {
        private readonly IAppSettings appSettings;
        private readonly ISecurityInfo securityInfo;
        private readonly IServiceProvider services;
        private readonly ServerUrlManager serverUrlManager;
        private readonly ILoggerFactory loggerFactory;

        public AppInitializer(
            IAppSettings appSettings,
            ISecurityInfo securityInfo,
            IServiceProvider services,
            ServerUrlManager serverUrlManager,
            ILoggerFactory loggerFactory)
        {
            this.appSettings = appSettings;
            this.securityInfo = securityInfo;
            this.services = services;
            this.serverUrlManager = serverUrlManager;
            this.loggerFactory = loggerFactory;
        }

        public void Initialize()
        {
            QuasaRia.UI.WPF.Properties.Settings.Default.UpgradeUserSettingsIfRequired();

            ConfigurationMode.DetermineIsDebug(appSettings);

            ConfigureLogging();

            // default (GPU) is better, but has issues with remote desktop connections and certain graphics cards.
            RenderOptions.ProcessRenderMode = appSettings.Get("UseHardwareAcceleration", false)
                ? System.Windows.Interop.RenderMode.Default
                : System.Windows.Interop.RenderMode.SoftwareOnly;

            serverUrlManager.LoadServerUrl();

            // The switch must match a command-line argument exactly, using case-sensitive string
            // equality; it only ever turns the setting on, and without it the stored value is left
            // as it was.
            if (Environment.GetCommandLineArgs().Contains("/BenchmarksEnabled"))
            {
                appSettings.Set("BenchmarksEnabled", true);
            }

            // The current machine name is copied onto the shared security info, so it is available
            // there after startup.
            securityInfo.MachineName = Environment.MachineName;

            var appName = ApplicationInfo.Instance.ApplicationName;
            Log.Debug("{App} has been initialized.", appName);
        }

        /// <summary>
        /// LoggingConfigurator fills the Serilog configuration from the service provider before
        /// CreateLogger runs, and the result replaces the process-wide Log.Logger.
        /// </summary>
        private void ConfigureLogging()
        {
            var loggerConfiguration = new LoggerConfiguration();
            new LoggingConfigurator(services, loggerConfiguration)
                .Configure();
            Log.Logger = loggerConfiguration.CreateLogger();

            // The injected Microsoft.Extensions.Logging factory is also registered with the static
            // holder, so both logging entry points are set once this returns.
            StaticLoggerFactory.SetLoggerFactory(loggerFactory);
        }
    }
}
