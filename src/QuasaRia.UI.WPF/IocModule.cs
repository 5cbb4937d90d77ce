/*
 * Registers the WPF client's services in the dependency injection container when Load is called.
 * The configuration is built once, registered as a singleton and passed to the logging setup. Then
 * come the object mappings, database provider factories, UI factory, preferences, server API
 * clients and planning services. Each is either a singleton (one shared instance per container) or
 * transient (a new instance per resolution). The two IocLoader calls at the end hand this assembly
 * and a base type to the loader, after every explicit registration.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Laan.Sql.Formatter;
using QuasaRia.Core.Licencing;
using QuasaRia.UI.WPF.Helpers.Excel.Vsto;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.ERP.Generic.Segments;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Data;
using Sap.Data.Hana;
using Serilog;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.ApiClient.Helpers;
using QuasaRia.Core.Web;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.ApiClient.Models;
using QuasaRia.Core.Engine;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Helpers.Http;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Catalog;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Reports;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.SharedClientServices.Planning;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.UI.WPF.Helpers.QuasaRiaServer;
using QuasaRia.UI.WPF.Helpers.Login;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Chatbot;
using QuasaRia.SharedClientServices.Security;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Gateway;
using QuasaRia.SharedClientServices.Cache;
using QuasaRia.SharedClientServices.PopularUserReports;
using QuasaRia.SharedClientServices.ReportSelector;

namespace QuasaRia.UI.WPF
{
    public class IocModule : QuasaRiaIocModule
    {        
        public override void Load(IServiceCollection services)
        {
            // Read once so that the same configuration object is both registered and passed to the
            // core logging services below.
            var configuration = Services.ConfigureAppSettings.GetApplicationConfiguration();
            services.AddSingleton(configuration);

            services.AddSingleton<ISecurityInfo, UserSecurityInfo>();

            services.AddSingleton<Core.Web.ServerUrl>();

            services
                .AddLogging()
                .AddSerilog()
                .AddCoreLoggingServices(configuration);

            // The factory delegate runs on first resolution rather than during Load, and its
            // single result is reused for the container's lifetime. It is registered under
            // whatever type Build returns.
            services.AddSingleton(_ =>
            {
                return new MappingsBuilder()
                    .AddProfile<Core.ApiClient.Models.ClassMappings>()
                    .AddProfile<Core.Engine.ClassMappings>()
                    .Build();
            });

            // Only RegisterInIoC receives the service collection. The two Use calls take no
            // container, and the HANA one is given the provider's shared factory instance.
            DbProviderFactoryCollection.RegisterInIoC(services);
            DbProviderFactoryCollection.UseSqlServer();
            DbProviderFactoryCollection.UseSapHana(HanaFactory.Instance);

            // Singleton because UIFactory holds the stack of open windows and the remembered
            // dialog geometry. Every consumer must share one instance for dialog owners and saved
            // sizes to stay consistent.
            services.AddSingleton<UIFactory>();

            // Transient, so each resolution of these interfaces creates a new instance and none is
            // shared between consumers.
            services.AddTransient<ILicencedFeatureChecker, LicencedFeatureCheckerByApi>();
            services.AddTransient<Core.Helpers.Excel.Wrappers.IExcelApplication, VstoExcelApplication>();
            services.AddTransient<Core.Web.IHttpClientFactory, HttpClientFactory>();
            services.AddTransient<ISapHanaConnectionStringSettingsBuilder, SapHanaConnectionStringBuilder>();
            
            services.AddQuasaRiaServerApi();

            // As singletons, every consumer resolves the same preference objects.
            services.AddSingleton<ICurrentRepositoryFolderPreference, CurrentRepositoryFolderPreference>();
            services.AddSingleton<CurrentModulePreference>();
            services.AddSingleton<IFindAndReplaceSettings, FindAndReplaceSettings>();
            services.AddSingleton<DisplayCalculationExpressionPreference>();

            services.AddSingleton<Core.ERP.Generic.Segments.SegmentProviderCollection>();
            services.AddSingleton<IDataProviderCollection, ApiClientDataProviderCollection>();
            services.AddColumnProvider();
            services.AddSingleton<LicenceCheckerProvider>();
            services.AddTransient<IReportDeserializationService, ReportDeserializationService>();
            services.AddSingleton<SpecialRepositoryFolders>();
            services.AddTransient<ClientSignInService>();
            services.AddSingleton<IRepositoryServerProvider, WpfRepositoryServerProvider>();
            services.AddTransient<ChangePasswordService>();
            services.AddTransient<AuthenticatedUserInitialization>();
            services.AddSingleton<PritenexRefreshTokenProvider>();

            services.AddTransient<AppInitializer>();
            services.AddTransient<ServerUrlManager>();

            services.AddTransient<ChatbotClientService>();
            // The chatbot panel's view model is one shared instance, while its client service is
            // created anew on each resolution.
            services.AddSingleton<ChatbotPanelViewModel>();

            AddPlanningServices(services);

            services.AddSingleton<IGatewayServiceApiClient, GatewayServiceApiClient>();
            services.AddTransient<UserCache>();
            services.AddTransient<IPopularUserReportsClientService, PopularUserReportsClientService>();
            services.AddTransient<ReportAndFolderService>();

            // These calls run after all explicit registrations. With Microsoft dependency
            // injection, if a type ends up registered twice, resolving a single instance uses the
            // last registration.
            IocLoader.RegisterClassesThatImplementType(services, typeof(IocModule).Assembly, typeof(QuasaRiaViewModel));
            IocLoader.RegisterClassesThatImplementType(services, typeof(IocModule).Assembly, typeof(UserControl));
        }

        /// <summary>
        /// Adds the three planning services, each as transient.
        /// </summary>
        private static void AddPlanningServices(IServiceCollection services)
        {
            services.AddTransient<PlanningClientService>();
            services.AddTransient<PlanningSubmissionService>();
            services.AddTransient<IPlanningDatabaseProvider, PlanningDatabaseApiProvider>();
        }
    }
}
