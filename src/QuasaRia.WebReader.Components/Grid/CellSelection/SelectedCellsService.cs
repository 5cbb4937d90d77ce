using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.WebReader.Components.Grid.ViewModels;
using QuasaRia.Web.Core.Reports.ReportRunning;

namespace QuasaRia.WebReader.Components.Grid.CellSelection;

/// <summary>
/// Tracks the set of selected cells and clears it whenever a report finishes, since those cells
/// belong to the previous result.
/// </summary>
public class SelectedCellsService : IDisposable
{
    /// <summary>
    /// Fires whenever the user selects a cell or a previously selected cell is unselected. We use
    /// this event to determine whether to show the selected cell information panel.
    /// </summary>
    public event Action? OnCellSelectionStateChanged;

    /// <summary>
    /// True if and only if a single cell is selected.
    /// </summary>
    public bool SingleCellSelected => selectedTableCellViewModels.Count == 1;

    /// <summary>
    /// True if and only if no cell is selected.
    /// </summary>
    public bool NoCellSelected => selectedTableCellViewModels.Count == 0;

    /// <summary>
    /// True if and only if more than one cell was selected
    /// </summary>
    public bool MultipleCellsSelected => selectedTableCellViewModels.Count > 1;

    /// <summary>
    /// Returns a list of the selected cells.
    /// </summary>
    public IEnumerable<DataCellView> SelectedCells => selectedTableCellViewModels.Select(x => x.DataCellView);
    
    /// <summary>
    /// A HashSet, so selecting the same cell twice keeps a single entry and removing an unselected
    /// cell does nothing.
    /// </summary>
    private HashSet<TableCellViewModel> selectedTableCellViewModels = new();
    private readonly QuasaRia.Web.Core.Reports.ReportRunning.IActiveReportService activeReportService;

    public SelectedCellsService(IActiveReportService activeReportService)
    {
        this.activeReportService = activeReportService;

        this.activeReportService.OnReportFinished += ActiveReportService_OnReportFinished;
    }

    public void SelectedCellStateChanged(TableCellViewModel tableCellViewModel)
    {
        SelectedCellStateChanged(new TableCellViewModel[] { tableCellViewModel });
    }

    /// <summary>
    /// Each view model's IsSelected is read as the new state, so callers must set it before
    /// calling; the event fires once per batch, even for an empty batch.
    /// </summary>
    public void SelectedCellStateChanged(IEnumerable<TableCellViewModel> tableCellViewModels)
    {
        foreach (var tvm in tableCellViewModels)
        {
            if (tvm.IsSelected)
            {
                selectedTableCellViewModels.Add(tvm);
            }
            else
            {
                selectedTableCellViewModels.Remove(tvm);
            }
        }

        OnCellSelectionStateChanged?.Invoke();
    }

    public void UnselectAllCells()
    {
        // Flags are reset before the set is cleared, so cells don't stay marked as selected once
        // they are no longer tracked.
        selectedTableCellViewModels.ForEach(x => { x.IsSelected = false; });
        ClearSelectedCells();

        OnCellSelectionStateChanged?.Invoke();
    }

    private void ActiveReportService_OnReportFinished(ReportFinishedEventArgs obj)
    {
        // Only the set is cleared here: cell flags are left alone and no selection-changed event
        // fires.
        ClearSelectedCells();
    }

    private void ClearSelectedCells()
    {
        selectedTableCellViewModels.Clear();
    }

    public void Dispose()
    {
        activeReportService.OnReportFinished -= ActiveReportService_OnReportFinished;
    }
}
