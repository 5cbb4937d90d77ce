/*
 * Shows the path from the root to the report selector's current folder as clickable segments, with
 * a search-results label in front while search text is set. OnParametersSet rebuilds the path list
 * from the current folder. Clicking any segment passes that folder back to the view model's
 * FolderSelected.
 */
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components;

#pragma warning disable BL0007 // Component parameters should be auto properties
public class BreadcrumbTrail : QuasaRiaServicesComponentBase
{
    [Parameter, EditorRequired]
    public ReportSelectorViewModel ViewModel { get; set; } = null!;

    private List<ReportSelectorItemViewModel> folders = new();

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "breadcrumb-trail");

        if (ViewModel.SearchText != null)
        {
            __builder.AddMarkupContent(2, "<span>Search Results:&nbsp;</span>");
        }

        for (var i = 0; i < folders.Count; i++)
        {
            // Copying the item into a loop-local variable gives each click lambda its own folder.
            // Capturing i instead would make every segment see the loop's final index.
            var folder = folders[i];
            
            if (i != 0)
            {
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "separator");
                __builder.AddContent(5, (UIHelpers.FileFolderSeparatorMarkup));
                __builder.CloseElement();
            }

            var cssClass = string.Empty;
            // Only the last segment, which is the current folder, is bold. For a path Root, Sales,
            // Q1 the output is Root, separator, Sales, separator, Q1 in bold.
            if (i == folders.Count - 1)
            {
                cssClass = "fw-bold";
            }

            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "p-1 cursor-pointer " + cssClass);
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ItemClicked(folder)));
            __builder.AddContent(9, folder.Name);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    
        __builder.AddMarkupContent(10, "\n\n\n");
        __builder.AddMarkupContent(11, "<style>\n    span.separator {\n    }\n\n    div.breadcrumb-trail {\n        color: var(--fc-on-card);\n        display: flex;\n        align-items: center;\n    }\n</style>");
    }

    protected override void OnParametersSet()
    {
        // The path is turned into a list once per parameter set, so BuildRenderTree can index it
        // and read its Count.
        this.folders = ViewModel.CurrentFolder.GetFileAndFolderPath().ToList();
    }

    private void ItemClicked(ReportSelectorItemViewModel item)
    {
        ViewModel.FolderSelected(item);
    }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
