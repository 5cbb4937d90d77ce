/*
 * Builds the toolbar drill-through button state and its dropdown items from two inputs: the
 * report-level drill throughs held by DrillThroughCurrentReportService and the grid's current cell
 * selection. Items are produced only when exactly one cell is selected. The report's drill
 * throughs are filtered through ReportDrillThroughHelper for that cell, and each one is wrapped in
 * an item view model titled by its type.
 */
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.SharedClientServices.DrillThrough;
using QuasaRia.WebReader.Components.Grid.CellSelection;

namespace QuasaRia.WebReader.Components.DrillThrough;

/// <summary>
/// Factory object for constructing the view models used for rendering the various
/// aspects of the DrillThrough UI functionality
/// </summary>
public class DrillThroughViewModelFactory
{
    private readonly DrillThroughCurrentReportService drillThroughCurrentReportService;
    private readonly SelectedCellsService selectedCellsService;

    public DrillThroughViewModelFactory(
        DrillThroughCurrentReportService drillThroughCurrentReportService,
        SelectedCellsService selectedCellsService)
    {
        this.drillThroughCurrentReportService = drillThroughCurrentReportService;
        this.selectedCellsService = selectedCellsService;
    }

    public DrillThroughButtonViewModel CreateDrillThroughButtonViewModel()
    {
        var viewModel = new DrillThroughButtonViewModel();

        // Visibility depends only on whether the report has any valid drill through, not on the
        // selection.
        viewModel.IsButtonVisible = drillThroughCurrentReportService.AvailableReportDrillThroughs.Any();

        // The items sequence is lazy, so the Any call below and a later render each re-run the
        // filtering.
        viewModel.ValidDrillThroughsForSelectedCell = CreateDrillThroughItems();

        // For example, a report with two drill throughs and three selected cells gives visible
        // true, no items and enabled false. A single cell that matches one filter gives enabled
        // true.
        viewModel.IsButtonEnabled = viewModel.IsButtonVisible
            && selectedCellsService.SingleCellSelected
            && viewModel.ValidDrillThroughsForSelectedCell.Any();

        return viewModel;
    }

    public IEnumerable<DrillThroughItemViewModel> CreateDrillThroughItems()
    {
        // Zero or several selected cells both produce an empty list.
        if (!selectedCellsService.SingleCellSelected)
        {
            return [];
        }

        // Single is reached only after the SingleCellSelected check above.
        var selectedCell = selectedCellsService.SelectedCells.Single();

        // Because Select is deferred, an unsupported drill-through type throws when the items are
        // enumerated, not when this method returns.
        return ReportDrillThroughHelper
            .GetValidDrillThroughsForUserSelectedCell(
            drillThroughCurrentReportService.AvailableReportDrillThroughs,
            selectedCell)
            .Select(CreateDrillThroughItemViewModel);
    }

    #region Private methods

    /// <summary>
    /// The title is chosen by drill-through type. Types other than URL and report drill throughs
    /// throw.
    /// </summary>
    private DrillThroughItemViewModel CreateDrillThroughItemViewModel(DrillThroughBase drillThrough)
    {
        if (drillThrough is DrillThroughToUrl)
        {
            return new DrillThroughItemViewModel
            {
                DrillThrough = drillThrough,
                Title = "Drill Through to URL"
            };
        }
        else if (drillThrough is DrillThroughToReport)
        {
            return new DrillThroughItemViewModel
            {
                DrillThrough = drillThrough,
                Title = "Drill Through to Report"
            };
        }
        else
        {
            throw new NotImplementedException(drillThrough.GetType().FullName);
        }
    }

    #endregion Private methods
}
