/*
 * Collects the string keys used to look up client settings, so that every caller uses the same
 * spelling for each setting.
 */
namespace QuasaRia.UI.WPF
{
    public static class ClientSettingsKeys
    {
        /// <summary>
        /// The stored key text is BenchmarksEnabled, which differs from the constant's own name;
        /// match on the text when reading settings.
        /// </summary>
        public const string BenchmarkEnabledApp = "BenchmarksEnabled";
        public const string LogRegressionRunStatistics = "LogRegressionRunStatistics";
        public const string AdvancedFeaturesEnabled = "AdvancedFeaturesEnabled";
        public const string ApplicationDataFolder = "ApplicationDataFolder";
        public const string ExcelExportTempFileDeleteDelaySeconds = "ExcelExportTempFileDeleteDelaySeconds";
        public const string CircularProgressBarInterval = "CircularProgressBarInterval";
        public const string DataGridDeferredScrollingEnabled = "DataGridDeferredScrollingEnabled";
        public const string FormatReportSqlQueries = "FormatReportSqlQueries";
        public const string ShowAllDimensionsMeasuresByDefault = "ShowAllDimensionsMeasuresByDefault";
    }
}
