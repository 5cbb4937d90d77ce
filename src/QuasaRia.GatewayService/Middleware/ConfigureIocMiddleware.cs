/*
 * Gives each request its own DI scope in the container provider, injecting the scope before the
 * rest of the pipeline runs and clearing it afterwards.
 */
using QuasaRia.Web.Core.DependencyInjection;
using Microsoft.AspNetCore.Http;

namespace QuasaRia.GatewayService.Middleware;

public class ConfigureIocMiddleware : IMiddleware
{
    private readonly IocContainerProvider iocContainerProvider;

    public ConfigureIocMiddleware(IocContainerProvider iocContainerProvider)
    {
        this.iocContainerProvider = iocContainerProvider;
    }

    /// <summary>
    /// Returns false for any path containing DatabaseReinitializer, and true when the path value is
    /// null.
    /// </summary>
    public static bool ShouldUseMiddleware(HttpContext httpContext)
    {
        var path = httpContext.Request.Path;
        return path.Value?.Contains("DatabaseReinitializer") != true;
    }

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        // its crucial we avoid leaking scopes from previous request context switches
        try
        {
            iocContainerProvider.InjectScopeForCurrentContext();

            await next(context);
        }
        finally
        {
            // Runs even when a later component throws.
            iocContainerProvider.ClearScopeForCurrentContext();
        }
    }
}
