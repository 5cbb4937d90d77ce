/*
 * Catches every path that no other page matched. When the lowercased path maps to a repository
 * server, it shows a redirect notice and navigates to the login page, with that server in the
 * serverUrl query string, replacing the history entry. Otherwise it logs a warning and renders the
 * NotFound component.
 */
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.RepositoryServerMapping;
using QuasaRia.WebReader.Components.Url;
using QuasaRia.WebReader.WebApp.Layouts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.Pages
{
    /// <summary>
    /// AllowAnonymous takes precedence over Authorize, so signed-out users reach this page and can
    /// be sent on to login.
    /// </summary>
    [Authorize]
    [AllowAnonymous]
    [Layout(typeof(BaseLayout))]
    [Route("/{*pageRoute}")]
    public class CatchAllRoutePage : QuasaRiaServicesComponentBase
    {
        [Inject] private ILogger<CatchAllRoutePage> logger { get; set; } = null!;
        [Inject] private NavigationManager navigationManager { get; set; } = null!;
        [Inject] private RepositoryServerMappingService repositoryServerMappingService { get; set; } = null!;

        /// <summary>
        /// Bound from the catch-all segment, which takes the whole rest of the path, slashes
        /// included. A null value is treated as empty below.
        /// </summary>
        [Parameter] public string? PageRoute { get; set; }

        /// <summary>
        /// Starts true so that not-found is the default view; only a successful mapping sets it to
        /// false.
        /// </summary>
        private bool ShowNotFound = true;
        private string redirectUrl;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ShowNotFound)
            {
                builder.OpenComponent<NotFound>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "p");
            builder.AddContent(2, "Please wait while you are redirected to ");
            builder.OpenElement(3, "a");
            builder.AddAttribute(4, "href", redirectUrl);
            builder.AddContent(5, redirectUrl);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // The lookup receives lowercase text, so /Sales and /sales are both looked up as
            // sales.
            var route = PageRoute?.ToLower() ?? string.Empty;

            if (repositoryServerMappingService.TryGetRepositoryServerUrlFromPath(route, out var repositoryServerUrl))
            {
                ShowNotFound = false;
                // A relative URL: a mapped value abc becomes login?serverUrl=abc, with
                // QueryHelpers URL-encoding the value.
                redirectUrl = QueryHelpers.AddQueryString("login", "serverUrl", repositoryServerUrl);
                logger.LogInformation("Redirecting client from {PageRoute} to {RedirectUrl}", route, redirectUrl);
                // ReplaceHistoryEntry removes the catch-all address from browser history, so Back
                // does not land on a path that would redirect again.
                navigationManager.NavigateTo(redirectUrl, new NavigationOptions { ReplaceHistoryEntry = true });
                return;
            }

            logger.LogWarning("Requested route {PageRoute} was not found.", route);
        }
    }
}
