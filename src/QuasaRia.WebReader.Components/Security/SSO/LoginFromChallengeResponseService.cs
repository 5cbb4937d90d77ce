/*
 * Completes a sign-in after the browser returns from the server's single-sign-on page. Process
 * first runs new-user initialization and reads the challenge query value from the current URL. It
 * then signs out any existing session and exchanges the challenge through the server sign-in
 * service. An authenticated result drives post-login initialization. Failures come back as an
 * error result, except a missing challenge, which throws.
 */
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Security;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.WebReader.Components.Security.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using QuasaRia.WebReader.Components.Initialization;
using QuasaRia.Web.Core.Urls;
using QuasaRia.WebReader.Components.Security.PritenexTokenLogin;

namespace QuasaRia.WebReader.Components.Security.SSO;

public class LoginFromChallengeResponseService
{
    private readonly NavigationManager navigationManager;
    private readonly AuthenticationStateProvider authStateProvider;
    private readonly NewUserInitialization newUserInitialization;
    private readonly NewAuthenticatedUserInitialization newAuthenticatedUserInitialization;
    private readonly QuasaRiaServerSignInService quasaRiaServerSignInService;
    private readonly ILogger<LoginFromTokenService> logger;

    public LoginFromChallengeResponseService(NavigationManager navigationManager, AuthenticationStateProvider authStateProvider, NewUserInitialization newUserInitialization, NewAuthenticatedUserInitialization newAuthenticatedUserInitialization, QuasaRiaServerSignInService quasaRiaServerSignInService, ILogger<LoginFromTokenService> logger)
    {
        this.navigationManager = navigationManager;
        this.authStateProvider = authStateProvider;
        this.newUserInitialization = newUserInitialization;
        this.newAuthenticatedUserInitialization = newAuthenticatedUserInitialization;
        this.quasaRiaServerSignInService = quasaRiaServerSignInService;
        this.logger = logger;
    }

    public async Task<EmptyResult> Process()
    {
        await newUserInitialization.Initialize();
        if (!TryGetChallenge(out var challenge)) throw new InvalidOperationException("Could not find the Challenge in the callback URL");

        //If logged in clear sign out
        var authState = await authStateProvider.GetAuthenticationStateAsync();
        // Signing out first means the new sign-in starts without the previous user's session or
        // browser cache.
        if (AuthenticationHelper.IsAuthenticated(authState.User)) await newAuthenticatedUserInitialization.TryClearBrowserCacheAndSignOut();

        var result = await quasaRiaServerSignInService.SignIn(challenge);
        // A non-authenticated result becomes an error result carrying the sign-in service's
        // message.
        if (result.IsAuthenticated) return await HandleAuthenticated(result);

        return EmptyResult.Error(result.ErrorMessage);
    }

    private async Task<EmptyResult> HandleAuthenticated(ClientSignInResult signInResult)
    {
        try
        {
            await newAuthenticatedUserInitialization.SignInFromSsoAuthenticationAndInitialize(signInResult);

            return EmptyResult.Success();
        }
        catch (Exception e)
        {
            // Any failure during post-login initialization also signs the user out again, so a
            // half-initialized session is not left behind, and the exception text is returned in
            // the error.
            logger.LogError(e, $"Failed to perform post-login initialization from a Challenge-Response sign in.");
            await newAuthenticatedUserInitialization.TryClearBrowserCacheAndSignOut();
            return EmptyResult.Error($"Failed to perform post-login initialization from an Challenge-Response sign in: {e.Message}");
        }
    }

    private bool TryGetChallenge(out string challenge)
    {
        // Reads the challenge value from the current URL's query string; returns false when it is
        // absent.
        return navigationManager.TryGetQueryString("challenge", out challenge);
    }
}
