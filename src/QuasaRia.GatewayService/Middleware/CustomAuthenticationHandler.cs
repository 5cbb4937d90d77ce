/*
 * Implements the CustomGatewayServiceAuth scheme. A request is authenticated only when the server
 * API connection reports itself configured and authenticated, and a live TestAuthenticated call
 * returns a success status code. The resulting principal has no claims. InitializeAsync stores the
 * response so that ChallengeAsync and ForbidAsync can set 401 or 403 on it.
 */
using QuasaRia.Core.ApiClient.GatewayServices;
using QuasaRia.Core.QuasaRiaServerApi;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace QuasaRia.GatewayService.Middleware;

public class CustomAuthenticationHandler : IAuthenticationHandler
{
    public const string AuthScheme = "CustomGatewayServiceAuth";
    private readonly GatewayServiceApi gatewayServiceApi;
    private readonly QuasaRiaServerApiConnection quasaRiaServerApi;
    /// <summary>
    /// Set by InitializeAsync; ChallengeAsync and ForbidAsync rely on that call having happened
    /// first.
    /// </summary>
    private HttpResponse? response;

    public CustomAuthenticationHandler(GatewayServiceApi gatewayServiceApi, QuasaRiaServerApiConnection quasaRiaServerApi)
    {
        this.gatewayServiceApi = gatewayServiceApi;
        this.quasaRiaServerApi = quasaRiaServerApi;
    }

    public async Task<AuthenticateResult> AuthenticateAsync()
    {
        if (!quasaRiaServerApi.IsConfigured)
        {
            return AuthenticateResult.Fail("Gateway Service is not yet configured.");
        }

        if (!quasaRiaServerApi.IsAuthenticated)
        {
            return AuthenticateResult.Fail("API Client is not yet configured.");
        }

        // Test API client authentication to ensure its still working
        var testResult = await gatewayServiceApi.TestAuthenticated();
        // Each request that passes the earlier checks makes one round trip to the server here.
        if (!testResult.ResponseMessage.IsSuccessStatusCode)
        {
            return AuthenticateResult.Fail("API Client could not authenticate with the Server.");
        }

        // Passing the scheme as the authentication type makes the identity count as authenticated
        // even though it has no claims.
        var identity = new ClaimsIdentity(AuthScheme);
        var principal = new ClaimsPrincipal(identity);
        return AuthenticateResult.Success(new AuthenticationTicket(principal, AuthScheme));
    }

    public Task ChallengeAsync(AuthenticationProperties? properties)
    {
        response!.StatusCode = 401;
        return Task.CompletedTask;
    }

    public Task ForbidAsync(AuthenticationProperties? properties)
    {
        response!.StatusCode = 403;
        return Task.CompletedTask;
    }

    public Task InitializeAsync(AuthenticationScheme scheme, HttpContext context)
    {
        response = context.Response;
        return Task.CompletedTask;
    }
}
