/*
 * Builds and shows the grid's right-click menu through the Blazor context-menu service.
 * ShowRightClickMenu gathers one item per drill-through view model. When a single cell is selected
 * and the last finished report has hierarchy levels, it appends a separator plus Collapse All and
 * Expand All. Those two set IsExpanded on every row's expand-collapse cells, clear the selection
 * and ask the grid to re-render with recalculated visible rows. ShowRightClickMenu and
 * HideRightClickMenu share the menu name "RightClickMenu".
 */
using BlazorContextMenu;
using QuasaRia.SharedClientServices.Hierarchies;
using QuasaRia.WebReader.Components.DrillThrough;
using QuasaRia.WebReader.Components.Grid.CellSelection;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Net;

namespace QuasaRia.WebReader.Components.Grid.RightClickMenu;

public class RightClickMenuService
{
    private readonly IBlazorContextMenuService blazorContextMenuService;
    private readonly DrillThroughViewModelFactory drillThroughViewModelFactory;
    private readonly DrillThroughService drillThroughService;
    private readonly SelectedCellsService selectedCellsService;
    private readonly DataGridRenderService dataGridRenderService;
    private readonly IActiveReportService activeReportService;
    private readonly ILogger<RightClickMenuService> logger;

    public RightClickMenuService(
        IBlazorContextMenuService blazorContextMenuService,
        DrillThroughViewModelFactory drillThroughViewModelFactory,
        DrillThroughService drillThroughService,
        SelectedCellsService selectedCellsService,
        DataGridRenderService dataGridRenderService,
        IActiveReportService activeReportService,
        ILogger<RightClickMenuService> logger)
    {
        this.blazorContextMenuService = blazorContextMenuService;
        this.drillThroughViewModelFactory = drillThroughViewModelFactory;
        this.drillThroughService = drillThroughService;
        this.selectedCellsService = selectedCellsService;
        this.dataGridRenderService = dataGridRenderService;
        this.activeReportService = activeReportService;
        this.logger = logger;
    }

    /// <summary>
    /// Any exception while building or showing the menu is logged and swallowed, so a failed
    /// right-click never reaches the caller; with no items at all, no menu is shown.
    /// </summary>
    public async Task ShowRightClickMenu(MouseEventArgs mouseEventArgs)
    {
        try
        {
            var menuItems = new List<RightClickMenuItem>();
            foreach (var drillThroughItem in drillThroughViewModelFactory.CreateDrillThroughItems())
            {
                var menuItem = CreateRightClickMenuItem(drillThroughItem);
                menuItems.Add(menuItem);
            }

            if (TryCreateExpandCollapseAllButtons(out var expandCollapseMenuItems))
            {
                menuItems.AddRange(expandCollapseMenuItems);
            }

            if (menuItems.Any())
            {
                // Coordinates are truncated to int and shifted 10px right and down, e.g. a click
                // at (100.7, 50.2) opens the menu at (110, 60); the item list travels as the menu
                // data that RightClickMenu.OnAppearing reads.
                await blazorContextMenuService.ShowMenu("RightClickMenu", (int)mouseEventArgs.ClientX + 10, (int)mouseEventArgs.ClientY + 10, menuItems);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to Show the right-click menu.");
        }
    }

    public async Task HideRightClickMenu()
    {
        await blazorContextMenuService.HideMenu("RightClickMenu");
    }

    private RightClickMenuItem CreateRightClickMenuItem(DrillThroughItemViewModel drillThroughItem)
    {
        var title = drillThroughItem.Title;
        // The icon markup goes in as is, while the drill-through caption is HTML-encoded so its
        // text cannot add markup to the MarkupString.
        var markupContent = new MarkupString($"{DrillThroughService.GenerateIcon(drillThroughItem)} &nbsp; {WebUtility.HtmlEncode(drillThroughItem.DrillThrough.Caption)}");
        var onClickHandler = new Func<Task>(async () => { await drillThroughService.OnDrillThroughClick(drillThroughItem.DrillThrough); });

        return RightClickMenuItem.Create(title, markupContent, onClickHandler);
    }

    /// <summary>
    /// Returns false with an empty list unless one cell is selected, the last finished report has a
    /// result and that result has at least one hierarchy depth; otherwise the list holds a
    /// separator, Collapse All and Expand All, in that order.
    /// </summary>
    private bool TryCreateExpandCollapseAllButtons(out List<RightClickMenuItem> menuButtonsToAdd)
    {
        menuButtonsToAdd = new List<RightClickMenuItem>();

        if (selectedCellsService.SingleCellSelected == false)
            return false;

        if (activeReportService.LastReportFinishedEventArgs == null || activeReportService.LastReportFinishedEventArgs.OlapQueryResult.HasResult == false)
            return false;

        // Check if there is any ExpandCollapse cells in the result. (None if hierarchies disabled)
        var hierarchyDepths = ExpandCollapseHelper.CalculateHierarchyDepths(activeReportService.LastReportFinishedEventArgs.OlapQueryResult);

        if (hierarchyDepths.Any() == false)
            return false;

        menuButtonsToAdd.Add(RightClickMenuItem.CreateSeperator());

        // Both actions share one list of expand-collapse column ordinals, taken now from the
        // current result.
        var columnOrdinals = ExpandCollapseHelper.GetExpandCollapseColumnOrdinals(activeReportService.LastReportFinishedEventArgs.OlapQueryResult);

        // Prepare Collapse All
        var collapseItemTitle = "Collapse all rows";
        var collapseItemMarkupContent = new MarkupString($"<i class=\"fa-solid fa-square-minus fa-fw\"></i> &nbsp; Collapse All");
        var collapseItemOnClick = CreateAction(columnOrdinals, false);

        var collapseAllRightClickMenuButton = RightClickMenuItem.Create(collapseItemTitle, collapseItemMarkupContent, collapseItemOnClick);
        menuButtonsToAdd.Add(collapseAllRightClickMenuButton);


        // Prepare Expand All
        var expandItemTitle = "Expand all rows";
        var expandItemMarkupContent = new MarkupString($"<i class=\"fa-solid fa-square-plus fa-fw\"></i> &nbsp; Expand All");
        var expandItemOnClick = CreateAction(columnOrdinals, true);

        var expandAllRightClickMenuButton = RightClickMenuItem.Create(expandItemTitle, expandItemMarkupContent, expandItemOnClick);
        menuButtonsToAdd.Add(expandAllRightClickMenuButton);

        return true;
    }

    /// <summary>
    /// The handler reads the last finished report when clicked, not when the menu is built, and
    /// works synchronously before returning a completed task.
    /// </summary>
    private Func<Task> CreateAction(List<int> expandCollapseColumnOrdinals, bool isExpanded)
    {
        return () =>
        {
            foreach (var resultRow in activeReportService.LastReportFinishedEventArgs!.OlapQueryResult.ResultsView)
            {
                foreach (var expandCollapseOrdinal in expandCollapseColumnOrdinals)
                {
                    resultRow.Cell(expandCollapseOrdinal).IsExpanded = isExpanded;
                }
            }

            // Clearing the selection and recalculating visible rows follow the change, since the
            // expansion flags just changed which rows show.
            selectedCellsService.UnselectAllCells();
            dataGridRenderService.RequestStateChanged(shouldRecalculateVisibleRows: true);

            return Task.CompletedTask;
        };
    }
}
