/*
 * Code-behind for the user menu. On initialization it checks the "PasswordAuthOnly" policy to
 * decide whether the change-password button shows. After each render it continues only for an
 * authenticated user. If the security info has no principal yet, it waits 500 ms and requests
 * another render, so it keeps polling until one appears. It then fills in the username, repository
 * URL and a two-character button label. Rendering also requires the embedded view mode to be
 * Normal.
 */
using System.Security.Claims;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.About;
using QuasaRia.WebReader.Components.EmbeddedReports;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.UserMenu;

public partial class UserMenu
{
    [CascadingParameter]
    private Task<AuthenticationState>? authStateProvider { get; set; }

    [Inject] private IRepositoryServerProvider repositoryServerProvider { get; set; } = null!;
    [Inject] private ISecurityInfo securityInfo { get; set; } = null!;
    [Inject] private IAuthorizationService authorizationService { get; set; } = null!;
    [Inject] private IEmbeddedModeService embeddedMode { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    private string usernameButtonDisplayText = "??";

    private bool showChangePasswordButton;

    protected override async Task OnInitializedAsync()
    {
        var authState = await authStateProvider!;
        var result = await authorizationService.AuthorizeAsync(authState.User, "PasswordAuthOnly");
        showChangePasswordButton = result.Succeeded;
    }

    private string loggedInUsername = null!;
    private string repositoryUrl = null!;
    private bool renderComponent;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var authState = await authStateProvider!;
        if (!AuthenticationHelper.IsAuthenticated(authState.User))
            return;

        if (securityInfo.ClaimsPrincipal == null)
        {
            await Task.Delay(500);
            StateHasChanged();
            return;
        }

        HandleAuthenticatedAndInitialized(authState);
    }

    private void HandleAuthenticatedAndInitialized(AuthenticationState authState)
    {
        // This runs on every authenticated pass before the username check, so the render decision
        // is refreshed even when the user is unchanged.
        DetermineWhetherToRenderComponent(authState.User);

        var username = AuthenticationHelper.GetUsername(authState.User);
        // Without this guard, the StateHasChanged below would trigger a render on every pass and
        // so another pass here, endlessly.
        if (loggedInUsername == username)
            return;

        loggedInUsername = username;
        repositoryUrl = repositoryServerProvider.ServerUrl;
        usernameButtonDisplayText = GetUserMenuButtonDisplayText(authState.User);
        StateHasChanged();
    }

    private string GetUserMenuButtonDisplayText(ClaimsPrincipal user)
    {
        var defaultDisplayText = "??";
        try
        {
            // A username shorter than two characters throws here, so the label stays "??".
            defaultDisplayText = AuthenticationHelper.GetUsername(user).Substring(0, 2);
            var firstName = AuthenticationHelper.GetFirstName(user);
            var surname = AuthenticationHelper.GetSurname(user);
            if (!string.IsNullOrEmpty(firstName))
            {
                // A first name alone gives its first two characters without upper-casing. With a
                // surname too, the label is the upper-cased initials, e.g. "ada" and "lovelace"
                // give "AL". A one-character first name throws and keeps the username-based label.
                defaultDisplayText = firstName.Substring(0, 2);
                if (!string.IsNullOrEmpty(surname))
                    defaultDisplayText = new string(new char[] { firstName.First(), surname.First() }).ToUpper();
            }
        }
        catch
        {
            // Failed so keep Default
        }

        return defaultDisplayText;
    }

    private void DetermineWhetherToRenderComponent(ClaimsPrincipal claimsPrincipal)
    {
        renderComponent = AuthenticationHelper.IsAuthenticated(claimsPrincipal) &&
                          embeddedMode.ViewReportMode == Web.Core.Reports.EmbeddedReport.ViewReportMode.Normal;
    }
}
