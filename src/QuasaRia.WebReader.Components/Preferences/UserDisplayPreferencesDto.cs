using QuasaRia.WebReader.Components.ReportFilters;
using QuasaRia.WebReader.Components.Reports.ReportSelector;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Preferences;

public class UserDisplayPreferencesDto
{
    /// <summary>
    /// The storage key for the whole preferences object. Changing it orphans any previously saved
    /// preferences.
    /// </summary>
    public const string BrowserStorageUserDisplayPreferencesKey = "BrowserStorageUserDisplayPreferencesKey"; 

    public bool ShowReportFilters { get; set; }
    public bool ShowReportFiltersSummary { get; set; }
    public ReportFiltersDockLocation ReportFiltersDockLocation { get; set; }
    /// <summary>
    /// This is a shared static instance, so UserPreferencesService hands out a copy of it.
    /// ShowReportFilters defaults to false and the dock location defaults to the enum's zero value.
    /// </summary>
    public static UserDisplayPreferencesDto DefaultReportDisplayPreferences = new UserDisplayPreferencesDto
    {
        ShowReportFiltersSummary = true,
        ReportSelectorItemDisplayMode = ReportSelectorItemDisplayMode.ListView,
    };
    public ReportSelectorItemDisplayMode ReportSelectorItemDisplayMode { get; set; }
    
}
