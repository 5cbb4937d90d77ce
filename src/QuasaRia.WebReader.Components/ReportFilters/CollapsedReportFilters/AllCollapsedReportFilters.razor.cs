/*
 * Shows a read-only summary of every filter in the active report. It subscribes to report open and
 * close events and to the report's selection changes, and it rebuilds the summary view models
 * whenever the selections change. Changes to display settings only trigger a re-render.
 */
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;

namespace QuasaRia.WebReader.Components.ReportFilters.CollapsedReportFilters;

public partial class AllCollapsedReportFilters : QuasaRiaServicesComponentBase, IDisposable
{
    public IEnumerable<CollapsedReportFilterViewModel> viewModel { get; set; }
    [Inject] private ReportFiltersDisplaySettingsService _reportFiltersDisplaySettings { get; set; }
    [Inject] private Web.Core.Reports.ReportRunning.IActiveReportService _activeReport { get; set; }
    [Inject] private ReportFiltersViewModelFactory _reportFiltersViewModelFactory { get; set; }
    
    protected override void OnInitialized()
    {
        _reportFiltersDisplaySettings.ReportDisplaySettingsChanged += StateHasChanged;
        _activeReport.OnReportOpened += ActiveReport_OnReportOpened;
        _activeReport.OnReportClosed += ActiveReport_OnReportClosed;
        // If the component is created after a report is already open, no open event will arrive
        // for it, so the handler is called directly.
        if (_activeReport.ReportIsOpen)
        {
            ActiveReport_OnReportOpened();
        }
    }

    /// <summary>
    /// Keeps the report that was subscribed to, so that the unsubscribe in the close handler
    /// targets that same instance.
    /// </summary>
    private Core.Reports.Olap.OlapReport report;
    private void ActiveReport_OnReportOpened()
    {
        report = _activeReport.Report;
        // Subscribes on every open, so each open needs a matching close to remove the handler.
        report.SelectionChanged.Add(OnSelectionChanged);
        viewModel = _reportFiltersViewModelFactory.CreateCollapsedReportFiltersViewModel(_activeReport.Report.Selections);
    }
    
    private void ActiveReport_OnReportClosed()
    {
        // The field is left set after the handler is removed, so a later Dispose will run this
        // removal again on the same report.
        report.SelectionChanged.Remove(OnSelectionChanged);
        
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        viewModel = _reportFiltersViewModelFactory.CreateCollapsedReportFiltersViewModel(_activeReport.Report.Selections);
        StateHasChanged();
    }

    public void Dispose()
    {
        _reportFiltersDisplaySettings.ReportDisplaySettingsChanged -= StateHasChanged;
        _activeReport.OnReportOpened -= ActiveReport_OnReportOpened;
        _activeReport.OnReportClosed -= ActiveReport_OnReportClosed;
        // A null report means the component was never subscribed to a report, so there is nothing
        // to remove.
        if (report is not null)
        {
            ActiveReport_OnReportClosed();
        }
    }
}
