/*
 * Draws one folder entry in the report selector, as a card or as a list row depending on the
 * selector view model's display mode, and selects that folder in the view model when clicked. Icon
 * classes come from the cascading theme, with a large set for cards and a small set for list rows.
 */
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using QuasaRia.WebReader.Components.Themes;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components;
#pragma warning disable BL0007 // Component parameters should be auto properties

public class FolderItem : QuasaRiaServicesComponentBase
{
    [Parameter, EditorRequired]
    public ReportSelectorViewModel ViewModel { get; set; } = null!;

    [Parameter, EditorRequired]
    public ReportSelectorItemViewModel Item { get; set; } = null!;

    [CascadingParameter]
    public ThemeViewModel ThemeViewModel { get; set; } = null!;

    /// <inheritdoc/>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Only CardView and ListView produce markup; any other display mode renders nothing but
        // the empty style element.
        if (ViewModel.ItemDisplayMode == ReportSelectorItemDisplayMode.CardView)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "card-item cursor-pointer");
            __builder.AddAttribute(2, "title", "Explore Folder " + Item.Name);
            // The whole card is the click target, so clicking either the icon or the name selects
            // the folder.
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ItemClicked));
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "item-card-header");
            __builder.AddMarkupContent(6, "<div class=\"favourite-missing-spacer\"></div>\n            ");
            __builder.OpenElement(7, "i");
            // Card view uses the 4x icon from GetFolderIconLarge, while list view uses the 2x
            // fixed-width icon from GetFolderIconSmall.
            __builder.AddAttribute(8, "class", "py-2 card-icon " + GetFolderIconLarge());
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n\n        <hr class=\"no-margin\">\n\n        ");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "item-card-text folder");
            __builder.OpenElement(12, "span");
            __builder.AddContent(13, Item.Name);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (ViewModel.ItemDisplayMode == ReportSelectorItemDisplayMode.ListView)
        {
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "list-item cursor-pointer");
            // The click handler sits on the whole list row, not just on its icon or name.
            __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ItemClicked));
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "m-2 list-icon " + GetFolderIconSmall());
            __builder.AddAttribute(19, "title", "Open Report " + Item.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(20, "\n        ");
            __builder.OpenElement(21, "b");
            __builder.AddContent(22, Item.Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.AddMarkupContent(23, "<style></style>");
    }

    /// <summary>
    /// The icon set depends on the cascading theme: Font Awesome classes by default, Line Awesome
    /// classes when IsPritenex is true.
    /// </summary>
    private string GetFolderIconSmall()
    {
        if (!ThemeViewModel.IsPritenex)
        {
            return "fa-regular fa-folder-open fa-fw fa-2x";
        }

        return "las la-folder la-fw la-2x";
    }

    /// <summary>
    /// Uses the same theme switch as GetFolderIconSmall, but at 4x size and without the fixed-width
    /// class, for the card layout.
    /// </summary>
    private string GetFolderIconLarge()
    {
        if (!ThemeViewModel.IsPritenex)
        {
            return "fa-regular fa-folder-open fa-4x";
        }

        return "las la-folder la-4x";
    }

    /// <summary>
    /// Hands the folder to the selector view model. This component keeps no state of its own, so
    /// what happens after the click is up to FolderSelected.
    /// </summary>
    private void ItemClicked()
    {
        ViewModel.FolderSelected(Item);
    }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
