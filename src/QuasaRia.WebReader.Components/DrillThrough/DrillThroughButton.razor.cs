/*
 * Drill-through button component that rebuilds its view model from the factory whenever cell
 * selection changes or a report run finishes, then re-renders. Clicks are passed to
 * DrillThroughService. The button title and disabled state both depend on whether the current view
 * model enables the button.
 */
using System;
using System.Threading.Tasks;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Grid.CellSelection;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.DrillThrough;

public partial class DrillThroughButton : QuasaRiaServicesComponentBase, IDisposable
{
    private DrillThroughButtonViewModel viewModel;

    [Inject]
    private DrillThroughViewModelFactory drillThroughViewModelFactory { get; set; }

    [Inject]
    private DrillThroughService drillThroughService { get; set; }

    [Inject]
    private SelectedCellsService selectedCellsService { get; set; }

    [Inject]
    private IActiveReportService activeReportService { get; set; }

    /// <summary>
    /// Requires viewModel to be set, which OnInitialized does before the first render.
    /// </summary>
    private bool isButtonDisabled => !viewModel.IsButtonEnabled;

    protected override void OnInitialized()
    {
        // Subscribed before the first view model is built, so a change raised during
        // initialisation still triggers a refresh.
        selectedCellsService.OnCellSelectionStateChanged += RefreshViewModel;
        activeReportService.OnReportFinished += ActiveReport_OnReportFinished;

        viewModel = drillThroughViewModelFactory.CreateDrillThroughButtonViewModel();
    }

    private void ActiveReport_OnReportFinished(ReportFinishedEventArgs e)
    {
        RefreshViewModel();
    }

    private async Task OnDrillThroughClick(DrillThroughBase drillThroughBase) => await drillThroughService.OnDrillThroughClick(drillThroughBase);

    private void RefreshViewModel()
    {
        // The view model is rebuilt from current state rather than updated in place.
        viewModel = drillThroughViewModelFactory.CreateDrillThroughButtonViewModel();
        StateHasChanged();
    }

    private string GenerateButtonTitle()
    {
        if (viewModel.IsButtonEnabled)
        {
            return "Drill Through";
        }

        return "Drill Through: Select a cell to enable";
    }

    /// <summary>
    /// Unsubscribing stops the longer-lived services from keeping this component alive and calling
    /// StateHasChanged on it after removal.
    /// </summary>
    void IDisposable.Dispose()
    {
        selectedCellsService.OnCellSelectionStateChanged -= RefreshViewModel;
        activeReportService.OnReportFinished -= ActiveReport_OnReportFinished;
    }
}
