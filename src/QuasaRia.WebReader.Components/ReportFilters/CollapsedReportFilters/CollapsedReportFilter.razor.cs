/*
 * Builds the text for one collapsed filter from a single-dimension selection, and renders it from
 * a required view model.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.WebReader.Components.Helpers;

namespace QuasaRia.WebReader.Components.ReportFilters.CollapsedReportFilters;

public class CollapsedReportFilterViewModel
{
    public string Expression { get; }
    public string CaptionWithOperator { get; }
    public string Tooltip { get; }

    public CollapsedReportFilterViewModel(ISelectionHasSingleDimension selection)
    {
        // The tooltip shows the dimension's unique name, while the visible text uses its caption.
        Expression = SelectionExpressionRenderer.GetExpression(selection);
        Tooltip = selection.Dimension.UniqueName;

        var caption = selection.Dimension.Caption;
        // For a caption "Region", a negated selection gives "Region ≠ " and a non-negated one
        // gives "Region ", with the expression following after.
        if (selection.Negate)
        {
            CaptionWithOperator = caption + " ≠ ";
        }
        else
        {
            CaptionWithOperator = caption + " ";
        }
    }
}

public partial class CollapsedReportFilter : QuasaRiaServicesComponentBase
{
    [Parameter][EditorRequired] public CollapsedReportFilterViewModel ViewModel { get; set; }
}
