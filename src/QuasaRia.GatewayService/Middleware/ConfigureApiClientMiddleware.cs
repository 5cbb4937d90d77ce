/*
 * Runs on each request to prepare the shared server API connection. If the connection is not
 * configured yet, it sets the base address from the stored configuration. It then copies the
 * parameter of the incoming Authorization header into the connection as its access token. Any
 * exception is logged as a warning, and the request continues either way.
 */
using System.Net.Http.Headers;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Web;
using QuasaRia.GatewayService.Services;
using Microsoft.AspNetCore.Http;

namespace QuasaRia.GatewayService.Middleware;

public class ConfigureApiClientMiddleware : IMiddleware
{
    private readonly GatewayServiceConfigurationProvider configurationProvider;
    private readonly QuasaRiaServerApiConnection quasaRiaServerApiConn;
    private readonly ILogger<ConfigureApiClientMiddleware> logger;

    public ConfigureApiClientMiddleware(
        GatewayServiceConfigurationProvider configurationProvider,
        QuasaRiaServerApiConnection quasaRiaServerApiConn,
        ILogger<ConfigureApiClientMiddleware> logger)
    {
        this.configurationProvider = configurationProvider;
        this.quasaRiaServerApiConn = quasaRiaServerApiConn;
        this.logger = logger;
    }

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        TryConfigureApiClient(context);

        await next(context);
    }

    private void TryConfigureApiClient(HttpContext context)
    {
        try
        {
            if (!quasaRiaServerApiConn.IsConfigured)
            {
                var serverUrl = new ServerUrl { Url = configurationProvider.Config.ServerAddress };
                // An invalid address only logs the joined validation messages. The connection then
                // stays unconfigured, and the check runs again on the next request.
                if (serverUrl.IsValid)
                    quasaRiaServerApiConn.ChangeBaseUri(serverUrl);
                else
                    logger.LogWarning("The provided Server URL is not valid: {ValidationMessages}",
                        string.Join(". ", serverUrl.Validate().Select(x => x.Message)));
            }

            string? authorization = context.Request?.Headers?.Authorization.ToString();
            if (string.IsNullOrEmpty(authorization)) return;

            // A header that does not parse skips SaveTokens. For example, "Bearer abc" parses with
            // abc as the parameter.
            if (!AuthenticationHeaderValue.TryParse(authorization, out var authHeader)) return;

            // Only the parameter is stored as the access token; the scheme name is not checked or
            // kept.
            var tokenSet = new TokenSetModel() { AccessToken = authHeader.Parameter };
            quasaRiaServerApiConn.SaveTokens(tokenSet);
        }
        catch (Exception ex)
        {
            // Because the exception is swallowed, the pipeline still runs, and later
            // authentication sees whatever state the connection was left in.
            logger.LogWarning(ex, "An error occurred during configuration of the Gateway API client.");
        }
    }
}
