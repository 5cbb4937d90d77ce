/*
 * Holds the add-in's option values for a settings view: Load copies them in from SettingsHelper
 * and LoggingLevelSwitches, and Save writes them back. Each setter stores a value and raises a
 * change notification only when it differs from the current one. The two boolean properties act as
 * radio-button views of the drill destination: setting one to true changes the enum property,
 * which then notifies both booleans.
 */
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.Excel.AddIn.Helpers;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.SidePanels;
using QuasaRia.UI.WPF.ViewModels;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    public class ExcelAddInOptionsViewModel : QuasaRiaViewModel
    {
        private ReportControlPaneLocation defaultControlPanelLocation;
        private LogLevel loggingLevel;
        private DrillToReportDestination drillToReportDestination;

        public ReportControlPaneLocation DefaultControlPanelLocation
        {
            get => defaultControlPanelLocation;
            set
            {
                if (value != defaultControlPanelLocation)
                {
                    defaultControlPanelLocation = value;
                    RaisePropertyChanged(nameof(DefaultControlPanelLocation));
                }
            }
        }

        public LogLevel LoggingLevel
        {
            get => loggingLevel;
            set
            {
                if (loggingLevel != value)
                {
                    loggingLevel = value;
                    RaisePropertyChanged(nameof(LoggingLevel));
                }
            }
        }

        public DrillToReportDestination DrillToReportDestination
        {
            get => drillToReportDestination;
            set
            {
                if (value != drillToReportDestination)
                {
                    drillToReportDestination = value;
                    RaisePropertyChanged(nameof(DrillToReportDestination));
                    // Both booleans are derived from this field, so their bindings must be told to
                    // refresh here, or a radio button would keep showing the old choice.
                    RaisePropertyChanged(nameof(IsDrillToReportInNewWorkbook));
                    RaisePropertyChanged(nameof(IsDrillToReportInNewWorksheet));
                }
            }
        }

        public bool IsDrillToReportInNewWorkbook
        {
            get => DrillToReportDestination == DrillToReportDestination.NewWorkbook;
            set
            {
                // A false assignment is ignored, so unchecking a button leaves the destination
                // alone. Example: choosing NewWorksheet sets IsDrillToReportInNewWorksheet to
                // true, the enum becomes NewWorksheet, and IsDrillToReportInNewWorkbook then reads
                // false.
                if (value)
                {
                    DrillToReportDestination = DrillToReportDestination.NewWorkbook;
                }
            }
        }

        public bool IsDrillToReportInNewWorksheet
        {
            get => DrillToReportDestination == DrillToReportDestination.NewWorksheet;
            set
            {
                if (value)
                {
                    DrillToReportDestination = DrillToReportDestination.NewWorksheet;
                }
            }
        }

        /// <summary>
        /// Values go through the property setters, so bound controls are notified of any value that
        /// differs from the current one.
        /// </summary>
        public void Load()
        {
            DefaultControlPanelLocation = SettingsHelper.DefaultControlPanelLocation;
            DrillToReportDestination = SettingsHelper.DrillToReportDestination;
            LoggingLevel = LoggingLevelSwitches.QuasaRiaLogLevel;
        }

        public void Save()
        {
            LoggingLevelSwitches.QuasaRiaLogLevel = LoggingLevel;
            SettingsHelper.DefaultControlPanelLocation = DefaultControlPanelLocation;
            SettingsHelper.DrillToReportDestination = DrillToReportDestination;
            // The settings are assigned before this call so that the save sees the new values.
            SettingsHelper.Save();
        }
    }
}
