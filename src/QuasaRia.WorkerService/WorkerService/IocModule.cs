/*
 * Registers the worker service's own services. The workflow services, security info, gateway
 * client and data provider collection are scoped to a DI scope, while the date provider and the
 * licence, Excel and HANA helpers are transient. RunningWorkflowManager is a singleton, so the
 * hosted service and every other consumer share one instance. StartupExtensions.LoadIocModules
 * loads this module after the core, API client, web and shared client modules.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Helpers;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Dates;
using QuasaRia.Core.Gateway;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Scheduler.Helpers;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Web.Core.Data.Hana;
using QuasaRia.WorkerService.Services;
using Microsoft.Extensions.DependencyInjection;
using IocContainer = QuasaRia.Core.IoC.IocContainer;

namespace QuasaRia.WorkerService;

public class IocModule : QuasaRiaIocModule
{
    public override void Load(IServiceCollection services)
    {
        // Common
        services.AddTransient<ICurrentDateProvider, CurrentDateProvider>();

        // QuasaRia Server Api
        services.AddQuasaRiaServerApi();

        // Data 
        services.AddScoped<IDataProviderCollection, ApiClientDataProviderCollection>();
        // Transient, so every resolve gets a new checker; a checker keeps no state beyond its API
        // client and logger.
        services.AddTransient<ILicencedFeatureChecker, WorkerServiceLicencedFeatureChecker>();
        services.AddTransient<IExcelApplication, NonVstoExcelApplication>();
        services.AddTransient<ISapHanaConnectionStringSettingsBuilder, SapHanaConnectionStringBuilder>();

        // Runtime
        services.AddSingleton<RunningWorkflowManager>();
        services.AddScoped<IocContainerProvider>();

        // Scheduler
        services.AddScoped<RunWorkflowService>();
        services.AddScoped<ScheduledWorkflowEngine>();
        services.AddScoped<ISecurityInfo, UserSecurityInfo>();
        services.AddColumnProvider(true);
        services.AddScoped<IGatewayServiceApiClient, GatewayServiceApiClient>();
    }


    public IocModule()
    {
    }
}
