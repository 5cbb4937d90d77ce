/*
 * Handles a page the user may not view. Once the cascaded authentication state resolves, a
 * signed-in user gets a not-authorized message and warning logs. An anonymous user is sent to the
 * login page, with the current base-relative path carried as returnUrl. The authenticated flag,
 * set during initialization, is what switches the rendered markup.
 */
using QuasaRia.Core.Security;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.Security.RedirectToLogin;

public class RedirectToLogin : QuasaRiaServicesComponentBase
{
    [CascadingParameter]
    private Task<AuthenticationState> authStateProvider { get; set; }

    [Inject]
    private ILogger<RedirectToLogin> logger { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    /// <summary>
    /// Stays false until OnInitializedAsync sees a signed-in user, so the first render shows the
    /// fallback login link.
    /// </summary>
    private bool authenticated;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (authenticated)
        {
            builder.AddMarkupContent(0, "<p>You are not authorized to view this page.</p>");
            return;
        }

        builder.OpenElement(1, "p");
        builder.AddContent(2, "Click ");
        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "href", "login");
        builder.AddContent(5, "here");
        builder.CloseElement();
        builder.AddContent(6, " if you are not redirected to the login page.");
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var authState = await authStateProvider;
        if (AuthenticationHelper.IsAuthenticated(authState.User))
        {
            authenticated = true;
            logger.LogWarning("User {User} attempted to view a page in which they are not authorized. {Page}",
                AuthenticationHelper.GetUsername(authState.User),
                navigationManager.Uri);
            logger.LogWarning($"Page Requested: {navigationManager.Uri}");
        }

        else
        {
            RedirectToLoginPage();
        }
    }

    private void RedirectToLoginPage()
    {
        const string loginPage = "login";

        var returnUrl = navigationManager.ToBaseRelativePath(navigationManager.Uri);
        if (!string.IsNullOrEmpty(returnUrl))
        {
            var navigationTargetUrl = QueryHelpers.AddQueryString(loginPage, "returnUrl", returnUrl);
            navigationManager.NavigateTo(navigationTargetUrl);
            return;
        }

        navigationManager.NavigateTo(loginPage);
    }
}
