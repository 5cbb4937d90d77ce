/*
 * Renders one grid row and handles its cell clicks. A click on the expand/collapse column flips
 * that node's Expanded flag and asks the grid to recalculate its visible rows. Any other click
 * toggles a single-cell selection through SelectedCellsService. A right click selects the cell if
 * needed, then opens the context menu. Every change is re-rendered through DataGridRenderService's
 * shared event, so DataGrid redraws, rather than by calling this row's own StateHasChanged.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Grid.CellSelection;
using QuasaRia.WebReader.Components.Grid.RightClickMenu;
using QuasaRia.WebReader.Components.Grid.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Text;

namespace QuasaRia.WebReader.Components.Grid.TableRow
{
    public partial class TableRow : QuasaRiaServicesComponentBase
    {
        [Inject] private DataGridRenderService DataGridRenderService { get; set; } = default!;
        [Inject] private RightClickMenuService RightClickMenuService { get; set; } = default!;
        [Inject] private SelectedCellsService SelectedCellsService { get; set; } = default!;

        [Parameter, EditorRequired]
        public TableRowViewModel ViewModel { get; set; } = null!;

        [Parameter, EditorRequired]
        public ReportHierarchyViewModel ReportHierarchyViewModel { get; set; } = null!;

        private void OnCellClick(MouseEventArgs mouseEventArgs, TableCellViewModel cellViewModel)
        {
            // If this is the ExpandCollapse column, do that instead of cell highlighting (selecting)
            if (cellViewModel.DataCellView.IsExpandCollapseColumn)
            {
                // This method toggles the Expanded (Collapsed) state.
                cellViewModel.DataCellView.HierarchyData!.Expanded = !cellViewModel.DataCellView.HierarchyData.Expanded;
                // Expanding or collapsing changes which rows appear, so DataGrid must rebuild its
                // visible rows before it renders.
                DataGridRenderService.RequestStateChanged(shouldRecalculateVisibleRows: true);

                // Returning here keeps the expand/collapse cell from ever becoming selected.
                return;
            }

            ToggleCellSelectedState(cellViewModel);
        }


        private async Task OnCellRightClick(MouseEventArgs mouseEventArgs, TableCellViewModel cellViewModel)
        {
            // Right-clicking an unselected cell selects it and clears the others first.
            // Right-clicking a cell that is already selected keeps the current selection.
            if (!cellViewModel.IsSelected)
            {
                ToggleCellSelectedState(cellViewModel);
            }

            if (cellViewModel.IsSelected)
            {
                // The menu opens only for a selected cell.
                await RightClickMenuService.ShowRightClickMenu(mouseEventArgs);
            }
        }

        private void ToggleCellSelectedState(TableCellViewModel cellViewModel)
        {
            // The state is read before UnselectAllCells runs. For example, clicking a selected
            // cell gives originalState true, so the cell ends up false and nothing stays selected.
            var originalState = cellViewModel.IsSelected;

            SelectedCellsService.UnselectAllCells();

            cellViewModel.IsSelected = !originalState;

            SelectedCellsService.SelectedCellStateChanged(cellViewModel);

            DataGridRenderService.RequestStateChanged();
        }

        private string? TrStyleClass()
        {
            if (ViewModel.HasRowStyle)
            {
                // HasRowStyle is relied on to mean WebFormatStyle is set, hence the null-forgiving
                // operator.
                return ViewModel.WebFormatStyle!.ClassSelector;
            }

            return null;
        }

        private string TdClasses(TableCellViewModel cellViewModel)
        {
            // Both the effective style and its selector are assumed non-null. For example, a
            // selector "c1" on a selected cell gives "c1 selected".
            var classes = cellViewModel.EffecticeWebFormatStyle!.ClassSelector!;

            if (cellViewModel.IsSelected)
            {
                classes += " selected";
            }

            return classes;
        }

        private MarkupString RenderIndentation(TableCellViewModel cellViewModel)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < cellViewModel.DataCellView.Indentation; i++)
            {
                // Each indentation level adds one invisible fixed-width chevron that takes up
                // space without showing. An Indentation of 3 gives three chevrons, and 0 gives
                // empty markup.
                sb.Append("<i class=\"invisible px-1 fa-solid fa-chevron-right fa-fw\"></i>");
            }

            return new MarkupString(sb.ToString());
        }

        private string CollapseButtonIcon()
        {
            // Children listed before their parent get an up chevron. A parent listed first gets a
            // down chevron.
            if (!ReportHierarchyViewModel.ParentFirst)
            {
                return "fa-solid fa-chevron-up";
            }
            return "fa-solid fa-chevron-down";
        }
    }
}
