/*
 * Renders the page body inside MainLayout, then adds a style block. The style forces the grid
 * container to the full viewport height and clips overflow on main, so the page itself never
 * scrolls and content inside main must handle its own scrolling.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.WebApp.Layouts;

[Authorize]
[Layout(typeof(MainLayout))]
public class MainLayoutFixedHeight : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Body);
        builder.AddMarkupContent(1, "\n\n");
        // The !important height overrides any other height set on div.cssgrid.
        builder.AddMarkupContent(2,
            "<style>\n" +
            "    div.cssgrid {\n" +
            "        height: 100vh !important;        \n" +
            "    }\n" +
            "\n" +
            "    main {\n" +
            "        height: 100%;\n" +
            "        /*\n" +
            "        I don't really know why this overflow setting is needed if child elements define a height and an overflow setting but here we are.\n" +
            "        It stops the whole page scrolling and forces anything in the main content to take care of it's own scrolling which is what we want.\n" +
            "        */\n" +
            "        overflow: hidden;\n" +
            "    }\n" +
            "</style>");
    }
}
