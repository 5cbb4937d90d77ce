/*
 * Lays out report pages as a CSS grid of three parts: a header holding the Header component, main
 * holding the page body, and a footer holding ReportFooterContent. The layout is nested inside
 * BaseLayout, which supplies the notifications and the wait cursor. The inline style fixes the
 * grid to the viewport height with rows sized auto, 1fr and auto, so header and footer stay
 * visible while main takes the rest and clips its own overflow.
 */
using QuasaRia.WebReader.Components.FooterContent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.WebApp.Layouts;

[Authorize]
[Layout(typeof(BaseLayout))]
public class ReportLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The cssgrid class ties this div to the style block below; renaming it on only one side
        // loses the grid layout.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cssgrid");

        builder.OpenElement(2, "header");
        builder.OpenComponent<Header.Header>(3);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(4, "\n    ");

        builder.OpenElement(5, "main");
        builder.AddContent(6, Body);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "footer");
        builder.AddAttribute(9, "class", "fc-menu");
        builder.OpenComponent<ReportFooterContent>(10);
        builder.CloseComponent();
        builder.CloseElement();

        // Closing the outer div here makes header, main and footer its three grid children, in the
        // order that grid-template-rows sizes them.
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n\n");
        builder.AddMarkupContent(12,
            "<style>\n" +
            "    div.cssgrid {\n" +
            "        height: 100vh; /* Footer and Header always visible */\n" +
            "        display: grid;\n" +
            "        grid-template-rows: auto 1fr auto;\n" +
            "    }\n" +
            "\n" +
            "    main {\n" +
            "        height: 100%;\n" +
            "        /* \n" +
            "        I don't really know why this overflow setting is needed if child elements define a height and an overflow setting but here we are. \n" +
            "        It stops the whole page scrolling and forces anything in the main content to take care of it's own scrolling which is what we want.\n" +
            "        */\n" +
            "        overflow: hidden; \n" +
            "        padding: 15px;\n" +
            "    }\n" +
            "\n" +
            "    footer {\n" +
            "        border-top: 1px solid #f8f8f8;\n" +
            "    }\n" +
            "</style>");
    }
}
