/*
 * Sets up a Blazor circuit in two stages and reports when the second stage has finished.
 * NewUserInitialization runs browser-side setup (browser id, culture, theme, embedded mode,
 * repository server URL) as one parallel batch bounded by a timeout.
 * NewAuthenticatedUserInitialization signs in along one of three paths: a stored refresh token,
 * SSO, or a Pritenex token. Each path then runs InitializeNewUser, which validates the session,
 * starts the licence, folder, theme, saved-auth and data-provider tasks in parallel, and raises
 * NewAuthenticatedUserInitialized. CascadingInitializationState listens for that event and
 * cascades an InitializationState that switches to initialized. Failures sign out or clear saved
 * auth, except when the circuit is already closing.
 */
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Helpers.Async;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.WebReader.Components.Security.Repository;
using QuasaRia.WebReader.Components.Security.SavedAuthInfo;
using QuasaRia.WebReader.Components.Themes;
using QuasaRia.Web.Core.ApplicationInsights;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Web.Core.JsRuntimeReady;
using System.Security.Claims;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.ReportFilters;
using QuasaRia.WebReader.Components.BrowserCurrentCulture;
using QuasaRia.WebReader.Components.FullscreenMode;
using QuasaRia.WebReader.Components.Security.Licencing;
using QuasaRia.WebReader.Components.Themes.PritenexDynamicTheme;
using QuasaRia.WebReader.Components.VersionRedirect;
using Microsoft.AspNetCore.Components;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace QuasaRia.WebReader.Components.Initialization
{
    /// <summary>
    /// A service to initialize a user for the first time.
    /// This is performed by <see cref="QuasaRiaApp"/> component with a <see cref="CascadingInitializationState"/>.
    /// </summary>
    public class NewAuthenticatedUserInitialization
    {
        /// <summary>
        /// Raised only after InitializeNewUser finishes every task without an exception.
        /// CascadingInitializationState subscribes to it to mark the app initialized.
        /// </summary>
        public event Action NewAuthenticatedUserInitialized;
        
        private readonly JSRuntimeWithReadyTest jSRuntimeWithReadyTest;
        private readonly AuthenticatedSessionDataValidator sessionValidator;
        private readonly UserSessionService userSessionService;
        private readonly LicenceCheckerProvider licenceCheckerProvider;
        private readonly ValidRepositoriesService validRepositoriesService;
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly PritenexRefreshTokenProvider pritenexRefreshTokenProvider;
        private readonly IEnrichedTelemetryClient telemetryClient;
        private readonly SpecialRepositoryFolders specialRepositoryFolders;
        private readonly IDataProviderCollection dataProviderCollection;
        private readonly QuasaRiaServerApiConnection apiConnection;
        private readonly ThemeService themeService;
        private readonly CircuitInfoProvider circuitInfoProvider;
        private readonly SavedAuthInfoService savedAuthInfoService;
        private readonly ILogger<NewAuthenticatedUserInitialization> logger;

        public NewAuthenticatedUserInitialization(
            JSRuntimeWithReadyTest jSRuntimeWithReadyTest, 
            AuthenticatedSessionDataValidator sessionValidator, 
            UserSessionService userSessionService, 
            LicenceCheckerProvider licenceCheckerProvider, 
            ValidRepositoriesService validRepositoriesService, 
            IRepositoryServerProvider repositoryServerProvider, 
            PritenexRefreshTokenProvider pritenexRefreshTokenProvider,
            IEnrichedTelemetryClient telemetryClient, 
            SpecialRepositoryFolders specialRepositoryFolders, 
            IDataProviderCollection dataProviderCollection, 
            QuasaRiaServerApiConnection apiConnection, 
            ThemeService themeService, 
            CircuitInfoProvider circuitInfoProvider, 
            SavedAuthInfoService savedAuthInfoService,
            ILogger<NewAuthenticatedUserInitialization> logger)
        {
            this.jSRuntimeWithReadyTest = jSRuntimeWithReadyTest;
            this.sessionValidator = sessionValidator;
            this.userSessionService = userSessionService;
            this.licenceCheckerProvider = licenceCheckerProvider;
            this.validRepositoriesService = validRepositoriesService;
            this.repositoryServerProvider = repositoryServerProvider;
            this.pritenexRefreshTokenProvider = pritenexRefreshTokenProvider;
            this.telemetryClient = telemetryClient;
            this.specialRepositoryFolders = specialRepositoryFolders;
            this.dataProviderCollection = dataProviderCollection;
            this.apiConnection = apiConnection;
            this.themeService = themeService;
            this.circuitInfoProvider = circuitInfoProvider;
            this.savedAuthInfoService = savedAuthInfoService;
            this.logger = logger;
        }

        /// <summary>
        /// Try to sign in from existing valid session data stored in <see cref="AuthenticatedSessionData"/> and populate
        /// the required new user initialization tasks to perform.
        /// </summary>
        public async Task SignInFromExistingSessionDataAndInitializeNewUser()
        {
            // Every failure on this path is logged and ends in a sign-out instead of reaching the
            // caller. This includes exceptions that InitializeNewUser rethrows after it has
            // already signed out.
            try
            {
                Contract.Requires(repositoryServerProvider.HasServerInfo, "Expected to have Server Info to sign in from existing session data.");
                Contract.RequiresNotNullOrEmpty(repositoryServerProvider.ServerUrl, "Expected a Server URL to sign in from existing session data.");

                // The stored session data is read first and later reused, both to sign the browser
                // session back in and to initialize the user.
                var sessionData = userSessionService.GetAuthenticatedSessionData();

                // Don't use the same access token that was stored, because it is time limited to 8 hours
                var refreshToken = await savedAuthInfoService.GetRefreshToken();
                if (refreshToken == null)
                {
                    // The throw is caught below, so a missing refresh token logs an error and
                    // signs the user out.
                    throw new InvalidOperationException("Session was authenticated but Refresh Token was not found in Browser Storage.");
                }

                // Login with the refresh token to get a new access token
                var loginApi = new LoginApi(apiConnection);
                // The refresh login alone is not taken as proof of access. The authorized ping
                // that follows must succeed before the session is restored.
                await loginApi.DoLoginWithRefreshToken(refreshToken);
                var api = new QuasaRiaServerCommandApi(apiConnection);
                QuasaRiaServerApiResult<NullApiResult> authorizedPingResult = await api.PingAuthorized();
                // On ping errors the user is signed out and the method returns early. The session
                // is not restored, InitializeNewUser does not run, and the initialized event is
                // not raised.
                if (authorizedPingResult.HasErrors)
                {
                    logger.LogError("The API client could not access an authorized endpoint after logging in. {AuthorizedPingResponse}", authorizedPingResult.Errors);
                    await TryClearBrowserCacheAndSignOut();
                    return;
                }


                // This must come before InitializeNewUser, which requires sessionValidator to
                // report a valid session.
                await userSessionService.SignInFromValidBrowserSessionData(sessionData);

                await InitializeNewUser(sessionData);
            }
            catch (Exception e)
            {
                // Because TryClearBrowserCacheAndSignOut swallows its own errors, it is fine for
                // sign-out to run a second time after InitializeNewUser has already done it.
                logger.LogError(e, "Failed to perform post-login initialization from stored browser cache authentication info.");
                await TryClearBrowserCacheAndSignOut();
            }
        }

        /// <summary>
        /// Sign in from a successful authentication with the QuasaRia Server as the authentication is stored in <see cref="ClientSignInResult"/> and populate
        /// the required new user initialization tasks to perform.
        /// </summary>
        public async Task SignInFromSsoAuthenticationAndInitialize(ClientSignInResult signInResult)
        {
            // Unlike the stored-session path, there is no refresh login or ping here, and
            // exceptions rethrown by InitializeNewUser propagate to the caller.
            Contract.Requires(signInResult.IsAuthenticated, "User should have authenticated with QuasaRia Repository Server first.");

            var sessionData = await userSessionService.SignInFromSsoAuthentication(signInResult);

            await InitializeNewUser(sessionData);
        }

        /// <summary>
        /// Same flow as the SSO path, except the session data comes from the Pritenex token
        /// sign-in.
        /// </summary>
        public async Task SignInFromPritenexTokenAuthenticationAndInitialize(ClientSignInResult signInResult)
        {
            // Exceptions rethrown by InitializeNewUser propagate to the caller, as on the SSO
            // path.
            Contract.Requires(signInResult.IsAuthenticated, "User should have authenticated with QuasaRia Repository Server first.");

            var sessionData = await userSessionService.SignInFromPritenexTokenAuthentication(signInResult);

            await InitializeNewUser(sessionData);
        }

        /// <summary>
        /// Swallows every exception from SignOut, so it can be called safely from catch blocks
        /// without hiding the original error.
        /// </summary>
        public async Task TryClearBrowserCacheAndSignOut()
        {
            try
            {
                await userSessionService.SignOut();
            }
            catch
            {
                // Don't fail if cache is empty
            }
        }

        private async Task InitializeNewUser(AuthenticatedSessionData sessionData)
        {
            // The username is read once, before the operation starts, and the telemetry property's
            // lambda then captures that value.
            var username = AuthenticationHelper.GetUsername(sessionData.ClaimsPrincipal);
            using IOperationHolder<DependencyTelemetry> operation = telemetryClient.StartOperation("QuasaRia.WebReader.Operation.InitializeAuthenticatedUser");
            operation.Telemetry.AddPropertySafe("Username", () => username);
            try
            {
                // Whichever of the three sign-in paths ran, the browser session must already be
                // valid at this point.
                Contract.Requires<InvalidOperationException>(sessionValidator.IsValidSession(), "Expected the authenticated session for browser to be valid after sign-in.");

                // These synchronous checks run before any parallel work. A failure goes to the
                // general catch, which signs out and rethrows.
                EnsureQuasaRiaServerApiClientInitialized();
                EnsureRepositoryUrlIsValidAsync();

                // Must run before the data provider refresh below, which may use Pritenex
                // connections.
                TryInjectRefreshTokenForPritenexDataSource(sessionData);

                // WhenAll as runtimes will be parallel
                await jSRuntimeWithReadyTest.EnsureRuntimeReady();
                // Building the list calls each method at once, in list order.
                // EnsureRepositoryIsLicenced is not async, so a licence failure throws while the
                // list is being built, and the tasks after it are never started. Once every task
                // has started, WhenAll waits for all of them and then throws the first failure.
                await Task.WhenAll(new List<Task>
                {
                    EnsureRepositoryIsLicenced(),
                    InitializeSpecialRepositoryFolders(),
                    ApplySiteTheme(),
                    SaveAuthInfoToBrowser(),
                    InitializeDataProviderCollection(),
                });

                // Reached only when all five tasks have completed successfully.
                NewAuthenticatedUserInitialized?.Invoke();
            }
            catch (Exception e) when (circuitInfoProvider.CircuitIsClosed || e is OperationCanceledException or JSDisconnectedException or ObjectDisposedException)
            {
                // Ignore this exception because likely the circuit is dead now and everything will fail.
                logger.LogInformation(e, "An exception occurred during authenticated user initialization but was likely caused by the circuit closing.");
            }
            catch (Exception)
            {
                // Signs out before rethrowing, so a half-initialized user does not stay signed in.
                // The caller still sees the failure.
                await TryClearBrowserCacheAndSignOut();
                throw;
            }
        }

        private void TryInjectRefreshTokenForPritenexDataSource(AuthenticatedSessionData sessionData)
        {
            pritenexRefreshTokenProvider.TryInjectRefreshToken(sessionData.ClaimsPrincipal);
        }

        private Task EnsureRepositoryIsLicenced()
        {
            // Tries at most twice: a first check, then one Refresh followed by a second check.
            // Only errors from the second check are reported in the exception.
            var licencesResult = licenceCheckerProvider.GetLicenceCheckerRefreshResult();
            if (!licencesResult.NoLicencingErrors)
            {
                // Try Refreshing
                licenceCheckerProvider.Refresh();

                licencesResult = licenceCheckerProvider.GetLicenceCheckerRefreshResult();
                if (!licencesResult.NoLicencingErrors)
                {
                    throw new LicenceNotFoundException(licencesResult.LicencingErrors);
                }
            }

            // All the work is synchronous, so any failure has already been thrown by the time the
            // caller receives this task.
            return Task.CompletedTask;
        }

        private async Task SaveAuthInfoToBrowser()
        {
            // The refresh token is saved only when the API credentials hold one. The repository
            // URL is saved in every case.
            var refreshToken = apiConnection.ApiCredentials.RefreshToken;
            if (refreshToken != null)
            {
                await savedAuthInfoService.SaveRefreshToken(refreshToken);
            }

            var repositoryUrl = repositoryServerProvider.ServerUrl;
            await savedAuthInfoService.SaveRepositoryUrl(repositoryUrl);
        }

        private async Task ApplySiteTheme()
        {
            // The theme is resolved first and then applied, so the apply step always receives the
            // resolved theme.
            var theme = await themeService.GetThemeToUse();
            await themeService.ApplyTheme(theme);
        }

        private async Task InitializeDataProviderCollection()
        {
            logger.LogDebug("Starting DataProviderCollection Refresh");
            
            // Run Sync Method In Background Thread
            var refreshResults = await Task.Run(() => dataProviderCollection.Refresh(), cancellationToken: circuitInfoProvider.CircuitClosedCancellationToken);

            // The checks run in a fixed order: load failure, then a lack of permissions to
            // existing connections, then a repository with no usable connections. Each case throws
            // its own message. Under Task.Run, the circuit-closed token only stops Refresh if the
            // token is cancelled before the work starts; it does not interrupt a refresh that is
            // already running.
            if (!refreshResults.Loaded)
            {
                throw new Exception("Failed to load the Data Providers.");
            }

            // This case is tested before RepositoryHasConnections. Connections that exist but are
            // all inaccessible therefore get the permissions message, not the empty-repository
            // message.
            if (refreshResults.NoPermissionsToRepositoryConnections)
            {
                logger.LogWarning("There are connections in the repository but the user does not have permissions to any of them.");
                throw new Exception("You have logged in, but there are no ERP connections that you have access to. Please contact your QuasaRia Administrator for more help.");
            }

            if (!refreshResults.RepositoryHasConnections)
            {
                logger.LogWarning("There are no connections in the repository that are available for you to use.");
                throw new Exception("There are no connections in the repository that are available for you to use. Please contact your QuasaRia Administrator for more help.");
            }

            logger.LogDebug("Finished DataProviderCollection Refresh");
        }

        /// <summary>
        /// Runs the synchronous Initialize on the thread pool. The circuit-closed token only
        /// prevents the start; it does not cancel work in progress.
        /// </summary>
        private async Task InitializeSpecialRepositoryFolders()
        {
            // Run Sync Method In Background Thread
            await Task.Run(() => specialRepositoryFolders.Initialize(), cancellationToken: circuitInfoProvider.CircuitClosedCancellationToken);
        }

        private void EnsureQuasaRiaServerApiClientInitialized()
        {
            // Both checks must hold after sign-in: the API client authenticated, and the server
            // info populated before login.
            Contract.Requires<InvalidOperationException>(apiConnection.IsAuthenticated, "The QuasaRia Server Api Client should have authenticated with QuasaRia Server.");
            Contract.Requires(repositoryServerProvider.HasServerInfo, "The Server Info should have been populated before login.");
        }

        private void EnsureRepositoryUrlIsValidAsync()
        {
            // Rejects repository URLs that the valid-repositories service does not accept. The
            // exception message includes the URL.
            var isValidRepositoryUrl = validRepositoriesService.IsRepositoryUrlValid(repositoryServerProvider.ServerUrl);
            if (!isValidRepositoryUrl)
            {
                throw new PlatformNotSupportedException("The Repository Url (" + repositoryServerProvider.ServerUrl + ") is not supported yet.");
            }
        }
    }

    /// <summary>
    /// A service to initialize a user for the first time.
    /// This is performed by <see cref="QuasaRiaApp"/> component with a <see cref="CascadingInitializationState"/>.
    /// </summary>
    public class NewUserInitialization
    {
        public NewUserInitialization(
        JSRuntimeWithReadyTest jSRuntimeWithReadyTest,
        IEmbeddedModeService embeddedReportService,
        UserAgent.UserAgentService userAgentService,
        ReportFiltersDisplaySettingsService reportFiltersDisplaySettingsService,
        CircuitInfoProvider circuitInfoProvider,
        Components.Themes.ThemeService themeService,
        BrowserCurrentCulture.BrowserCurrentCultureService browserCurrentCultureService,
        BrowserIdentifierProvider browserIdentifierProvider,
        ThemeListenerService themeListenerService,
        FullscreenService fullscreenService,
        ISecurityInfo securityInfo,
        IRepositoryServerProvider repositoryServerProvider,
        IEnrichedTelemetryClient telemetryClient,
        SelectionOverrideService selectionOverrideService,
        SavedAuthInfoService savedAuthInfoService,
        VersionRedirectService versionRedirectService,
        ILogger<NewUserInitialization> logger)
        {
            this.jSRuntimeWithReadyTest = jSRuntimeWithReadyTest;
            this.embeddedModeService = embeddedReportService;
            this.userAgentService = userAgentService;
            this.reportFiltersDisplaySettingsService = reportFiltersDisplaySettingsService;
            this.circuitInfoProvider = circuitInfoProvider;
            this.themeService = themeService;
            this.browserCurrentCultureService = browserCurrentCultureService;
            this.browserIdentifierProvider = browserIdentifierProvider;
            this.themeListenerService = themeListenerService;
            this.fullscreenService = fullscreenService;
            this.securityInfo = securityInfo;
            this.repositoryServerProvider = repositoryServerProvider;
            this.telemetryClient = telemetryClient;
            this.selectionOverrideService = selectionOverrideService;
            this.savedAuthInfoService = savedAuthInfoService;
            this.versionRedirectService = versionRedirectService;
            this.logger = logger;
        }

        /// <summary>
        /// This single limit covers the whole parallel batch in Initialize, not each task
        /// separately.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly JSRuntimeWithReadyTest jSRuntimeWithReadyTest;
        private readonly IEmbeddedModeService embeddedModeService;
        private readonly UserAgent.UserAgentService userAgentService;
        private readonly ReportFiltersDisplaySettingsService reportFiltersDisplaySettingsService;
        private readonly CircuitInfoProvider circuitInfoProvider;
        private readonly Components.Themes.ThemeService themeService;
        private readonly BrowserCurrentCulture.BrowserCurrentCultureService browserCurrentCultureService;
        private readonly BrowserIdentifierProvider browserIdentifierProvider;
        private readonly ThemeListenerService themeListenerService;
        private readonly FullscreenService fullscreenService;
        private readonly ISecurityInfo securityInfo;
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly IEnrichedTelemetryClient telemetryClient;
        private readonly SelectionOverrideService selectionOverrideService;
        private readonly SavedAuthInfoService savedAuthInfoService;
        private readonly VersionRedirectService versionRedirectService;
        private readonly ILogger<NewUserInitialization> logger;

        public async Task Initialize()
        {
            logger.LogDebug("Begin initialize of a new user.");

            using IOperationHolder<DependencyTelemetry> operation = telemetryClient.StartOperation("QuasaRia.WebReader.Operation.InitializeNewUser");
            
            try
            {
                // Loading Taskbar is active here. Try to keep this time as low as possible.
                await jSRuntimeWithReadyTest.WaitUntilJsReady();

                // All eleven tasks start together and are awaited as one unit under the 30-second
                // Timeout. TrySetRepositoryServerInfo catches its own errors, so it never fails
                // the batch, and StoreNwSystemValuesFromUrl runs synchronously while the list is
                // being built.
                await AsyncTimeoutHelper.TimeoutAfter(Task.WhenAll(new List<Task>
                {
                    EnsureBrowserIdExistsAndSetDeviceName(),
                    embeddedModeService.DetermineViewReportModeAndSet(),
                    reportFiltersDisplaySettingsService.LoadReportDisplayPreferences(),
                    browserCurrentCultureService.DetermineBrowserCultureAndSet(),
                    userAgentService.DetermineUserAgentAndSet(),
                    themeListenerService.InitializeThemeListener(circuitInfoProvider.CircuitClosedCancellationToken),
                    fullscreenService.Initialize(circuitInfoProvider.CircuitClosedCancellationToken),

                    TrySetRepositoryServerInfo(),
                    ApplySiteTheme(),
                    StoreNwSystemValuesFromUrl()
                }), Timeout);
            }
            catch (Exception e) when (circuitInfoProvider.CircuitIsClosed || e is OperationCanceledException or JSDisconnectedException or ObjectDisposedException or JavascriptRuntimeNotReadyException)
            {
                // Ignore this exception because likely the circuit is dead now and everything will fail.
                logger.LogInformation(e, "An exception occurred during new user init but was likely caused by the circuit closing.");
            }
            catch (Exception)
            {
                // Saved auth info is cleared before rethrowing, so a failed setup does not leave
                // stale credentials for the next attempt.
                await savedAuthInfoService.TryClearAuthInfo();
                throw;
            }
            finally
            {
                // Logs on every exit, including the swallowed circuit-closing case and the
                // rethrown case.
                logger.LogDebug("Finished initialize of a new user.");
            }
        }

        /// <summary>
        /// Also sets Device Name for DataProviderClient, which is really only used for the Pritenex Data Connections
        /// where we pass Device Name as the SingleSignOnEncoded.
        /// </summary>
        private async Task EnsureBrowserIdExistsAndSetDeviceName()
        {
            // The identifier must exist before it is read on the next line.
            await browserIdentifierProvider.EnsureBrowserIdentifierIsSet();

            // The browser identifier becomes the machine name in the security info, which gives
            // each browser a stable device name.
            securityInfo.MachineName = browserIdentifierProvider.BrowserIdentifier.ToString();
            logger.LogInformation("New circuit ({Circuit}) is associated with browser identifier / device name: {BrowserId}", circuitInfoProvider.CircuitId, securityInfo.MachineName);
        }

        private async Task ApplySiteTheme()
        {
            var theme = await themeService.GetThemeToUse();
            await themeService.ApplyTheme(theme);
        }

        /// <summary>
        /// Any failure is swallowed, which leaves the server info unset instead of failing
        /// initialization.
        /// </summary>
        private async Task TrySetRepositoryServerInfo()
        {
            try
            {
                // Tries in order - cookies, argument, or refreshtoken if persisted. 
                var urlToPopulate = await repositoryServerProvider.TryGetRepositoryServerUrlToPopulate();
                // A null or empty URL does nothing. Otherwise the URL is lowercased before it is
                // stored, and the version redirect check runs only after a URL has been set.
                if (!string.IsNullOrEmpty(urlToPopulate))
                {
                    urlToPopulate = urlToPopulate.ToLower();
                    await repositoryServerProvider.SetRepositoryServerUrl(urlToPopulate);

                    versionRedirectService.CheckVersionAndRedirectIfNeeded();
                }
            }
            catch
            {
                // Don't Prefetch Server info if this fails.
            }
        }

        private Task StoreNwSystemValuesFromUrl()
        {
            // The work is synchronous, so a completed task is returned to fit the parallel batch.
            selectionOverrideService.StoreNwSystemValuesFromUrl();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Wraps its child content in a CascadingValue of InitializationState. The value starts as not
    /// initialized and switches to initialized when NewAuthenticatedUserInitialization raises its
    /// event.
    /// </summary>
    public class CascadingInitializationState : DependencyInjection.QuasaRiaServicesComponentBase, IDisposable
    {
        /// <summary>
        /// Typically this should be a <see cref="QuasaRiaApp"/> component.
        /// </summary>
        [Parameter, EditorRequired]
        public RenderFragment ChildContent { get; set; } = default!;

        [Inject]
        private NewAuthenticatedUserInitialization newAuthenticatedUserInitialization { get; set; } = default!;

        /// <summary>
        /// Null until the first OnParametersSet, which runs before the first render.
        /// </summary>
        public InitializationState CurrentInitializationState { get; private set; } = default!;

        /// <summary>
        /// An initialization state is created on the first parameter set only, so a later re-render keeps
        /// an already initialized state. Removing the handler before adding it keeps repeated calls from
        /// subscribing it twice.
        /// </summary>
        protected override void OnParametersSet()
        {
            CurrentInitializationState ??= new InitializationState(false);
            newAuthenticatedUserInitialization.NewAuthenticatedUserInitialized -= OnNewAuthenticatedUserInitialized;
            newAuthenticatedUserInitialization.NewAuthenticatedUserInitialized += OnNewAuthenticatedUserInitialized;
        }

        private void OnNewAuthenticatedUserInitialized()
        {
            // A new instance marked initialized replaces the old one. StateHasChanged then
            // re-renders this component, so the CascadingValue hands the new state to its
            // descendants.
            CurrentInitializationState = new InitializationState(true);
            StateHasChanged();
        }

        void IDisposable.Dispose()
        {
            // Unsubscribes so the injected service no longer calls back into a disposed component.
            newAuthenticatedUserInitialization.NewAuthenticatedUserInitialized -= OnNewAuthenticatedUserInitialized;
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Descendants receive CurrentInitializationState as a cascading parameter of type
            // InitializationState.
            builder.OpenComponent<CascadingValue<InitializationState>>(0);
            builder.AddAttribute(1, "Value", CurrentInitializationState);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(3, ChildContent);
            }));
            builder.CloseComponent();
        }
    }
}
