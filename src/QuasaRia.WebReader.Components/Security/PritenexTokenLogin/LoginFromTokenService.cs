using System;
using System.Threading.Tasks;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Security;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.Web.Core.PritenexTokenLogin;
using QuasaRia.WebReader.Components.Initialization;
using QuasaRia.WebReader.Components.Security.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.Security.PritenexTokenLogin;

public class LoginFromTokenService
{
    private readonly NavigationManager navigationManager;
    private readonly AuthenticationStateProvider authStateProvider;
    private readonly NewAuthenticatedUserInitialization newAuthenticatedUserInitialization;
    private readonly QuasaRiaServerSignInService quasaRiaServerSignInService;
    private readonly IRepositoryServerProvider repositoryServerProvider;
    private readonly NewUserInitialization newUserInitialization;
    private readonly ILogger<LoginFromTokenService> logger;

    public LoginFromTokenService(
        NavigationManager navigationManager, 
        AuthenticationStateProvider authStateProvider, 
        NewAuthenticatedUserInitialization newAuthenticatedUserInitialization,
        QuasaRiaServerSignInService quasaRiaServerSignInService,
        IRepositoryServerProvider repositoryServerProvider,
        NewUserInitialization newUserInitialization,
        ILogger<LoginFromTokenService> logger
        )
    {
        this.navigationManager = navigationManager;
        this.authStateProvider = authStateProvider;
        this.newAuthenticatedUserInitialization = newAuthenticatedUserInitialization;
        this.quasaRiaServerSignInService = quasaRiaServerSignInService;
        this.repositoryServerProvider = repositoryServerProvider;
        this.newUserInitialization = newUserInitialization;
        this.logger = logger;
    }

    public async Task<EmptyResult> Process()
    {
        // The query holds the refresh token, so only the path is logged
        logger.LogDebug("Login request using Pritenex Tokens. URL: {URL}",
            navigationManager.ToAbsoluteUri(navigationManager.Uri).GetLeftPart(UriPartial.Path));

        // Step 2 Parse the query parameters from the current url
        var parsedUrlQueryResult = LoginFromTokenQueryParser.ParseFromCurrentUrl(navigationManager);
        
        if (!parsedUrlQueryResult.Success)
        {
            throw new PritenexTokenException(parsedUrlQueryResult.ErrorMessage);
        }
        
        await newUserInitialization.Initialize();
        
        // If there is an existing authenticated session, clear the browser cache and sign out
        // before signing in with the new token.
        var authState = await authStateProvider.GetAuthenticationStateAsync();
        if (AuthenticationHelper.IsAuthenticated(authState.User))
        {
            await OnUserIsAlreadyAuthenticated();
        }

        // Step 4 Set the repository server url in the repository server provider. need to go via this for cookies purposes,
        // to keep cookies inline with contexted origin
        await repositoryServerProvider.SetRepositoryServerUrl(parsedUrlQueryResult.RepositoryUrl);

        // Step 5 Validate the token and sign in on the Repository Server
        var validatedPritenexToken = PritenexTokenValidator.ParseAndCheck(parsedUrlQueryResult.RefreshToken);
        
        var signInResult = await quasaRiaServerSignInService.SignIn(validatedPritenexToken);

        // Step 6 Additionally do user details check and licencing check and post login initialization
        EmptyResult result;
        if (signInResult.IsAuthenticated)
        {
            result = await HandleAuthenticated(signInResult);
        }
        else
        {
            result = EmptyResult.Error(signInResult.ErrorMessage);
        }

        return result;
    }

    private async Task OnUserIsAlreadyAuthenticated()
    {
        // Clear browser cache and sign out
        await newAuthenticatedUserInitialization.TryClearBrowserCacheAndSignOut();
    }
    
    private async Task<EmptyResult> HandleAuthenticated(ClientSignInResult signInResult)
    {
        try
        {
            // Call Post-Authentication Initialization
            // This handles licensing, user details, and all other authenticated user setup
            await newAuthenticatedUserInitialization.SignInFromPritenexTokenAuthenticationAndInitialize(signInResult);

            // Success! User is now authenticated and initialized
            return EmptyResult.Success();
        }
        catch (Exception ex)
        {
            // If initialization fails, clean up and return error
            logger.LogError(ex, "Failed to perform post-login initialization from a Pritenex Token sign in.");
            await newAuthenticatedUserInitialization.TryClearBrowserCacheAndSignOut();
            return EmptyResult.Error(
                $"Failed to perform post-login initialization from a Pritenex Token sign in: {ex.Message}");
        }
    }
}
