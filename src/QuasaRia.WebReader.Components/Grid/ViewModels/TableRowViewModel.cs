/*
 * Wraps one row's cell view models and its source results row, with an optional row style.
 */
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.WebReader.Components.CSS;

namespace QuasaRia.WebReader.Components.Grid.ViewModels;

/// <summary>
/// An ulitmate base ViewModel for TableRow.
/// </summary>
public class TableRowViewModel
{
    public TableRowViewModel(ICollection<TableCellViewModel> cells, ResultsRowView resultsRowView)
    {
        Cells = cells;
        ResultsRowView = resultsRowView;
    }

    /// <summary>
    /// Used only when a row has its own style; HasRowStyle is true only when that style is
    /// non-null.
    /// </summary>
    public TableRowViewModel(ICollection<TableCellViewModel> cells, ResultsRowView resultsRowView, WebFormatStyle webFormatStyle) : this(cells, resultsRowView)
        => WebFormatStyle = webFormatStyle;

    public ICollection<TableCellViewModel> Cells { get; }

    public ResultsRowView ResultsRowView { get; }

    public WebFormatStyle WebFormatStyle { get; }

    public bool HasRowStyle => WebFormatStyle is not null;
}
