/*
 * Signs the user out after the page has shown a "please wait" message, then forces a full reload
 * of the site root. Authorize is paired with AllowAnonymous, and AllowAnonymous takes precedence,
 * so the page can be reached without a signed-in user.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.WebReader.Components.Security.Licencing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.WebApp.Security;

[Authorize]
[AllowAnonymous]
[Route("/logout")]
public class LogoutPage : QuasaRiaServicesComponentBase
{
    [Inject] private ILogger<LogoutPage> logger { get; set; } = null!;
    [Inject] private BrowserIdentifierProvider browserIdentifierProvider { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;
    [Inject] private UserSessionService userSessionService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "QuasaRia Reader | Sign Out")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<div class=\"m-2\"><p>Please wait while you are signed out ...</p></div>");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The work runs only on the first render, after the wait message is on screen; later
        // renders do nothing.
        if (firstRender)
        {
            logger.LogInformation("Logout Page - OnAfterRenderAsync");

            // The browser identifier is ensured before SignOut is called, and each step is logged
            // so a stalled logout shows how far it got.
            await browserIdentifierProvider.EnsureBrowserIdentifierIsSet();
            logger.LogInformation("Browser Identifier Set {BrowserIdentifier}", browserIdentifierProvider.BrowserIdentifier);

            await userSessionService.SignOut();
            logger.LogInformation("Signed the user out.");

            // forceLoad true makes the browser fetch "/" from the server rather than navigating
            // within the running app.
            navigationManager.NavigateTo("/", true);
        }
    }
}
