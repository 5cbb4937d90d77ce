/*
 * Collects diagnostic facts for the diagnostics page. DiagnosticsViewModeFactory receives the host
 * environment, configuration, browser culture service and embedded mode service by injection.
 * Build combines three parts into a read-only DiagnosticsViewModel: name/value pairs about the
 * build and hosting environment, and name/value pairs about the user's browser culture and
 * embedded mode. The third part is the configuration debug view, which is replaced by an
 * explanatory message unless ConfigurationMode.IsDebug is true. Each Build call reads current
 * values afresh, and nothing is cached between calls.
 */
using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.WebReader.Components.BrowserCurrentCulture;
using QuasaRia.WebReader.Components.EmbeddedReports;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.Diagnostics;
using System.Reflection;

namespace QuasaRia.WebReader.WebApp.Diagnostics
{
    public class DiagnosticsViewModeFactory
    {
        private readonly IHostEnvironment hostEnvironment;
        private readonly IConfiguration configuration;
        private readonly BrowserCurrentCultureService browserCurrentCultureService;
        private readonly IEmbeddedModeService embeddedModeService;
        

        public DiagnosticsViewModeFactory(IHostEnvironment hostEnvironment, IConfiguration configuration,
            BrowserCurrentCultureService browserCurrentCultureService, IEmbeddedModeService embeddedModeService)
        {
            this.hostEnvironment = hostEnvironment;
            this.configuration = configuration;
            this.browserCurrentCultureService = browserCurrentCultureService;
            this.embeddedModeService = embeddedModeService;
        }

        public DiagnosticsViewModel Build()
        {
            var appSettings = GenerateAppSettings();

            var userBrowserSettings = GenerateUserBrowserSettings();


            // The message names the setting through nameof, so renaming the IsDebug property keeps
            // this text in step.
            var resolvedAppSettings = "Information redacted - " +
                                      $"enable `{nameof(ConfigurationMode.IsDebug)}` in App Settings " +
                                      $"to see the resolved app settings."; 
            // The redacted message is the default. It is overwritten only when IsDebug is true and
            // the injected configuration is an IConfigurationRoot, because GetDebugView is defined
            // on the root. With IsDebug true but some other IConfiguration, the redacted text is
            // still shown.
            if(ConfigurationMode.IsDebug == true)
            {
                //Only show the resolved settings when debug mode is true
                if (configuration is IConfigurationRoot rootConfig)
                {
                    // GetDebugView produces a multi-line listing of every configuration key, its
                    // resolved value and the provider that supplied it.
                    resolvedAppSettings = rootConfig.GetDebugView();
                }
            }  

            var viewModel = new DiagnosticsViewModel(appSettings,  userBrowserSettings, resolvedAppSettings);

            return viewModel;
        }

        private List<Tuple<string, string>> GenerateUserBrowserSettings()
        {
            var userBrowserSettings = new List<Tuple<string, string>>();
            
            // The culture name is a tag such as en-GB.
            userBrowserSettings.Add(Tuple.Create("Browser Language Code", browserCurrentCultureService.UserCultureInfo.Name));
            userBrowserSettings.Add(Tuple.Create("Embedded Mode", embeddedModeService.ViewReportMode.ToString()));

            return userBrowserSettings;
        }

        private List<Tuple<string, string>> GenerateAppSettings()
        {
            // This inspects the assembly that contains this factory, so the reported build type
            // reflects how the web app itself was compiled, not any referenced library.
            var assembly = typeof(DiagnosticsViewModeFactory).Assembly;
            
            var buildType = "Unknown";
            // GetBuildType yields 0 or 1 for the two known cases, and any other value leaves the
            // text as "Unknown".
            switch (GetBuildType(assembly))
            {
                case 0:
                    buildType = "Release";
                    break;
                case 1:
                    buildType = "Debug";
                    break;
            }

            var appSettings = new List<Tuple<string, string>>();

            appSettings.Add(Tuple.Create("Build Number", ApplicationInfo.Instance.BuildNumber));
            appSettings.Add(Tuple.Create("Build Type", buildType));            
            appSettings.Add(Tuple.Create("Is 64-bit", Environment.Is64BitProcess.ToString()));
            appSettings.Add(Tuple.Create("Environment Name", hostEnvironment.EnvironmentName));
            appSettings.Add(Tuple.Create("Is Debug", ConfigurationMode.IsDebug.ToString()));
            appSettings.Add(Tuple.Create("Content Root Path", hostEnvironment.ContentRootPath));

            // Six fixed entries come first, then this flag. The three Azure entries are added only
            // when it is true, giving ten entries on Azure and seven elsewhere.
            var isAzureCloudDeployment = EnvironmentVars.Azure.IsAzureCloudDeployment();
            appSettings.Add(Tuple.Create("Is Azure Cloud Deployment", isAzureCloudDeployment.ToString()));
            if (isAzureCloudDeployment)
            {
                appSettings.Add(Tuple.Create("Azure Website Name", EnvironmentVars.Azure.WebsiteName));
                appSettings.Add(Tuple.Create("Azure Region Name", EnvironmentVars.Azure.RegionName));
                appSettings.Add(Tuple.Create("Azure Website Instance Id", EnvironmentVars.Azure.WebsiteInstanceId));
            }
            
            return appSettings;
        }
        
        /// <summary>
        /// The result comes from the assembly's DebuggableAttribute. With none present the result
        /// is 0 (Release). Otherwise the first attribute alone decides: 1 (Debug) when it disables
        /// the JIT optimizer, 0 when it does not.
        /// </summary>
        private static int GetBuildType(Assembly assembly)
        {
            var attributes = assembly.GetCustomAttributes(typeof(DebuggableAttribute), false).OfType<DebuggableAttribute>();
            if (!attributes.Any()) { return 0; }
            foreach (var attribute in attributes)
            {
                if (attribute.IsJITOptimizerDisabled) { return 1; }
                return 0;
            }
            return -1;
        }
    }

    /// <summary>
    /// Values are set once in the constructor and exposed read-only. The page renders the two lists
    /// as bold-name entries and ResolvedAppSettings as line-preserving text.
    /// </summary>
    public class DiagnosticsViewModel
    {
        public DiagnosticsViewModel(IEnumerable<Tuple<string, string>> appSettings,
            IEnumerable<Tuple<string, string>> userBrowserSettings, string resolvedAppSettings)
        {
            AppSettings = appSettings;
            UserBrowserSettings = userBrowserSettings;
            ResolvedAppSettings = resolvedAppSettings;
        }

        public IEnumerable<Tuple<string, string>> AppSettings { get; }
        public IEnumerable<Tuple<string, string>> UserBrowserSettings { get; }
        public string ResolvedAppSettings { get; }
    }
}
