/*
 * Renders a breadcrumb for the report held by the injected active report service: its folder path,
 * then the report name in bold, or the name alone when there is no path. Nothing is cached between
 * renders, so the trail shows the service state at whatever moment this component re-renders. With
 * no open report, only the style block is output.
 */
using QuasaRia.Core.Reports;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Reports.Breadcrumb;

#pragma warning disable BL0007 // Component parameters should be auto properties. This confuses the inject attribute
public class ReportBreadcrumbTrail : QuasaRiaServicesComponentBase
{
    [Inject]
    private IActiveReportService activeReport { get; set; } = null!;

    /// <inheritdoc/>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (activeReport.ReportIsOpen)
        {
            // The null-conditional compared with == true treats a null folder path the same as an
            // empty one, sending both to the name-only branch below.
            if (activeReport.ReportOpeningResult.ReportFolderPath?.Any() == true)
            {
                // The sequence numbers passed to the builder let Blazor diff one render against
                // the next, and each must stay a fixed constant for its source position. The two
                // branches use separate ranges, 0 to 13 and 14 to 19, so any markup edit must keep
                // the numbers unique and unchanged per position.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "p-2 ReportBreadcrumbTrail");
                __builder.AddAttribute(2, "title", "Report name and folder path");
                {
                    // Despite its name, __first becomes true once the first folder has been
                    // written, so a separator goes before every folder except the first. For the
                    // path Finance, Monthly the output is Finance, separator, Monthly.
                    bool __first = false;

                    foreach (var folderPath in activeReport.ReportOpeningResult.ReportFolderPath)
                    {
                        if (__first)
                        {
                            __builder.OpenElement(3, "span");
                            __builder.AddAttribute(4, "class", "mx-1");
                            __builder.AddContent(5, (UIHelpers.FileFolderSeparatorMarkup));
                            __builder.CloseElement();
                        }
                        else
                        {
                            __first = true;
                        }

                        __builder.OpenElement(6, "span");
                        __builder.AddContent(7, folderPath);
                        __builder.CloseElement();
                    }
                }
                // A trailing separator joins the last folder to the report name, giving for
                // example Finance, separator, Monthly, separator, Sales in bold.
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "mx-1");
                __builder.AddContent(10, (UIHelpers.FileFolderSeparatorMarkup));
                __builder.CloseElement();
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "fw-bold");
                __builder.AddContent(13, activeReport.Report.Name);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "p-2 ReportBreadcrumbTrail");
                __builder.AddAttribute(16, "title", "Report name");
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "fw-bold");
                __builder.AddContent(19, activeReport.Report.Name);
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.AddMarkupContent(20, "<style>\n    div.ReportBreadcrumbTrail {\n        color: var(--fc-primary);\n        cursor: default;\n    }\n</style>");
    }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
