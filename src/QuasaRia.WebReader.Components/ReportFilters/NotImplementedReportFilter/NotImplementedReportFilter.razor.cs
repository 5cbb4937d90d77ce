using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.ReportFilters.NotImplementedReportFilter;

/// <summary>
/// Report filter where the selection type is not implemented yet.
/// </summary>
public partial class NotImplementedReportFilter
{
    [Parameter]
    public SelectionReportFilterViewModel ViewModel { get; set; }

    /// <summary>
    /// Shows the full type name so the unsupported selection type can be identified.
    /// </summary>
    private string Message => ViewModel.Selection.GetType().FullName + " is not implemented.";
}
