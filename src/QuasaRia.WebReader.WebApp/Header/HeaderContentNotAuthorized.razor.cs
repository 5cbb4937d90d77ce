/*
 * Renders a minimal header: a spacer followed by the About element, which is shown in its button
 * view mode.
 */
using QuasaRia.WebReader.Components.About;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.Header
{
    /// <summary>
    /// Minimal header that shows only a spacer and the About icon.
    /// </summary>
    [Authorize]
    public class HeaderContentNotAuthorized : QuasaRiaServicesComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The me-auto spacer takes up the free width, which pushes the About element to the
            // right-hand end of the header.
            builder.AddMarkupContent(0, "<span class=\"me-auto\"></span>\n");
            builder.OpenComponent<AboutUIElement>(1);
            builder.AddComponentParameter(2, "AboutUIElementViewMode", AboutUIElementViewMode.Button);
            builder.CloseComponent();
        }
    }
}
