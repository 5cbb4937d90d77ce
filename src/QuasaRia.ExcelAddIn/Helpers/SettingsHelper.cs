/*
 * Stores two user preferences, the control panel location and the drill-to-report destination, as
 * enum names in the WPF project's Settings.Default. Getters parse the stored string and fall back
 * to a default. Setters change only the in-memory settings, so Save must be called to keep them.
 */
using System;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.SidePanels;

namespace QuasaRia.Excel.AddIn.Helpers
{
    public static class SettingsHelper
    {
        /// <summary>
        /// Key under which the location's enum name is stored.
        /// </summary>
        private const string ReportControlPanelLocationSettingName = "DefaultControlPanelLocation";
        private const ReportControlPaneLocation DefaultLocation = ReportControlPaneLocation.Right;

        /// <summary>
        /// Gets or sets the default location for the control panels.
        /// </summary>
        /// <value>
        /// The default control panel location.
        /// </value>
        public static ReportControlPaneLocation DefaultControlPanelLocation
        {
            get
            {
                return GetEnumSetting(ReportControlPanelLocationSettingName, DefaultLocation);
            }
            set
            {
                SetEnumSetting(ReportControlPanelLocationSettingName, value);
            }
        }

        private const string DrillToReportDestinationSettingName = "DrillToReportDestination";
        private const DrillToReportDestination DefaultDrillToReportDestination = DrillToReportDestination.NewWorkbook;

        /// <summary>
        /// Gets or sets the default location for drill-to reports.
        /// </summary>
        /// <value>
        /// The default drill-to report destination.
        /// </value>
        public static DrillToReportDestination DrillToReportDestination
        {
            get
            {
                return GetEnumSetting(DrillToReportDestinationSettingName, DefaultDrillToReportDestination);
            }
            set
            {
                SetEnumSetting(DrillToReportDestinationSettingName, value);
            }
        }

        public static void Save()
        {
            // Persists every pending change in Settings.Default, including values set through the
            // two properties.
            QuasaRia.UI.WPF.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// A value that is not a string reads as null through the cast and falls back to the
        /// default. Enum.TryParse also accepts numbers, so a stored "1" for
        /// DrillToReportDestination gives CurrentWorkbook, while "" or "Foo" gives NewWorkbook.
        /// </summary>
        private static T GetEnumSetting<T>(string settingName, T defaultValue) where T : struct
        {
            T setting = defaultValue;
            string settingValue = QuasaRia.UI.WPF.Properties.Settings.Default[settingName] as string;
            if (string.IsNullOrEmpty(settingValue) || !Enum.TryParse(settingValue, out setting))
            {
                // On failure TryParse leaves default(T) in the out variable, so the default has to
                // be assigned again.
                setting = defaultValue;
            }
            return setting;
        }

        private static void SetEnumSetting<T>(string settingName, T value) where T : struct
        {
            // Enum.GetName returns null for a value with no name, such as
            // (DrillToReportDestination)0. That null reads back as the default.
            QuasaRia.UI.WPF.Properties.Settings.Default[settingName] = Enum.GetName(typeof(T), value);
        }
    }
}
