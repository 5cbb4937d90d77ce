/*
 * Shows the active report's filters in an editable form, docked at the side or the top, and
 * renders only while the filters are shown and this instance's Location matches the dock setting.
 * Opening a report, a selection change and a display-settings change all rebuild the view models
 * from the report's selections, then reapply the visibility of related-member selections. The dock
 * buttons and the close button write back to the shared display settings, which raise the change
 * event again.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.ReportFilters.EditableReportFilters;

public partial class AllEditableReportFilters : QuasaRiaServicesComponentBase, IDisposable
{
    [Parameter][EditorRequired] public ReportFiltersDockLocation Location { get; set; }
    public IEnumerable<SelectionReportFilterViewModel> viewModel { get; set; }
    /// <summary>
    /// Flattens the errors of every filter into one sequence; this throws if no view model has been
    /// built yet.
    /// </summary>
    public IEnumerable<string> AllValidationErrorMessages()
    {
        return viewModel.SelectMany(x => x.ValidationErrors); 
    }

    private bool RenderComponent
    {
        // Both conditions are needed: a hidden filter panel, or a dock location other than this
        // instance's, renders nothing.
        get => _reportFiltersDisplaySettings.ShowReportFilters && _reportFiltersDisplaySettings.ReportDockLocation == Location;
    }
    
    protected override void OnInitialized()
    {
        _reportFiltersDisplaySettings.ReportDisplaySettingsChanged += RefreshSelectionCollection;
        _activeReport.OnReportOpened += ActiveReport_OnReportOpened;
        _activeReport.OnReportClosed += ActiveReport_OnReportClosed;
        // Covers a report that was opened before this component existed, since the open event for
        // it has already fired.
        if (_activeReport.ReportIsOpen)
        {
            ActiveReport_OnReportOpened();
        }
    }

    private QuasaRia.Core.Reports.Olap.Selections.SelectionCollection selectionCollection;
    private bool anyHiddenFiltersOverridden;
    private void ActiveReport_OnReportOpened()
    {
        // The hidden-filter check and the rebuild run only while no selection collection is held;
        // the close handler clears it, so the next open rebuilds.
        if (selectionCollection is null)
        {
            this.anyHiddenFiltersOverridden = _reportFiltersViewModelFactory.AnyHiddenFiltersOverridden();

            RefreshSelectionCollection();
        }

        // Subscribes on every open, and the close handler removes this subscription again.
        _activeReport.Report.SelectionChanged.Add(OnSelectionChanged);
    }
    
    private void ActiveReport_OnReportClosed()
    {
        selectionCollection = null;
        // The null-conditional skips the removal when no report is set.
        _activeReport.Report?.SelectionChanged.Remove(OnSelectionChanged);
    }
    
    private async Task CloseReportFiltersSideMenu()
    {
        await _reportFiltersDisplaySettings.UpdateShowReportFilters(false);
    }

    [Inject] private ReportFiltersDisplaySettingsService _reportFiltersDisplaySettings { get; set; }
    [Inject] private Web.Core.Reports.ReportRunning.IActiveReportService _activeReport { get; set; }
    [Inject] private ReportFiltersViewModelFactory _reportFiltersViewModelFactory { get; set; }
    [Inject] private Web.Core.Reports.Selections.SelectionsService _selectionsService { get; set; }

    private async Task ToggleReportFiltersDockLocation()
    {
        // Swaps between the two dock locations: Side becomes Top and Top becomes Side. Any other
        // value throws.
        if (_reportFiltersDisplaySettings.ReportDockLocation == ReportFiltersDockLocation.Side)
        {
            await _reportFiltersDisplaySettings.UpdateReportFiltersDockLocation(ReportFiltersDockLocation.Top);
        }
        else if (_reportFiltersDisplaySettings.ReportDockLocation == ReportFiltersDockLocation.Top)
        {
            await _reportFiltersDisplaySettings.UpdateReportFiltersDockLocation(ReportFiltersDockLocation.Side);
        }
        else
        {
            throw new NotImplementedException();
        }
    }

    private void OnSelectionChanged(object sender, QuasaRia.Core.Reports.Olap.EventArgs.SelectionChangedEventArgs args)
    {
        // The view models are rebuilt from scratch, so edits held only in the old view models are
        // replaced by the report's current selections.
        RefreshSelectionCollection();
        StateHasChanged();
    }
    
    /// <summary>
    /// This is also the display-settings handler. It reads _activeReport.Report directly, so it
    /// does nothing while no report is set.
    /// </summary>
    private void RefreshSelectionCollection()
    {
        if (_activeReport.Report is null)
        {
            return;
        }
        selectionCollection = _activeReport.Report.Selections;
        viewModel =
            _reportFiltersViewModelFactory.CreateEditableReportFiltersViewModel(selectionCollection);
        // Must run after the rebuild above, because it sets Visible on the new view models.
        UpdateRelatedMemberSelectionVisibility();
        StateHasChanged();
    }

    private void UpdateRelatedMemberSelectionVisibility()
    {
        using var enumerator = RelatedMemberVariableSelection
            .GetRelatedMemberVariableSelectionVisibility(selectionCollection.Selections, _activeReport.Report)
            .GetEnumerator();
        while (enumerator.MoveNext())
        {
            var relatedMemVisibility = enumerator.Current;
            // Item1 is a selection and Item2 its visibility. Single throws if no view model, or
            // more than one, holds that selection.
            viewModel.Single(x => x.Selection.Equals(relatedMemVisibility.Item1)).Visible = relatedMemVisibility.Item2;
        }
    }

    private string DockLocationClass()
    {
        // Any location other than Side gets the "top" class.
        return Location == ReportFiltersDockLocation.Side ? "side" : "top";
    }
    
    private string RotateToggleButton()
    {
        if (Location == ReportFiltersDockLocation.Top)
        {
            // Rotates the toggle icon a quarter turn when docked at the top.
            return "fa-rotate-90";
        }
        return null;
    }
    
    void IDisposable.Dispose()
    {
        _reportFiltersDisplaySettings.ReportDisplaySettingsChanged -= RefreshSelectionCollection;
        _activeReport.OnReportOpened -= ActiveReport_OnReportOpened;
        _activeReport.OnReportClosed -= ActiveReport_OnReportClosed;
        // Unsubscribes from the current report only when one is set, and clears the held selection
        // collection.
        if (_activeReport.Report is not null)
        {
            ActiveReport_OnReportClosed();
        }
    }
}
