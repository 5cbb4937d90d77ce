/*
 * Renders the admin-only /diagnostics page. Each time parameters are set, it asks the injected
 * DiagnosticsViewModeFactory for a fresh view model. It then draws the app settings and
 * user/browser settings as bold-name lists, embeds ActiveSessionListView for sessions, and prints
 * the resolved configuration text with its line breaks kept.
 */
using QuasaRia.WebReader.Components;
using QuasaRia.WebReader.Components.Security.ActiveSessions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Hosting;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.Diagnostics
{
    /// <summary>
    /// Restricted to users who pass the QuasaRiaAdminsOnly policy, because the page shows
    /// environment and session details.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "QuasaRiaAdminsOnly")]
    [Route("/diagnostics")]
    public class DiagnosticsPage : QuasaRiaServicesComponentBase
    {
        [Inject] private IHostEnvironment hostEnvironment { get; set; } = null!;
        [Inject] private DiagnosticsViewModeFactory ViewModelFactory { get; set; } = null!;
        /// <summary>
        /// This stays null until OnParametersSet has assigned it, and the render method checks for
        /// that.
        /// </summary>
        private DiagnosticsViewModel? diagnosticsViewModel;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "QuasaRia Reader | Diagnostics");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n\n\n\n");
            builder.AddMarkupContent(4, "<div class=\"row my-4 border-bottom\"><h2>Diagnostics Page</h2></div>");

            // While no view model exists, only the title, heading and a loading message are drawn.
            // The method returns before any of the model's properties are read.
            if (diagnosticsViewModel == null)
            {
                builder.AddMarkupContent(25, "<p>Loading ...</p>");
                return;
            }

            builder.AddMarkupContent(5, "<h4>App Settings</h4>\n    ");
            builder.OpenElement(6, "ul");
            // Every item reuses sequence numbers 7 to 11. With no key given, Blazor diffs repeated
            // items by position, so inserting or removing a setting mid-list updates the items
            // after it.
            foreach (var setting in diagnosticsViewModel.AppSettings)
            {
                builder.OpenElement(7, "li");
                builder.OpenElement(8, "b");
                builder.AddContent(9, setting.Item1);
                builder.CloseElement();
                // A non-breaking space separates the bold name from its value, so a line break
                // never falls right after the name.
                builder.AddContent(10, "\u00A0 ");
                builder.AddContent(11, setting.Item2);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(12, "<h4>User/Browser Settings</h4>\n    ");
            builder.OpenElement(13, "ul");
            foreach (var setting in diagnosticsViewModel.UserBrowserSettings)
            {
                builder.OpenElement(14, "li");
                builder.OpenElement(15, "b");
                builder.AddContent(16, setting.Item1);
                builder.CloseElement();
                builder.AddContent(17, "\u00A0 ");
                builder.AddContent(18, setting.Item2);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(19, "<h4>Sessions</h4>\n    ");
            builder.OpenComponent<ActiveSessionListView>(20);
            builder.CloseComponent();

            builder.AddMarkupContent(21, "<h4>Resolved App Settings</h4>\n    ");
            builder.OpenElement(22, "span");
            // pre-line keeps the newlines in the debug view text while collapsing runs of spaces,
            // so each configuration entry appears on its own line.
            builder.AddAttribute(23, "style", "white-space: pre-line");
            builder.AddContent(24, diagnosticsViewModel.ResolvedAppSettings);
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // The model is rebuilt on every parameter set, so the page shows current values rather
            // than a snapshot from its first load.
            diagnosticsViewModel = ViewModelFactory.Build();
        }
    }
}
