/*
 * Builds the folder tree in the report selector's side panel: two fixed entries for recent and
 * favourite reports, then each folder that the panel's helper view model chooses to show, indented
 * and styled by that helper. OnParametersSet rebuilds the helper from the selector's full folder
 * list and the current folder's Id, so visibility and styling follow the current folder after each
 * parameter update. Every entry's click goes to FolderSelected on the selector view model.
 */
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using QuasaRia.WebReader.Components.Themes;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components;

#pragma warning disable BL0007 // Component parameters should be auto properties
public class FolderSidePanel : QuasaRiaServicesComponentBase
{
    [Parameter, EditorRequired]
    public ReportSelectorViewModel ReportSelectorViewModel { get; set; } = null!;

    [CascadingParameter]
    public ThemeViewModel ThemeViewModel { get; set; } = null!;

    /// <summary>
    /// Rebuilt rather than updated in OnParametersSet, so it carries nothing from one parameter set
    /// to the next beyond what the selector view model supplies.
    /// </summary>
    private FolderSidePanelViewModel viewModel = null!;

    /// <inheritdoc/>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "FolderSidePanel p-3");
        __builder.AddMarkupContent(2, "<div class=\"d-flex\"><span class=\"fw-bold my-1\">Folders</span></div>\n\n    <div class=\"mt-3\"></div>\n\n    ");
        __builder.OpenElement(3, "p");
        __builder.AddAttribute(4, "class", "folder-item " + CSSClassForRecentsFolder);
        __builder.AddAttribute(5, "title", "Browse Your Recently Opened Reports");
        // The fixed entries pass the selector's own special folder items, which are the same
        // objects the emphasis properties below compare against.
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ItemClicked(ReportSelectorViewModel.RecentlyOpenedFolderItemViewModel)));
        __builder.OpenElement(7, "span");
        __builder.AddAttribute(8, "class", "py-1 list-icon " + GetFolderIcon());
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n        Recents\n    ");
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\n\n    ");
        __builder.OpenElement(11, "p");
        __builder.AddAttribute(12, "class", "folder-item " + CSSClassForFavouriteFolder);
        __builder.AddAttribute(13, "title", "Browse Your Favourite Reports");
        __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ItemClicked(ReportSelectorViewModel.FavouritesFolderItemViewModel)));
        __builder.OpenElement(15, "span");
        __builder.AddAttribute(16, "class", "py-1 list-icon " + GetFolderIcon());
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\n        Favorites\n    ");
        __builder.CloseElement();

        // Loops over all folders but skips any that ShowFolder rejects. Indentation comes from
        // CalcMarginHtmlForFolder as an inline margin-left, and the class comes from
        // CalcCSSClassForPElement.
        foreach (var itemViewModel in viewModel.Items)
        {
            if (viewModel.ShowFolder(itemViewModel))
            {
                __builder.OpenElement(18, "p");
                __builder.AddAttribute(19, "style", "margin-left: " + viewModel.CalcMarginHtmlForFolder(itemViewModel));
                __builder.AddAttribute(20, "class", "folder-item " + viewModel.CalcCSSClassForPElement(itemViewModel));
                // A foreach variable is fresh on each iteration, so each lambda selects its own
                // folder.
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ItemClicked(itemViewModel)));
                __builder.OpenElement(22, "span");
                __builder.AddAttribute(23, "class", "py-1 list-icon " + GetFolderIcon());
                __builder.AddAttribute(24, "title", "Browser Folder " + itemViewModel.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\n                ");
                __builder.AddContent(26, itemViewModel.Name);
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(27, "\n\n\n");
        __builder.AddMarkupContent(28, "<style>\n    .FolderSidePanel {\n        border-right: 1px solid lightgray;\n        height: 100%;\n        overflow-y: auto;\n    }\n\n        .FolderSidePanel > .folder-item {\n            cursor: pointer;\n        }\n\n    .folder-emphasis {\n        color: var(--fc-primary);\n        font-weight: bold;\n    }\n</style>");
    }

    /// <summary>
    /// Shared by the fixed entries and the folder rows. It returns Font Awesome classes by default
    /// and Line Awesome classes when the theme's IsPritenex is true.
    /// </summary>
    private string GetFolderIcon()
    {
        if (!ThemeViewModel.IsPritenex)
        {
            return "fa-regular fa-folder fa-fw";
        }

        return "las la-folder la-fw";
    }

    private void ItemClicked(ReportSelectorItemViewModel itemViewModel)
    {
        ReportSelectorViewModel.FolderSelected(itemViewModel);
    }

    protected override void OnParametersSet()
    {
        // Runs before each render that follows a parameter change, so the tree reflects the latest
        // AllFolders and CurrentFolder. CurrentFolder must be set by then, because its Id is read
        // directly.
        viewModel = new(ReportSelectorViewModel.AllFolders, ReportSelectorViewModel.CurrentFolder.Id);
    }

    private string CSSClassForFavouriteFolder
    {
        get
        {
            // Emphasis is turned off while search text is set, so during a search neither fixed
            // entry is highlighted even if it is the current folder. Otherwise Favorites is
            // emphasised when the current folder is the selector's favourites item.
            if (ReportSelectorViewModel.SearchText is null && ReportSelectorViewModel.CurrentFolder == ReportSelectorViewModel.FavouritesFolderItemViewModel)
            {
                return "folder-emphasis";
            }

            return string.Empty;
        }
    }

    private string CSSClassForRecentsFolder
    {
        get
        {
            // Applies the same rule as the favourites property, this time to the recently opened
            // folder item.
            if (ReportSelectorViewModel.SearchText is null && ReportSelectorViewModel.CurrentFolder == ReportSelectorViewModel.RecentlyOpenedFolderItemViewModel)
            {
                return "folder-emphasis";
            }

            return string.Empty;
        }
    }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
