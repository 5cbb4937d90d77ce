/*
 * Renders a checklist over Items and keeps SelectedItems in step with it: each checkbox change
 * adds or removes its item in the caller-supplied collection itself and then raises
 * SelectedItemsChanged, while CheckedState tells the markup which boxes start checked.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.CheckboxSelectList;

public partial class CheckboxSelectList<TItem> : QuasaRiaServicesComponentBase where TItem : class
{
    [Parameter, EditorRequired]
    public ICollection<TItem> Items { get; set; } = new List<TItem>(capacity: 0);

    [Parameter]
    public RenderFragment<TItem> ChildContent { get; set; } = default!;

    [Parameter]
    public ICollection<TItem>? SelectedItems { get; set; } = new List<TItem>(capacity: 0);

    [Parameter]
    public EventCallback SelectedItemsChanged { get; set; } = default!;

    [Parameter]
    public bool ItemsLoading { get; set; } = false;

    public string ContainerCssClasses { get; set; } = default!;

    /// <summary>
    /// Takes 8 of the 12 hex digits in the final group (index 24 onward) of a new Guid's default
    /// 36-character string, giving each instance its own id.
    /// </summary>
    private readonly string uniqueId = Guid.NewGuid().ToString().Substring(24, 8);

    private async Task Input_OnChange(TItem item, object isCheckedObj)
    {
        bool isChecked = (bool)isCheckedObj;

        if (isChecked)
        {
            SelectedItems!.Add(item);
        }
        else
        {
            SelectedItems!.Remove(item);
        }

        await SelectedItemsChanged.InvokeAsync();
    }

    private string? CheckedState(TItem item)
    {
        if (SelectedItems?.Contains(item) ?? false) return "checked";
        return null;
    }
}
