/*
 * Code-behind for a generic list that lets the user select, remove and reorder entries of the
 * caller's Items list, changing that list in place and raising ItemsChanged after each removal or
 * move. Clicking an item toggles the selection. A move first removes the item and re-renders, then
 * reinserts it at the neighbouring index after a short pause.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.SelectList;

public partial class SelectList<TItem> where TItem : class
{
    /// <summary>
    /// Takes eight hex characters from the start of the GUID string's last group (index 24 of 36),
    /// a short id for this instance.
    /// </summary>
    private string uniqueId = Guid.NewGuid().ToString().Substring(24, 8);

    [Parameter] public IList<TItem> Items { get; set; } = new List<TItem>(0);
    [Parameter] public string? ListLegend { get; set; }

    [Parameter] public RenderFragment<TItem> ChildContent { get; set; } = null!;

    [Parameter] public EventCallback ItemsChanged { get; set; }

    public string? ContainerCssClasses { get; set; }
    public string? ItemCssClasses { get; set; }

    private TItem? selectedItem;

    private void SelectListItem_OnClick(TItem item, MouseEventArgs mouseEventArgs)
    {
        // Clicking the already selected item clears the selection; the match goes through Equals.
        if (selectedItem?.Equals(item) == true)
            selectedItem = null;
        else
            selectedItem = item;

        StateHasChanged();
    }

    private async Task RemoveListItem_OnClick(TItem item)
    {
        Items.Remove(item); // will use the items equality compare
        StateHasChanged();

        await ItemsChanged.InvokeAsync();
    }

    private async Task MoveItemUp_OnClick(TItem item)
    {
        var indexOfItem = Items.IndexOf(item);
        // IndexOf gives -1 when the item is absent and 0 for the first item, so neither case moves
        // anything.
        if (indexOfItem <= 0)
            return;

        Items.RemoveAt(indexOfItem);
        StateHasChanged();

        // The pause lets the list render without the item before it reappears, e.g. an item at
        // index 2 is put back at index 1.
        await Task.Delay(100);

        Items.Insert(indexOfItem - 1, item);
        StateHasChanged();

        await ItemsChanged.InvokeAsync();
    }

    private async Task MoveItemDown_OnClick(TItem item)
    {
        var indexOfItem = Items.IndexOf(item);
        if (indexOfItem < 0)
            return;

        // The last item can't move down: with 3 items, index 2 returns here.
        if (indexOfItem >= Items.Count - 1)
            return;

        Items.RemoveAt(indexOfItem);
        StateHasChanged();

        await Task.Delay(100);

        Items.Insert(indexOfItem + 1, item);
        StateHasChanged();

        await ItemsChanged.InvokeAsync();
    }
}
