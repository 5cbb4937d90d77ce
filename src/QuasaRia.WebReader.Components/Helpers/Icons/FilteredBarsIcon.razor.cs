/*
 * Renders a fixed inline SVG icon by writing the whole markup string as one markup frame at
 * sequence 0. The component takes no parameters, so every instance produces identical output, and
 * the SVG carries no width or height attributes, so surrounding CSS decides its size.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.Helpers.Icons
{
    public class FilteredBarsIcon : QuasaRiaServicesComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<svg viewBox=\"0 0 32 32\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><title>bars-filter</title>\n    <path d=\"M30 6.749h-28c-0.69 0-1.25 0.56-1.25 1.25s0.56 1.25 1.25 1.25v0h28c0.69 0 1.25-0.56 1.25-1.25s-0.56-1.25-1.25-1.25v0zM24 14.75h-16c-0.69 0-1.25 0.56-1.25 1.25s0.56 1.25 1.25 1.25v0h16c0.69 0 1.25-0.56 1.25-1.25s-0.56-1.25-1.25-1.25v0zM19 22.75h-6.053c-0.69 0-1.25 0.56-1.25 1.25s0.56 1.25 1.25 1.25v0h6.053c0.69 0 1.25-0.56 1.25-1.25s-0.56-1.25-1.25-1.25v0z\"></path></svg>");
        }
    }
}
