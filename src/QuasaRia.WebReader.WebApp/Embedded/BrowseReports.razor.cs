/*
 * Serves /embedded-browse-reports. Each time parameters are set, it tells the embedded mode
 * service to allow report browsing. It renders a two-row grid: the first row is the heading, and
 * the second holds the report selection component inside CustomErrorBoundary. The style block at
 * the end defines that grid.
 */
using QuasaRia.WebReader.Components;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.Reports.OpenReport;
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
    [Route("/embedded-browse-reports")]
    public class BrowseReports : QuasaRiaServicesComponentBase
    {
        [Inject] private IEmbeddedModeService embeddedModeService { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "QuasaRia Reader | Browse Reports");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n\n\n\n\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "home-page-grid");
            builder.AddMarkupContent(6, "<div class=\"my-4 border-bottom\"><h2>Browse Reports</h2></div>\n\n    ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mb-1");
            builder.OpenComponent<CustomErrorBoundary>(9);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<SelectReportItemViewModalContent>(11);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(12, "\n\n");
            // The auto row sizes the heading to its content. minmax(200px, 1fr) gives the report
            // picker at least 200px plus any remaining height, which only fills the page because
            // the grid itself is height 100%.
            builder.AddMarkupContent(13, "<style>\n    .home-page-grid {\n        height: 100%;\n        display: grid;\n        grid-template-rows: auto minmax(200px, 1fr);\n    }\n</style>");
        }

        protected override void OnParametersSet()
        {
            // Reaching this page is what switches the embedded mode service into allowing report
            // browsing.
            embeddedModeService.AllowBrowseReports();
        }
    }
}
