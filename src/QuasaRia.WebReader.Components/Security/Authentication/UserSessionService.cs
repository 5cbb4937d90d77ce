using System.Security.Claims;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.WebReader.Components.Security.ActiveSessions;
using QuasaRia.WebReader.Components.Security.Licencing;
using QuasaRia.WebReader.Components.Security.SavedAuthInfo;
using Microsoft.AspNetCore.Components.Authorization;

namespace QuasaRia.WebReader.Components.Security.Authentication;

/// <summary>
/// Signs the user of this circuit in and out: sets the circuit's authentication state and security
/// info and keeps the session in the browser's and the process's session trackers.
/// </summary>
public class UserSessionService(AuthenticationStateProvider authenticationStateProvider,
                                AuthenticatedSessionTracker authenticatedSessionTracker,
                                ActiveSessionTracker activeSessionTracker,
                                BrowserIdentifierProvider browserIdentifierProvider,
                                SavedAuthInfoService savedAuthInfoService,
                                ISecurityInfo securityInfo)
{
    public AuthenticatedSessionData GetAuthenticatedSessionData()
    {
        if (!authenticatedSessionTracker.TryGetAuthenticatedSessionDataForBrowserIdentifier(browserIdentifierProvider.BrowserIdentifier, out var sessionData))
        {
            throw new InvalidOperationException("There is no authenticated session for this browser.");
        }

        return sessionData;
    }

    public Task SignInFromValidBrowserSessionData(AuthenticatedSessionData sessionData)
    {
        SignIn(sessionData);
        return Task.CompletedTask;
    }

    public Task<AuthenticatedSessionData> SignInFromSsoAuthentication(ClientSignInResult signInResult)
    {
        return Task.FromResult(SignIn(signInResult));
    }

    public Task<AuthenticatedSessionData> SignInFromPritenexTokenAuthentication(ClientSignInResult signInResult)
    {
        return Task.FromResult(SignIn(signInResult));
    }

    public async Task SignOut()
    {
        if (browserIdentifierProvider.HasBrowserIdentifier)
        {
            authenticatedSessionTracker.ClearAuthenticatedSessionForBrowser(browserIdentifierProvider.BrowserIdentifier);
            activeSessionTracker.ClearAllSessionsForBrowser();
        }

        SetAuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        await savedAuthInfoService.ClearRefreshToken();
    }

    public void KeepSessionAlive()
    {
        if (browserIdentifierProvider.HasBrowserIdentifier)
        {
            authenticatedSessionTracker.KeepSessionAlive(browserIdentifierProvider.BrowserIdentifier);
        }
    }

    public Task OnClientCircuitClosed()
    {
        activeSessionTracker.RemoveActiveSession();
        return Task.CompletedTask;
    }

    private AuthenticatedSessionData SignIn(ClientSignInResult signInResult)
    {
        var sessionData = new AuthenticatedSessionData
        {
            ClaimsPrincipal = signInResult.ClaimsPrincipal,
            QuasaRiaUserId = AuthenticationHelper.GetUserId(signInResult.ClaimsPrincipal),
            BrowserDeviceId = browserIdentifierProvider.BrowserIdentifier,
            IdleSessionTime = TimeSpan.FromMinutes(signInResult.IdleTimeMinutes)
        };

        // A new sign-in on this browser ends the user's sessions on other browsers.
        activeSessionTracker.ClearSessionForUserOnDifferentDevice(sessionData.QuasaRiaUserId);
        authenticatedSessionTracker.RegisterAuthenticatedSessionForBrowser(sessionData);
        SignIn(sessionData);
        return sessionData;
    }

    private void SignIn(AuthenticatedSessionData sessionData)
    {
        activeSessionTracker.RegisterNewActiveSession(sessionData);
        authenticatedSessionTracker.KeepSessionAlive(sessionData.BrowserDeviceId);
        SetAuthenticationState(sessionData.ClaimsPrincipal);
    }

    private void SetAuthenticationState(ClaimsPrincipal user)
    {
        securityInfo.ClaimsPrincipal = user;
        ((IHostEnvironmentAuthenticationStateProvider)authenticationStateProvider).SetAuthenticationState(Task.FromResult(new AuthenticationState(user)));
    }
}
