/*
 * Toggles whether the filter summary is shown. It writes the choice to the shared display settings
 * and re-renders whenever those settings change.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.ReportFilters.CollapsedReportFilters;

public partial class CollapsedReportFilterToggle : QuasaRiaServicesComponentBase, IDisposable
{
    [Inject] private ReportFiltersDisplaySettingsService reportFiltersDisplaySettings { get; set; }

    protected override void OnInitialized()
    {
        reportFiltersDisplaySettings.ReportDisplaySettingsChanged += StateHasChanged;
    }
    
    private async Task ShowReportFiltersSummary_OnInput(ChangeEventArgs eventArgs)
    {
        // A direct cast, so the input's value must arrive as a boolean, as it does from a
        // checkbox.
        bool showReportFilterSummary = (bool) eventArgs.Value;
        await reportFiltersDisplaySettings.UpdateShowReportFiltersSummary(showReportFilterSummary);
    }

    /// <summary>
    /// The subscription is removed here, so a disposed component is no longer re-rendered by
    /// settings changes.
    /// </summary>
    void IDisposable.Dispose()
    {
        reportFiltersDisplaySettings.ReportDisplaySettingsChanged -= StateHasChanged;
    }
}
