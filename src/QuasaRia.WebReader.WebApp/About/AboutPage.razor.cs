/*
 * Renders the About page at /about inside BaseLayout. It sets the browser title, draws a heading
 * row, and places the AboutContent component in a single Bootstrap column of a container.
 */
using QuasaRia.WebReader.Components;
using QuasaRia.WebReader.Components.About;
using QuasaRia.WebReader.WebApp.Layouts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.About
{
    /// <summary>
    /// The class carries both AllowAnonymous and Authorize. In ASP.NET Core authorization
    /// AllowAnonymous takes precedence, so the page can be viewed without signing in.
    /// </summary>
    [AllowAnonymous]
    [Authorize]
    [Layout(typeof(BaseLayout))]
    [Route("/about")]
    public class AboutPage : QuasaRiaServicesComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle receives its text as a ChildContent render fragment rather than as a plain
            // string attribute.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "QuasaRia Reader | About");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n\n\n\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");
            builder.AddMarkupContent(6, "<div class=\"row border-bottom mb-4\"><h2>About</h2></div>\n\n    ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col");
            builder.OpenComponent<AboutContent>(11);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
