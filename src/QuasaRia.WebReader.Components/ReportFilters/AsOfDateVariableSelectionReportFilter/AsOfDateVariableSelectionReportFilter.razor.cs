/*
 * Renders and edits an as-of date selection of the active report. The input shows the selection's
 * date in the yyyy-MM-dd form. Each typed change stores the raw text in the view model and passes
 * it to the selections service to parse, validate and apply to the selection. The returned errors
 * are kept in the view model and the component re-renders. Whether the filter is rendered at all
 * is decided by the selection type's own check against the report's selections and plugin manager.
 */
using System.Collections.Generic;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.Web.Core.Reports.Selections;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.ReportFilters.AsOfDateVariableSelectionReportFilter;

/// <summary>
/// Report filter for editing date selections.
/// </summary>
public partial class AsOfDateVariableSelectionReportFilter : DependencyInjection.QuasaRiaServicesComponentBase
{
    private const string inputTypeDateFormat = "yyyy-MM-dd";

    [Parameter]
    [EditorRequired]
    public SelectionReportFilterViewModel ViewModel { get; set; }

    [Inject]
    private IActiveReportService activeReportService { get; set; }

    [Inject]
    private SelectionsService selectionsService { get; set; }

    /// <summary>
    /// This is an unchecked cast, so the view model's selection must be an
    /// AsOfDateVariableSelection; any other type throws InvalidCastException when rendered.
    /// </summary>
    private string AsOfDateTimeFormatted => ((AsOfDateVariableSelection)ViewModel.Selection).AsOfDateTime.ToString(inputTypeDateFormat);

    private bool RenderComponent
    {
        get
        {
            IEnumerable<ISelection> reportSelections = activeReportService.Report.Selections.Selections;
            PluginManager pluginManager = activeReportService.Report.PluginManager;

            return AsOfDateVariableSelection.ShowAsOfDateSelection(reportSelections, pluginManager);
        }
    }

    private void OnInputChange(ChangeEventArgs changeEventArgs)
    {
        // A null event value becomes an empty string, so the service always receives a non-null
        // expression.
        ViewModel.Expression = changeEventArgs.Value?.ToString() ?? string.Empty;
        HandleSelectionFilterChange();
    }

    private string InputValidationClass()
    {
        if (!ViewModel.IsValid)
        {
            return "text-danger";
        }

        return string.Empty;
    }

    private void HandleSelectionFilterChange()
    {
        var asOfDateSel = (AsOfDateVariableSelection)ViewModel.Selection;
        ViewModel.ValidationErrors = selectionsService.ParseValidateAndSetMembers(asOfDateSel, ViewModel.Expression);
        StateHasChanged();
    }
}
