/*
 * Registers the gateway service's own dependencies with the container, with mixed lifetimes. Date,
 * token, configuration-manager, middleware and file-system services are created for each
 * resolution, while processing state and gateway configuration exist once for the whole process.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.GatewayServices;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Dates;
using QuasaRia.Core.Gateway.Helpers;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.GatewayService.Middleware;
using QuasaRia.GatewayService.Services;
using QuasaRia.Web.Core.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.GatewayService;

public class IocModule : QuasaRiaIocModule
{
    public override void Load(IServiceCollection services)
    {
        // Dates
        services.AddTransient<ICurrentDateProvider, CurrentDateProvider>();

        services.AddScoped<IocContainerProvider>();

        services.AddQuasaRiaServerApi();

        services.AddSingleton<ISecurityInfo, UserSecurityInfo>();

        // Catalogs
        services.AddColumnProvider(true);

        // Singleton, so job state set through one DatabaseReinitializationService instance is seen
        // by every other resolution of the manager.
        services.AddSingleton<ProcessingStateManager>();

        services.AddTransient<AccessTokenManager>();

        // Singleton, so configuration stored by the transient manager at startup or on save stays
        // visible to later resolutions.
        services.AddSingleton<GatewayServiceConfigurationProvider>();

        services.AddTransient<GatewayServiceConfigurationManager>();

        services.AddTransient<ConfigureApiClientMiddleware>();

        services.AddTransient<ConfigureIocMiddleware>();

        services.AddTransient<CustomAuthenticationHandler>();

        services.AddTransient<GatewayServiceApi>();

        services.AddTransient<DatabaseReinitializationService>();

        services.AddTransient<IFile, Core.IO.File>();

        services.AddTransient<IDirectory, Core.IO.Directory>();
    }
}
