/*
 * Serves /launch with a single button-styled link that opens the browse-reports page in a new tab.
 * The link target comes from UrlGenerator.BuildBrowseReportsUrl and is computed once when the
 * component initialises.
 */
using QuasaRia.WebReader.Components;
using QuasaRia.WebReader.Components.Url;
using QuasaRia.WebReader.WebApp.Layouts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.Embedded
{
    [Authorize]
    [Layout(typeof(BaseLayout))]
    [Route("/launch")]
    public class Launch : QuasaRiaServicesComponentBase
    {
        [Inject] private UrlGenerator urlGenerator { get; set; } = null!;
        /// <summary>
        /// This starts empty and is filled in OnInitialized. Blazor runs OnInitialized before the
        /// first render, so the link is drawn with the generated URL.
        /// </summary>
        private string browseReportsUrl = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "QuasaRia Reader | Launch");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n\n\n\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "p-4");
            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "href", browseReportsUrl);
            builder.AddAttribute(8, "class", "btn btn-sm btn-fc-primary");
            // _blank opens the reports in a separate tab and leaves this launch page where it is.
            builder.AddAttribute(9, "target", "_blank");
            builder.AddMarkupContent(10, "<i class=\"la la-external-link-alt\"></i>\n        Browse Reader Reports\n    ");
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // The URL is computed only once per component instance, so later parameter changes do
            // not regenerate it.
            browseReportsUrl = urlGenerator.BuildBrowseReportsUrl();
        }
    }
}
