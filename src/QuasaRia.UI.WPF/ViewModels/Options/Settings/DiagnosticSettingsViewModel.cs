/*
 * Edits two diagnostic settings: the process-wide logging level held in LoggingLevelSwitches, and
 * a boolean flag kept in the application settings store. The logging level is applied to the live
 * switch on Save but is not written to the settings store here.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Settings;
using QuasaRia.SharedClientServices.Logging;

using Microsoft.Extensions.Logging;

using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Options.Settings
{
    public class DiagnosticSettingsViewModel : SettingViewModel
    {
        private LogLevel loggingLevel;
        public LogLevel LoggingLevel
        {
            get { return loggingLevel; }
            set
            {
                if (loggingLevel != value)
                {
                    loggingLevel = value;
                    this.RaisePropertyChanged(() => LoggingLevel);
                }
            }
        }

        private bool debugEpicorApiQueries;
        public bool DebugEpicorApiQueries
        {
            get { return debugEpicorApiQueries; }
            set
            {
                if (DebugEpicorApiQueries != value)
                {
                    debugEpicorApiQueries = value;
                    this.RaisePropertyChanged(() => DebugEpicorApiQueries);
                }
            }
        }

        public override void Load()
        {
            // Writes the field directly, so no change notification for LoggingLevel is raised when
            // loading.
            loggingLevel = LoggingLevelSwitches.QuasaRiaLogLevel;
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();

            DebugEpicorApiQueries = settings.Get("DebugEpicorApiQueries", defaultValue: false);
        }

        public override void Save()
        {
            // The switch is touched only when the level differs from the current one. The old and
            // new levels are logged as a warning before the change, so the entry is written under
            // the old level.
            if (loggingLevel != LoggingLevelSwitches.QuasaRiaLogLevel)
            {
                IocContainer.Instance.Get<ILogger<DiagnosticSettingsViewModel>>().LogWarning("Changing Logging Level from {ExistingLogLevel} to {NewLogLevel}", LoggingLevelSwitches.QuasaRiaLogLevel, loggingLevel);
                LoggingLevelSwitches.QuasaRiaLogLevel = loggingLevel;
            }
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();

            settings.Set("DebugEpicorApiQueries", DebugEpicorApiQueries);
        }
    }
}
