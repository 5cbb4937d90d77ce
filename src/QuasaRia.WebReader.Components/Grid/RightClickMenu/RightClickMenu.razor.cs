/*
 * Blazor context-menu component whose items come from the menu data. RightClickMenuService shows
 * the menu named "RightClickMenu" with a list of RightClickMenuItem as its data, OnAppearing
 * stores that list for rendering, and a click runs that item's handler.
 */
using BlazorContextMenu;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.DrillThrough;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.Grid.RightClickMenu;

public partial class RightClickMenu : QuasaRiaServicesComponentBase
{
    [Inject] private RightClickMenuService RightClickMenuService { get; set; } = null!;
    [Inject] private DrillThroughService DrillThroughService { get; set; } = null!;
    private IEnumerable<RightClickMenuItem> menuItems = Enumerable.Empty<RightClickMenuItem>();

    private void OnAppearing(MenuAppearingEventArgs menuAppearingEventArgs)
    {
        // The cast expects the data given to ShowMenu to be a sequence of RightClickMenuItem; any
        // other data throws InvalidCastException.
        menuItems = (IEnumerable<RightClickMenuItem>)menuAppearingEventArgs.Data;
    }

    private async Task OnMenuItemClick(ItemClickEventArgs eventArgs, RightClickMenuItem menuItem)
    {
        // Hiding the menu and running the handler start together and both are awaited, so neither
        // waits for the other to begin.
        var hideMenuTask = RightClickMenuService.HideRightClickMenu();
        var onClickTask = menuItem.OnClickHandler();

        await Task.WhenAll(hideMenuTask, onClickTask);
    }
}
