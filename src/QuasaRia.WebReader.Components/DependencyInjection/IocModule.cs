/*
 * Registers the web reader's services with the dependency injection container. Lifetimes are
 * grouped as scoped, singleton and transient, followed by four helper methods for the grid,
 * telemetry, notification and single sign-on services. Lifetimes matter because a longer-lived
 * service must not depend on a shorter-lived one. A singleton that took a scoped service would
 * fail under scope validation, or would keep one instance for every user. Changing a lifetime here
 * changes whether state is shared between components of one scope, across all users, or not at
 * all.
 */
using QuasaRia.WebReader.Components.ApplicationInsights;
using QuasaRia.WebReader.Components.BrowserCurrentCulture;
using QuasaRia.WebReader.Components.CSS;
using QuasaRia.WebReader.Components.DrillThrough;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.FooterContent;
using QuasaRia.WebReader.Components.FullscreenMode;
using QuasaRia.WebReader.Components.Grid;
using QuasaRia.WebReader.Components.Grid.CellSelection;
using QuasaRia.WebReader.Components.Grid.CSS;
using QuasaRia.WebReader.Components.Grid.RightClickMenu;
using QuasaRia.WebReader.Components.Initialization;
using QuasaRia.WebReader.Components.MemberSelection;
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.WebReader.Components.Notifications.ReportLoading;
using QuasaRia.WebReader.Components.Notifications.ReportRun;
using QuasaRia.WebReader.Components.Notifications.ValidationMessages;
using QuasaRia.WebReader.Components.Preferences;
using QuasaRia.WebReader.Components.RepositoryServerMapping;
using QuasaRia.WebReader.Components.ReportFilters;
using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.WebReader.Components.Security.PritenexTokenLogin;
using QuasaRia.WebReader.Components.Security.Repository;
using QuasaRia.WebReader.Components.Security.RepositorySelector;
using QuasaRia.WebReader.Components.Security.SSO;
using QuasaRia.WebReader.Components.Services.QuasaRiaServerVersion;
using QuasaRia.WebReader.Components.Themes;
using QuasaRia.WebReader.Components.Themes.PritenexDynamicTheme;
using QuasaRia.WebReader.Components.Url;
using QuasaRia.WebReader.Components.UserAgent;
using QuasaRia.WebReader.Components.WaitCursor;
using QuasaRia.Web.Core.ERP.Pritenex;
using QuasaRia.Web.Core.ApplicationInsights;
using QuasaRia.Core.IoC;
using QuasaRia.SharedClientServices.Cache;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.Security;
using QuasaRia.SharedClientServices.PopularUserReports;
using QuasaRia.SharedClientServices.ReportSelector;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.Extensibility.EventCounterCollector;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.WebReader.Components.DependencyInjection;

/// <summary>
///     Load required services
/// </summary>
public class IocModule : QuasaRiaIocModule
{
    public override void Load(IServiceCollection services)
    {
        // Scoped services give one instance per container scope, so components in the same scope
        // share their state and events.
        services.AddScoped<BrowserCurrentCultureService>();
        services.AddScoped<DrillThroughCurrentReportService>();
        services.AddScoped<NewTabService>();
        services.AddScoped<FullscreenService>();
        // Registered against the interface, so consumers must ask for IEmbeddedModeService and
        // IRepositoryServerProvider rather than the concrete types.
        services.AddScoped<IEmbeddedModeService, EmbeddedModeService>();
        services.AddScoped<IRepositoryServerProvider, WebReaderRepositoryServerProvider>();
        services.AddScoped<NewAuthenticatedUserInitialization>();
        services.AddScoped<NewUserInitialization>();
        services.AddScoped<ReportFiltersDisplaySettingsService>();
        services.AddScoped<ReportFooterContentService>();
        services.AddScoped<ThemeListenerService>();
        services.AddScoped<ThemeProviderService>();
        services.AddScoped<UserAgentService>();
        services.AddScoped<WaitCursorService>();
        services.AddScoped<PritenexSystemValueStore>();
        services.AddScoped<SelectionUrlUpdaterService>();

        // Singletons are shared by every scope and user. They must hold no per-user state and must
        // not depend on scoped services.
        services.AddSingleton<DrillThroughEventStore>();
        services.AddSingleton<RepositoryServerMappingService>();

        // Transient services are created anew on every resolution. The container disposes
        // disposable transients, such as CustomPropertyService, when their scope ends.
        services.AddTransient<DrillThroughService>();
        services.AddTransient<ChangePasswordService>();
        // ContextPropertyService is transient, but it only reads the scoped providers it is given,
        // so each instance sees the values of its own scope.
        services.AddTransient<ContextPropertyService>();
        services.AddTransient<CustomPropertyService>();
        services.AddTransient<DrillThroughViewModelFactory>();
        services.AddTransient<ErrorHandler>();
        services.AddTransient<QuasaRiaServerSignInService>();
        services.AddTransient<LoginFromTokenService>();
        services.AddTransient<MemberSelectionModalFactory>();
        services.AddTransient<SelectionOverrideService>();
        services.AddTransient<ReportFiltersViewModelFactory>();
        services.AddTransient<RepositorySelectorService>();
        services.AddTransient<RightClickMenuService>();
        services.AddTransient<ThemeService>();
        services.AddTransient<UrlGenerator>();
        services.AddTransient<UserPreferencesService>();
        services.AddTransient<ValidRepositoriesService>();
        services.AddTransient<UserCache>();
        services.AddTransient<IPopularUserReportsClientService, PopularUserReportsClientService>();
        services.AddTransient<ReportAndFolderService>();

        // These helpers add to the same collection, so a type registered here as well as in a
        // helper would be registered twice.
        AddDataGridServices(services);
        AddTelemetryServices(services);
        AddNotificationServices(services);
        AddSingleSignOnServices(services);
    }

    private static void AddDataGridServices(IServiceCollection services)
    {
        services.AddScoped<SelectedCellsService>();
        // DataGridStylingService is transient, while the other grid services are scoped and
        // shared.
        services.AddTransient<DataGridStylingService>();
        services.AddScoped<DataGridRenderService>();
    }

    private static void AddSingleSignOnServices(IServiceCollection services)
    {
        services.AddTransient<SingleSignOnClientService>();
        services.AddTransient<LoginFromChallengeResponseService>();
    }

    private static void AddTelemetryServices(IServiceCollection services)
    {
        services.AddTransient<IEnrichedTelemetryClient, EnrichedTelemetryClient>();
        // Adds the System.Runtime "working-set" counter to the Application Insights event counter
        // module, so that process memory is reported with the telemetry.
        services.ConfigureTelemetryModule<EventCounterCollectionModule>((module, o) => { module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "working-set")); });
    }

    private static void AddNotificationServices(IServiceCollection services)
    {
        services.AddScoped<PageNotificationsService>();
        services.AddScoped<ReportRunNotifierService>();
        services.AddScoped<ReportLoadingNotifierService>();
        services.AddScoped<ValidationMessageNotifierService>();
    }
}
