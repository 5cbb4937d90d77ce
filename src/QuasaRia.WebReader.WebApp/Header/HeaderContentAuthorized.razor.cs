/*
 * Draws the header bar for signed-in users, with content chosen from injected services. The
 * browse-reports button and search box appear only when embedded mode allows browsing. The run,
 * drill-through, filter toggle, export and fullscreen controls appear only while a report is open,
 * and the user menu always appears. StateHasChanged is attached to the report opened and closed
 * events and to the filter display change event, and detached on dispose. The filter button flips
 * the show-filters setting through the settings service and takes its active class from that same
 * setting.
 */
using QuasaRia.WebReader.Components.About;
using QuasaRia.WebReader.Components.DrillThrough;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.Export;
using QuasaRia.WebReader.Components.FullscreenMode;
using QuasaRia.WebReader.Components.Helpers.Icons;
using QuasaRia.WebReader.Components.Reports.OpenReport;
using QuasaRia.WebReader.Components.Reports.ReportSearchBox;
using QuasaRia.WebReader.Components.Reports.RunReport;
using QuasaRia.WebReader.Components.ReportFilters;
using QuasaRia.WebReader.Components.Security;
using QuasaRia.WebReader.Components.Themes;
using QuasaRia.WebReader.Components.UserMenu;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.WebApp.Header
{
    [Authorize]
    public class HeaderContentAuthorized : QuasaRiaServicesComponentBase, IDisposable
    {
        /// <summary>
        /// Supplied by an ancestor's cascading value, and read only to choose the filter button's
        /// icon.
        /// </summary>
        [CascadingParameter] public ThemeViewModel ThemeViewModel { get; set; } = null!;
        [Inject] private IEmbeddedModeService embeddedMode { get; set; } = null!;
        [Inject] private ReportFiltersDisplaySettingsService reportFiltersDisplaySettings { get; set; } = null!;
        [Inject] private IActiveReportService activeReport { get; set; } = null!;

        [Inject] private NavigationManager navigationManager { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (embeddedMode.CanBrowseReports)
            {
                builder.AddMarkupContent(0, "<span class=\"ms-2\"></span>\n    ");
                builder.OpenComponent<BrowseReportsMenuButton>(1);
                builder.CloseComponent();

                // SearchBox is the boundary's only child content, so the boundary's handling
                // covers the search box alone.
                builder.OpenComponent<CustomErrorBoundary>(2);
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(searchBuilder =>
                {
                    searchBuilder.OpenComponent<SearchBox>(4);
                    searchBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // In a flex header, the automatic end margin of this empty span pushes every control
            // rendered after it to the right.
            builder.AddMarkupContent(5, "<span class=\"me-auto\"></span>");

            if (activeReport.ReportIsOpen)
            {
                builder.OpenComponent<RunReportButton>(6);
                // Location tells the run button that it is being placed in the header.
                builder.AddComponentParameter(7, "Location", RunReportButton.RunReportButtonLocation.Header);
                builder.CloseComponent();

                builder.OpenComponent<DrillThroughButton>(8);
                builder.CloseComponent();

                builder.OpenElement(9, "button");
                // The class string ends with "active" when filters are shown, or with a trailing
                // space when they are not. The style block below colours the SVG icon through that
                // active class.
                builder.AddAttribute(10, "class", "btn btn-sm btn-fc-outline-menu nav-button filter-btn " + GetToggleShowReportFiltersIsActiveClass());
                builder.AddAttribute(11, "data-testid", "toggleReportFilters");
                builder.AddAttribute(12, "title", "Toggle Report Filters Side Menu");
                // The EventCallback is created with this component as receiver, so Blazor
                // re-renders the header after the awaited toggle finishes.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleShowReportFiltersSideMenu));
                builder.AddMarkupContent(14, "\n        Filters &nbsp;\n");
                // The Pritenex theme draws an SVG icon, and other themes use a font icon.
                if (ThemeViewModel.IsPritenex)
                {
                    builder.OpenComponent<FilteredBarsIcon>(15);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(16, "<i class=\"fa-solid fa-sliders fa-fw\"></i>");
                }
                builder.CloseElement();

                builder.OpenComponent<ExportToExcel>(17);
                builder.CloseComponent();

                builder.OpenComponent<FullscreenButton>(18);
                builder.CloseComponent();
            }

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "ms-2 me-2");
            builder.OpenComponent<UserMenu>(21);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(22, "\n\n\n");
            // This style element sits in the page markup, so its dropdown and 18px svg rules apply
            // to all matching elements in the document, not just this header. The fill rules
            // colour the Pritenex SVG from the button colour variable normally, and from --fc-menu
            // on hover and when active.
            builder.AddMarkupContent(23, "<style>\n    .dropdown-menu {\n        white-space: nowrap;\n    }\n\n    svg {\n        width: 18px;\n        height: 18px;\n    }\n\n    /* The fill applies colouring to the svg element in the button when the button is active, hovered over or standard outline. */\n    button.filter-btn {\n        fill: var(--bs-btn-color);\n    }\n\n        button.filter-btn:hover {\n            fill: var(--fc-menu);\n        }\n\n        button.filter-btn.active {\n            fill: var(--fc-menu);\n        }\n</style>");
        }

        /// <summary>
        /// This subscribes each time parameters are set, not once at initialisation. Any earlier
        /// handler is removed first, so only one of each is attached and Dispose removes it.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Removing a handler that is not attached does nothing, so these removals are harmless
            // on the first call.
            activeReport.OnReportOpened -= StateHasChanged;
            activeReport.OnReportClosed -= StateHasChanged;
            reportFiltersDisplaySettings.ReportDisplaySettingsChanged -= StateHasChanged;
            activeReport.OnReportOpened += StateHasChanged;
            activeReport.OnReportClosed += StateHasChanged;
            reportFiltersDisplaySettings.ReportDisplaySettingsChanged += StateHasChanged;
        }


        private async Task ToggleShowReportFiltersSideMenu()
        {
            // The current value is read and its negation written, e.g. true becomes false and the
            // filter side menu is hidden.
            var showReportFilters = reportFiltersDisplaySettings.ShowReportFilters;
            await reportFiltersDisplaySettings.UpdateShowReportFilters(!showReportFilters);
        }

        private string GetToggleShowReportFiltersIsActiveClass()
        {
            if (reportFiltersDisplaySettings.ShowReportFilters is false)
            {
                return "";
            }

            return "active";
        }


        /// <summary>
        /// Blazor calls this when the component is removed. Detaching here stops the services from
        /// holding this component and calling StateHasChanged on it afterwards.
        /// </summary>
        void IDisposable.Dispose()
        {
            activeReport.OnReportOpened -= StateHasChanged;
            activeReport.OnReportClosed -= StateHasChanged;
            reportFiltersDisplaySettings.ReportDisplaySettingsChanged -= StateHasChanged;
        }
    }
}
