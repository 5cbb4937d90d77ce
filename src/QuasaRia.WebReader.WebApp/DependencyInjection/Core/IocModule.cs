using QuasaRia.WebReader.WebApp.CircuitHandlers;

namespace QuasaRia.WebReader.WebApp.DependencyInjection.Core;

using System;
using System.Diagnostics.CodeAnalysis;

using Blazored.Modal;

using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Helpers;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Gateway;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Security.SecurityInfo;

using QuasaRia.Web.Core.BrowserStorage;
using QuasaRia.Web.Core.CellCountLimit;
using QuasaRia.Web.Core.Data.Hana;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Web.Core.Navigation;
using QuasaRia.Web.Core.Reports.ReportOpening;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.Web.Core.Reports.ReportRunSemaphore;
using QuasaRia.Web.Core.Reports.Selections;

using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Reports;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.SharedClientServices.SSO;

using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.WebReader.Components.Security.Authorization;
using QuasaRia.WebReader.Components.VersionRedirect;
using QuasaRia.WebReader.WebApp.DependencyInjection.DataProtection;
using QuasaRia.WebReader.WebApp.ErrorHandling;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.DependencyInjection;

[ExcludeFromCodeCoverage]
public class IocModule : QuasaRiaIocModule
{
    public override void Load(IServiceCollection services)
    {
        services  
            .AddRazorPages();
        
        services.AddServerSideBlazor( options => 
                                                 {
                                                     // At most 10 disconnected circuits are kept, each
                                                     // for two minutes, so a reconnecting browser can
                                                     // resume its state.
                                                     options.DisconnectedCircuitMaxRetained = 10;
                                                     options.DisconnectedCircuitRetentionPeriod = TimeSpan.FromMinutes(2);
                                                 })
                                  .AddHubOptions(hubOptions => hubOptions.MaximumReceiveMessageSize = 1_048_576);

        services.AddResponseCompression();

        services.AddQuasaRiaServerApi();

        services.AddAuthorizationWithPolicies();

        services.AddQuasaRiaAuthentication();

        services.AddScoped<ISecurityInfo, UserSecurityInfo>();

        // The provider factories are registered in the container first, then SQL Server and SAP
        // HANA are added as static configuration.
        DbProviderFactoryCollection.RegisterInIoC(services);
        DbProviderFactoryCollection.UseSqlServer();
        SapHanaDbProviderFactoryCollectionHelper.UseSapHanaNetCore();

        services.AddScoped<LicenceCheckerProvider>();
        services.AddScoped<IDataProviderCollection, ApiClientDataProviderCollection>();
        services.AddScoped<SpecialRepositoryFolders>();
        services.AddTransient<ILicencedFeatureChecker, LicencedFeatureCheckerByApi>();
        services.AddTransient<IExcelApplication, NonVstoExcelApplication>();
        services
            .AddTransient<ISapHanaConnectionStringSettingsBuilder,
                SapHanaConnectionStringBuilder>();

        // A single semaphore is shared by all circuits so report runs across users are limited
        // together.
        services.AddSingleton<ReportRunSemaphore>();
        services.AddTransient<IReportRunSemaphoreService, ReportRunSemaphoreService>();

        // Circuit handlers run in ascending Order: the logger (-1), then cleanup (1); handlers
        // without an override use 0.
        services.AddTransient<CircuitHandler, CircuitLoggerCircuitHandler>();
        services.AddTransient<CircuitHandler, ServiceStartCircuitHandler>();
        services.AddTransient<CircuitHandler, CircuitCloseCleanupCircuitHandler>();
        // Scoped so that the handler shares this circuit's session, culture and container
        // services.
        services.AddScoped<CircuitHandler, InboundActivityCircuitHandler>();
        services.AddScoped<IocContainerProvider>();

        // Scoped per circuit; it holds the id of the circuit it was created for.
        services.AddScoped<CircuitInfoProvider>();
        // Singleton so the count spans every circuit in the process.
        services.AddSingleton<CircuitCounter>();
        services.AddTransient<IBrowserStorage, LocalBrowserStorage>();
        services.AddTransient<ExecuteSafelyService>();

        services.AddTransient<ClientSignInService>();

        services.AddTransient<IReportDeserializationService, ReportDeserializationService>();
        services.AddTransient<IReportOpeningService, ReportOpeningService>();
        services.AddTransient<ReturnUrlNavigator>();
        services.AddScoped<IActiveReportService, ActiveReportService>();
        services.AddScoped<IReportRunService, ReportRunService>();
        services.AddScoped<SelectionsService>();
        services.AddBlazorContextMenu();

        services.AddTransient<WebApp.Diagnostics.DiagnosticsViewModeFactory>();

        services.AddBlazoredModal();

        services.AddTransient<QuasaRia.Web.Core.JsRuntimeReady.JSRuntimeWithReadyTest>();
        services.AddTransient<CellCountLimitService>();

        services.AddScoped<PritenexRefreshTokenProvider>();
        services.AddScoped<IGatewayServiceApiClient, GatewayServiceApiClient>();
        services.AddTransient<VersionRedirectService>();
    }

    [ExcludeFromCodeCoverage]
    public static void RegisterCloudSpecificServices(WebApplicationBuilder builder)
    {
        builder.AddDataProtectionWithAzureKeyStore();
    }
}
