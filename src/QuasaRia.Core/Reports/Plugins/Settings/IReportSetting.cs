namespace QuasaRia.Core.Reports.Plugins.Settings
{
    /// <summary>
    /// Marks a setting stored by <see cref="ReportSettingsPlugin"/> and passed to each run in the <see cref="ReportSpec"/>.
    /// </summary>
    public interface IReportSetting
    {
    }
}
