/*
 * Shows the report title in a div styled by a per-report format, with the caption as its tooltip.
 * It always outputs a style element containing that format's generated text.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.CSS;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Reports.ReportTitle;

#pragma warning disable BL0007 // Component parameters should be auto properties
public class ReportTitle : QuasaRiaServicesComponentBase
{
    [Parameter, EditorRequired]
    public ReportTitleViewModel ViewModel { get; set; } = null!;

    /// <inheritdoc/>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // No div is rendered for a null or empty title, but the style element below is still
        // written.
        if (ViewModel.HasTitle)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", ViewModel.WebFormatStyle.ClassSelector + " py-2");
            __builder.AddAttribute(2, "title", ViewModel.Caption);
            __builder.AddContent(3, ViewModel.Title);
            __builder.CloseElement();
        }

        __builder.OpenElement(4, "style");
        __builder.AddMarkupContent(5, "\n    /* Dynamically generated CSS for Report Title -- Begin */\n    ");
        // AddContent writes the WebFormatStyle object's string form as text inside the style
        // element, so its ToString output is the CSS the page receives.
        __builder.AddContent(6, ViewModel.WebFormatStyle);
        __builder.AddMarkupContent(7, "\n    /* Dynamically generated CSS for Report Title -- End */\n");
        __builder.CloseElement();
    }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
