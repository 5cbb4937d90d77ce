/*
 * Carries one grid cell: its source DataCellView, formatted text and style, plus mutable selection
 * and hierarchy flags.
 */
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.WebReader.Components.CSS;

namespace QuasaRia.WebReader.Components.Grid.ViewModels;

/// <summary>
/// An ulitmate base ViewModel for TableCell.
/// </summary>
public class TableCellViewModel
{
    public TableCellViewModel(DataCellView dataCellView, string formattedCellValue, WebFormatStyle effecticeWebFormatStyle)
    {
        DataCellView = dataCellView;
        FormattedCellValue = formattedCellValue;
        EffecticeWebFormatStyle = effecticeWebFormatStyle;
    }

    public DataCellView DataCellView { get; }

    public string FormattedCellValue { get; }

    public WebFormatStyle EffecticeWebFormatStyle { get; }

    public bool IsSelected { get; set; }

    public bool RequiresHierarchyFormatting { get; set; }

    /// <summary>
    /// Both button flags read the DataCellView live, so setting IsExpanded on the cell flips them
    /// without a rebuild; at most one is true, and neither is when expand-collapse is disabled.
    /// </summary>
    public bool ShowExpandHierarchyButton => DataCellView.ExpandCollapseEnabled && DataCellView.IsExpanded == false;
    public bool ShowCollapseHierarchyButton => DataCellView.ExpandCollapseEnabled && DataCellView.IsExpanded;
}
