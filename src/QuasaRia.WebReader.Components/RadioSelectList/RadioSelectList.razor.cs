/*
 * Renders a list of items in which at most one can be selected, using caller-supplied markup for
 * each item. Clicking an item toggles it, and the change is reported through ItemSelected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.Components.RadioSelectList;

public class RadioSelectListSelectedEventArgs<T> : EventArgs
{
    public RadioSelectListSelectedEventArgs(T item, bool isSelected)
    {
        Item = item;
        IsSelected = isSelected;
    }
    public T Item { get; }
    public bool IsSelected { get; }
}

public partial class RadioSelectList<TItem> : QuasaRiaServicesComponentBase where TItem : class
{
    /// <summary>
    /// A GUID in its default string form is 36 characters long, so this takes characters 24 to 31
    /// from its last group, giving each list instance a short id of eight hex digits.
    /// </summary>
    private string uniqueId = Guid.NewGuid().ToString().Substring(24, 8);

    [Parameter][EditorRequired]
    public RenderFragment<TItem> ChildContent { get; set; }

    [Parameter][EditorRequired] public ICollection<TItem> Items { get; set; } = new List<TItem>(0);
    [Parameter] public TItem SelectedItem { get; set; }

    [Parameter]
    public EventCallback<RadioSelectListSelectedEventArgs<TItem>> ItemSelected { get; set; }

    [Parameter] public bool ItemsLoading { get; set; }

    // All CSS classes need inclusion to safelist file to ensure bootstrap and font awesome
    // CSS isolation does not work via the class attribute.
    public string ContainerCssClasses { get; set; }
    public string ItemCssClasses { get; set; }

    /// <summary>
    /// Clicking the item that is already selected clears the selection (IsSelected false). Clicking
    /// any other item selects it instead (IsSelected true).
    /// </summary>
    private async Task SelectListItem_OnClick(TItem item, MouseEventArgs mouseEventArgs)
    {
        RadioSelectListSelectedEventArgs<TItem> args;

        // If the item was selected, deselect it, otherwise select it. Then raise the ItemSelected event
        if (SelectedItem != null && SelectedItem.Equals(item))
        {
            // TItem is constrained to a class, so default here is null and no item counts as
            // selected.
            SelectedItem = default;
            args = new RadioSelectListSelectedEventArgs<TItem>(item, false);
        }
        else
        {
            SelectedItem = item;
            args = new RadioSelectListSelectedEventArgs<TItem>(item, true);
        }

        // Re-renders before the callback runs, so the new checked state shows even if the parent's
        // handler is slow.
        StateHasChanged();
        await ItemSelected.InvokeAsync(args);
    }

    /// <summary>
    /// Compares items with Equals, the same test the click handler uses, so the checked mark and
    /// the toggle logic agree.
    /// </summary>
    private string CheckedState(TItem item)
    {
        if (SelectedItem != null && SelectedItem.Equals(item))
        {
            return "checked";
        }
        return null;
    }
}
