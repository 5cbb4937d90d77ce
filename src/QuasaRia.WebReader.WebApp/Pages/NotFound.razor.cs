/*
 * Renders a not-found message with a matching page title and a link back to the site root. The
 * class has no route of its own; CatchAllRoutePage shows it when a path does not map to a
 * repository server.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.Pages
{
    [Authorize]
    public class NotFound : QuasaRiaServicesComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "QuasaRia Reader | Not found");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n\n");
            builder.AddMarkupContent(4, "<p class=\"m-3\">\n    Sorry, there's nothing at this address. Navigate <a href=\"/\">back home</a>.\n</p>");
        }
    }
}
