using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security;
using QuasaRia.Core.Web;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.UI.WPF.Helpers.QuasaRiaServer.Exceptions;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.ViewModels.Login;
using QuasaRia.UI.WPF.ViewModels.Passwords;
using QuasaRia.UI.WPF.Views.QuasaRiaServerConfiguration;
using QuasaRia.UI.WPF.Views.Login;
using QuasaRia.UI.WPF.Views.Passwords;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuasaRia.UI.WPF.Helpers.Login
{
    /// <summary>
    /// Orchestrates the login process.
    /// </summary>
    public class ClientLoginManager<T>
    {
        /// <summary>
        /// After a URL is found that is a QuasaRia Server, attempts and/or errors are displayed on the MessagePanel (Page.TryShowMessage()).
        /// </summary>
        public Action<MessageDisplayParams> DisplayMessageAction { get; set; }

        /// <summary>
        /// Reset attempts and/or errors are displayed on the MessagePanel.
        /// </summary>
        public Action ClearPreviousErrorAction { get; set; }

        /// <summary>
        /// The username of the logged in user.
        /// </summary>
        public string LoggedInUser { get; private set; }

        /// <summary>
        /// Returns result of sign in if <see cref="IsLoggedIn"/> has been successful.
        /// </summary>
        public ClientSignInResult SignInResult { get; private set; }

        public bool SuppressWindowsAuthenticationAutoLogin { get; set; }

        /// <summary>
        /// The login state.
        /// </summary>
        public bool IsLoggedIn => SignInResult?.IsAuthenticated ?? false;

        private readonly UIFactory uiFactory;
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly ServerUrl serverUrl;
        private readonly ILogger<T> logger;
        private readonly ClientSignInService signInService;

        // private internal state
        private readonly TimeSpan SingleSignOnWaitTime = TimeSpan.FromMinutes(15);
        private UserFlowState currentState;
        private LoginView loginView;
        private bool singleSignOnInProgress;

        /// <summary>
        /// Constructor
        /// </summary>
        public ClientLoginManager(UIFactory uiFactory,
        ClientSignInService clientSignInService,
        IRepositoryServerProvider repositoryServerProvider,
        ServerUrl serverUrl, ILogger<T> logger)
        {
            this.uiFactory = uiFactory;
            this.signInService = clientSignInService;
            this.repositoryServerProvider = repositoryServerProvider;
            this.serverUrl = serverUrl;
            this.logger = logger;
        }

        /// <summary>
        /// <para>
        /// Orchestrates the login process.
        /// </para>
        /// <para>
        /// Will display the following UI behaviors accordingly:
        /// </para>
        /// <list type="number">
        /// <item>
        /// <description><see cref="QuasaRiaServerConfigurationView"/> to attempt to resolve the URL for a prospective QuasaRia Server.</description>
        /// </item>
        /// <item>
        /// <description><see cref="LoginView"/> to facilitate the entering in of credentials to log into the QuasaRia server via NetFW API.</description>
        /// </item>
        /// <item>
        /// Any resetting and/or error display messages relating to the login process will be displayed on the MessagePanel via the relevant delegates.
        /// The parent MessagePanel will need its button clicks and exception handled by the InvokeMessagePanelButtonEvent method for any display messages to be reset.
        /// </item>
        /// </list>
        /// <para>
        /// Will exit successfully when one of the following:
        /// </para>
        /// <list type="number">
        /// <item>
        /// <description>The user abandons the login process.</description>
        /// </item>
        /// <item>
        /// User has been authenticated <see cref="IsLoggedIn"/>. User information is available via <see cref="SignInResult"/>.
        /// </item>
        /// </list>
        /// </summary>
        public void IdentifyQuasaRiaServerAndLogin()
        {
            Contract.RequiresNotNull(DisplayMessageAction, nameof(DisplayMessageAction));

            bool shiftControlDown = (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl));
            // Holding Left Shift and Left Ctrl at startup skips the stored address and opens the
            // server settings view, even when the saved URL is valid.
            currentState = serverUrl.IsValid && shiftControlDown == false ? UserFlowState.ServerInfoRequired : UserFlowState.ServerAddressRequired;

            // Each pass runs at most one step per state, in the order address, server info, login.
            // A step can move the state forward so the next check in the same pass picks it up.
            // The loop ends only on LoggedIn or Cancel.
            while (currentState != UserFlowState.LoggedIn && currentState != UserFlowState.Cancel)
            {
                if (currentState == UserFlowState.ServerAddressRequired)
                {
                    PromptForValidQuasaRiaServer();
                }

                if (currentState == UserFlowState.ServerInfoRequired)
                {
                    TestServerAddress();
                }

                if (currentState == UserFlowState.LoginRequired)
                {
                    DoLogin();
                }
            }
        }

        /// <summary>
        /// Triggers the application to logoff the user and release any device association.
        /// </summary>
        public void Logout()
        {
            try
            {
                // Only Internal (username and password) sign-ins hold a licence that must be
                // released. Other authentication types only clear the sign-in result.
                if (IsLoggedIn && repositoryServerProvider.ServerInfo.ServerAuthenticationType == AuthenticationType.QuasaRia)
                {
                    IocContainer.Instance.Get<LicencingApi>().ReleaseLicence();
                }

                SignInResult = null;
                // Going back to ServerInfoRequired means the next IdentifyQuasaRiaServerAndLogin
                // pass re-checks the server before prompting for login again.
                currentState = UserFlowState.ServerInfoRequired;
            }
            catch (QuasaRiaServerCommunicationException)
            {
                // no need to log this, it is confusing for the client because they are rightly logging out
                // yea yea don't catch and ignore these exceptions, but any context of why Logout/IsLoggedIn==false triggering these exceptions has been lost
                // It was a "late" fault and is not worth the risk
            }
            catch (Exception e)
            {
                logger.LogError(e, $"An unexpected error occurred while releasing the device association.");
            }
        }

        /// <summary>
        /// <para>Attempts to sign into the QuasaRia server using either Forms Auth or Windows Auth.</para>
        /// </summary>
        private void DoSignIn(LoginViewModel loginViewModel)
        {
            // Clearing the result first makes IsLoggedIn false while the attempt runs. If an
            // exception is thrown, it also stays false rather than keeping an older result.
            SignInResult = null;
            try
            {
                // Let's attempt the sign in
                switch (repositoryServerProvider.ServerInfo.ServerAuthenticationType)
                {
                    case AuthenticationType.QuasaRia:
                        SignInResult = DoSignInUsingUsernamePassword(loginViewModel);
                        break;

                    case AuthenticationType.Windows:
                        SignInResult = DoSignInUsingWindowsAuth();
                        break;

                    case AuthenticationType.OIDC:
                    case AuthenticationType.PritenexTokens:
                        // Browser sign-in returns at once and leaves SignInResult null, so the
                        // checks below are skipped. The background task sets the result and closes
                        // the login view later.
                        BeginSignInViaBrowser(loginViewModel);
                        break;

                    default:
                        throw new NotImplementedException(repositoryServerProvider.ServerInfo.ServerAuthenticationType.ToString());
                }

                if (SignInResult != null)
                {
                    if (SignInResult.IsAuthenticated)
                    {
                        // success :D
                        // Check if the password must be changed for a forms auth login
                        bool userInformationIsValid = true;
                        if (SignInResult.UserMustChangePassword)
                        {
                            // A false result leaves the state at LoginRequired, so the user is not
                            // signed in. The login dialog then stays open, because the OK handler
                            // reads IsLoggedIn.
                            userInformationIsValid = HandleRequireChangePassword(loginViewModel);
                        }

                        if (userInformationIsValid)
                        {
                            HandleUserIsAuthenticated();
                        }
                        else
                        {
                            // User has failed 3 times to change their password, kick them back to the login window (which will close)
                            currentState = UserFlowState.LoginRequired;
                        }
                    }
                    else
                    {
                        // The sign in area failed, check the errors
                        loginViewModel.MessagePanelViewModel.SetWarning(SignInResult.ErrorMessage);
                    }
                }
            }
            catch (UI.WPF.Helpers.QuasaRiaServer.Exceptions.QuasaRiaServerException fscEx)
            {
                // Only the message text separates bad credentials from other server errors. Bad
                // credentials get a plain warning, and everything else gets the full error panel.
                if (fscEx.Message.ToLower().Contains("invalid credentials"))
                {
                    loginViewModel.MessagePanelViewModel.SetWarning("Username or password incorrect.");
                }
                else
                {
                    loginViewModel.MessagePanelViewModel.SetError(new[] { fscEx }, null);
                }
            }
            catch (OperationCanceledException)
            {
                loginViewModel.MessagePanelViewModel.SetWarning("The login operation timed out or was cancelled.");
            }
            catch (Exception ex)
            {
                loginViewModel.MessagePanelViewModel.SetError(new[] { ex }, null);
            }
        }

        private ClientSignInResult DoSignInUsingUsernamePassword(LoginViewModel loginViewModel)
        {
            using (new QuasaRiaWaitCursor())
            {
                // The async sign-in is blocked on from the UI thread, so the wait cursor stays up
                // until the server answers.
                return AsyncHelper.RunSync(async () =>
                {
                    var signInRequest = new SignInRequestUsernamePassword
                    {
                        DeviceName = Environment.MachineName,
                        Password = loginViewModel.Password.ConvertToUnsecureString(),
                        Username = loginViewModel.Username.Trim(),
                    };

                    return await signInService.SignIn(signInRequest);
                });
            }
        }

        private void BeginSignInViaBrowser(LoginViewModel loginViewModel)
        {
            loginViewModel.MessagePanelViewModel.SetInfo(
                "Single sign on has been initiated. Please see your web browser to continue to login.",
                closeAutomatically: false);

            // The browser flow runs in the background so the modal login dialog stays responsive
            // for up to SingleSignOnWaitTime, which is 15 minutes. A second click while a flow is
            // running returns without starting another listener.
            AsyncHelper.FireAndForget(async () =>
            {
                try
                {
                    if (singleSignOnInProgress)
                    {
                        return;
                    }

                    singleSignOnInProgress = true;
                    var browserSignInService = new BrowserSignInService(repositoryServerProvider, signInService);

                    using (var cancellationTokenSource = new System.Threading.CancellationTokenSource(SingleSignOnWaitTime))
                    {
                        // ConfigureAwait(true) resumes on the captured context. The code after
                        // this line updates the login view model and closes the view.
                        var response = await browserSignInService.SignInViaBrowser(cancellationTokenSource.Token).ConfigureAwait(true);
                        SignInResult = response;
                    }

                    if (SignInResult.IsAuthenticated)
                    {
                        // success
                        HandleUserIsAuthenticated();
                        // Closing the view from here ends the modal login dialog, which the OK
                        // handler would otherwise keep open. CloseLoginView also clears
                        // singleSignOnInProgress.
                        CloseLoginView();
                        return;
                    }

                    loginViewModel.MessagePanelViewModel.SetWarning(SignInResult.ErrorMessage);
                    // The flag is reset on every failure path so the user can try single sign-on
                    // again.
                    singleSignOnInProgress = false;
                }
                catch (Exception ex)
                {
                    // Timeouts and user cancellation are expected outcomes, so they are logged as
                    // warnings rather than errors.
                    var loggingLevel = ex is OperationCanceledException ? LogLevel.Warning : LogLevel.Error;

                    logger.Log(loggingLevel, ex, "An error occurred during Single Sign On");
                    var humanReadableMessage = "An error occurred during Single Sign On: " + ex.Message;
                    loginViewModel.MessagePanelViewModel.SetWarning(humanReadableMessage);
                    singleSignOnInProgress = false;
                }
            });
        }

        private ClientSignInResult DoSignInUsingWindowsAuth()
        {
            using (new QuasaRiaWaitCursor())
            {
                return AsyncHelper.RunSync(async () =>
                {
                    var signInRequest = new SignInRequestWindowsAuth
                    {
                        DeviceName = Environment.MachineName
                    };

                    return await signInService.SignIn(signInRequest);
                });
            }
        }

        /// <summary>
        /// The repository server provider does not have a valid server info or the user has chosen to change the server. Display the QuasaRia Server settings view
        /// for the user to enter in or change the current URL for their server.
        /// <br />
        /// <br />The outcome of the process is:
        /// <list type="number">
        /// <item>
        /// <description>The user has saved a valid and responding URL to a QuasaRia server</description>
        /// </item>
        /// <item>
        /// <description>The user has chosen to abort the login process</description>
        /// </item>
        /// </list>
        /// </summary>
        private void PromptForValidQuasaRiaServer()
        {
            // The server configuration is cleared before prompting, so a failed or cancelled
            // prompt does not leave the previous server active.
            repositoryServerProvider.ClearRepositoryServer();

            // Set the default
            var quasaRiaServer = serverUrl.Url;
            if (string.IsNullOrEmpty(quasaRiaServer))
            {
                // This placeholder is only a hint in the settings field. The user must replace the
                // server name before the address can be used.
                quasaRiaServer = "http://[ServerName]:5101";
                if (ConfigurationMode.IsDebug)
                {
                    quasaRiaServer = "http://localhost:5101/";
                }
            }

            var serverConfigurationView = IocContainer.Instance.Get<QuasaRiaServerConfigurationView>();
            serverConfigurationView.ViewModel.Initialize(quasaRiaServer);

            EventHandler<UI.WPF.Dialogs.ButtonClickEventArgs> handleOkClickAction = (sender, args) =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    // The dialog stays open until Save succeeds. Only then does the state move on
                    // to checking the server.
                    args.CanContinue = serverConfigurationView.ViewModel.Save();
                    if (args.CanContinue)
                    {
                        ClearPreviousError();
                        currentState = UserFlowState.ServerInfoRequired;
                    }
                }
            };

            EventHandler<UI.WPF.Dialogs.ButtonClickEventArgs> handleCancelClickAction = (sender, args) =>
            {
                currentState = UserFlowState.Cancel;
            };

            if (uiFactory.ShowModalView(serverConfigurationView,
                "Set QuasaRia Server Address",
                okButtonClicked: handleOkClickAction,
                cancelButtonClicked: handleCancelClickAction))
            {
                logger.LogDebug("New Server URL: " + serverConfigurationView.ViewModel.Url);
                // The URL is stored only when the dialog was confirmed. On cancel the handler has
                // already set the state to Cancel.
                serverUrl.Url = serverConfigurationView.ViewModel.Url?.Trim();
            }
        }

        /// <summary>
        /// The repository server provider has a valid server info or the user has chosen to attempt a reconnection. Check that the client
        /// is compatible with the server.
        /// <br />
        /// <br />The outcome of the process is:
        /// <list type="number">
        /// <item>
        /// <description>The client is compatible with the current server</description>
        /// </item>
        /// <item>
        /// <description>The user has chosen to try a different server, or if not possible, the process will reset and try to prompt the user with the change server configuration view.</description>
        /// </item>
        /// </list>
        /// </summary>
        private void TestServerAddress()
        {
            // Test the connection to the QuasaRia server
            logger.LogDebug("Connecting to QuasaRia server: " + serverUrl.Url);

            Contract.Requires(serverUrl.IsValid, "Expected Valid Server URL");

            EmptyResult connectionResult = null;

            using (new QuasaRiaWaitCursor()) // display busy cursor
            {
                connectionResult = AsyncHelper.RunSync(async () =>
                {
                    return await repositoryServerProvider.SetRepositoryServerUrl(serverUrl);
                });
            }

            // If the server cannot be reached, the flow goes back to asking for an address and
            // shows the error on the message panel.
            if (connectionResult.IsSuccess == false)
            {
                ShowMessage(connectionResult.ErrorMessage);
                currentState = UserFlowState.ServerAddressRequired;
            }
            else
            {
                QuasaRiaServerInfo serverInfo = repositoryServerProvider.ServerInfo;

                if (serverInfo.IsServerOk() == false)
                {
                    var warningMessage = "Server is not the correct version. " + serverInfo.GetWarningMessage();
                    logger.LogWarning(warningMessage);
                    // A version mismatch still goes on to login. The login view then runs the full
                    // compatibility check and shows its warning there.
                    currentState = UserFlowState.LoginRequired;
                }
                else
                {
                    // Should have the correct URL to the server
                    ClearPreviousError();

                    // new state is
                    currentState = UserFlowState.LoginRequired;
                }
            }
        }

        /// <summary>
        /// Display the login dialog window if the client and server is verified compatible or if Windows Auth, attempt to log the user
        /// into the QuasaRia server based on their Windows Domain credentials.
        /// <br />
        /// <br />The outcome of the process is:
        /// <list type="number">
        /// <item>
        /// <description>Display the user prompt to enter in their QuasaRia credentials</description>
        /// </item>
        /// <item>
        /// <description>The Windows Auth attempt has succeeded and the <see cref="IsLoggedIn"/> property is true</description>
        /// </item>
        /// </list>
        /// </summary>
        private void DoLogin()
        {
            SignInResult = null;
            try
            {
                Contract.Requires(repositoryServerProvider.HasServerInfo, "Expected RepositoryServerProvider.HasServerInfo == true");

                // Check that we have a server configured and that we have a compatible quasaRiaClient
                QuasaRiaServerInfo serverInfo = repositoryServerProvider.ServerInfo;
                bool isWindowsAuth = serverInfo.ServerAuthenticationType == AuthenticationType.Windows;
                // With Windows authentication, suppressing automatic login ends the whole flow
                // with Cancel instead of showing a password dialog.
                if (isWindowsAuth && SuppressWindowsAuthenticationAutoLogin)
                {
                    this.currentState = UserFlowState.Cancel;
                    return;
                }

                bool clientServerIsCorrectVersion = CheckClientServerVersionCompatibility(serverInfo, out _, out _);

                if (clientServerIsCorrectVersion && isWindowsAuth && SuppressWindowsAuthenticationAutoLogin == false)
                {
                    // Attempt windows login
                    SignInResult = DoSignInUsingWindowsAuth();
                    // Windows authentication is tried only when the versions are compatible. If it
                    // fails, or the versions differ, the login view is shown below.
                    if (SignInResult.IsAuthenticated)
                    {
                        HandleUserIsAuthenticated();
                    }
                    else
                    {
                        ShowMessage(SignInResult.ErrorMessage);
                    }
                }

                // Check if login has been successful or not via windows auth
                if (IsLoggedIn == false)
                {
                    // Wasn't successful or the version check between client and server doesn't match, display login window to
                    // attempt sign in, or give the user the option to change servers
                    ShowLoginView();
                }
            }
            catch (AggregateException aggEx)
            {
                // display the first inner exception if it exists
                if (aggEx.InnerException != null)
                {
                    // The inner exception is shown because it carries the real cause from the
                    // blocked async call.
                    ShowMessage(aggEx.InnerException, aggEx.InnerException.Message, isError: true);
                }
                else
                {
                    ShowMessage(aggEx, aggEx.Message, isError: true);
                }

                currentState = UserFlowState.ServerAddressRequired;
            }
            catch (Exception exCaught)
            {
                ShowMessage(exCaught, null, isError: true);
                currentState = UserFlowState.ServerAddressRequired;
            }
        }

        private void ShowLoginView()
        {
            logger.LogDebug("Showing login view");

            loginView = IocContainer.Instance.Get<LoginView>();
            var loginViewModel = loginView.ViewModel;

            EventHandler<UI.WPF.Dialogs.ButtonClickEventArgs> cancelClickAction = (sender, args) =>
            {
                this.currentState = UserFlowState.Cancel;
            };

            EventHandler<UI.WPF.Dialogs.ButtonClickEventArgs> okClickAction = (sender, args) =>
                {
                    // The dialog stays open by default, so failed sign-ins and browser sign-ins
                    // keep it visible. It closes only for a server change or a successful
                    // synchronous sign-in.
                    args.CanContinue = false;
                    if (loginView.ViewModel.ChangeServerAddressButtonClicked)
                    {
                        args.CanContinue = true;
                        currentState = UserFlowState.ServerAddressRequired;
                    }
                    else
                    {
                        if (loginView.ViewModel.IsReadyToPerformSignIn())
                        {
                            using (new QuasaRiaWaitCursor())
                            {
                                // user verified, do the signin
                                DoSignIn(loginView.ViewModel);
                                args.CanContinue = IsLoggedIn;
                            }
                        }
                    }
                };

            try
            {
                // Confirm server state
                loginViewModel.IsServerOkForLogin = CheckClientServerVersionCompatibility(repositoryServerProvider.ServerInfo, out var checkVersionWarningMessage, out var upgradeAvailable);

                // Check for upgrade
                if (loginViewModel.IsServerOkForLogin && upgradeAvailable)
                {
                    // Contact the server as to where we should be pointing the download uri to
                    var newVersionInfoResult = IocContainer.Instance.Get<QuasaRiaServerCommandApi>().ClientDownloadInfo();

                    // Replace the server address (which should be in the server url) with the new download url
                    loginViewModel.DownloadNewVersionUrl = new Uri(new Uri(repositoryServerProvider.ServerUrl), newVersionInfoResult.Result.DownloadUrl);
                }

                if (!String.IsNullOrWhiteSpace(checkVersionWarningMessage))
                {
                    loginViewModel.MessagePanelViewModel.SetWarning(checkVersionWarningMessage);
                }
            }
            catch (Exception e)
            {
                loginViewModel.MessagePanelViewModel.SetError(e, "An unexpected error occurred while checking the client and server compatibility.");
            }

            uiFactory.ShowModalView(loginView,
                "Login",
                okClickAction,
                cancelClickAction,
                null,
                true,
                ResizeMode.CanMinimize,
                false);

            // The reference is cleared so a late CloseLoginView from the browser flow logs a
            // warning instead of closing a dialog that has already closed.
            loginView = null;
        }

        /// <summary>
        /// True if the repository and server information is valid and within the limits of the client. The checkVersionWarningMessage will contain a
        /// warning to be displayed to the user and can be empty if there is no warning. upgradeAvailable will be true if
        /// there is a server that has a client upgrade.
        /// </summary>
        private static bool CheckClientServerVersionCompatibility(QuasaRiaServerInfo serverInfo, out string checkVersionWarningMessage, out bool upgradeAvailable)
        {
            bool passCheck = false;
            checkVersionWarningMessage = null;
            upgradeAvailable = false;

            bool isDebugMode = ConfigurationMode.IsDebug;
            // Debug builds skip both version-compatibility checks but still require the repository
            // to be connected and up to date.
            if (isDebugMode || serverInfo.IsClientCompatible())
            {
                if (isDebugMode || serverInfo.IsServerCompatible())
                {
                    if (serverInfo.RepositoryNotConnected == false)
                    {
                        if (serverInfo.RepositoryRequiresUpgrade == false)
                        {
                            // The check passes even when the version differs only by an allowed
                            // amount. In that case the mismatch just offers an upgrade, and debug
                            // builds never offer one.
                            passCheck = true;

                            // Check if this client is the correct version
                            if (!serverInfo.IsVersionMatch())
                            {
                                if (isDebugMode == false)
                                {
                                    upgradeAvailable = serverInfo.ClientCanOfferUpdates;
                                }
                            }
                        }
                        else
                        {
                            checkVersionWarningMessage = "The repository requires upgrading. Please contact your QuasaRia Administrator.";
                        }
                    }
                    else
                    {
                        checkVersionWarningMessage = "The repository database is not available. Please contact your QuasaRia Administrator.";
                    }
                }
                else
                {
                    // Server is older than client
                    checkVersionWarningMessage =
                        "The version of the QuasaRia Server is older and not compatible with the version of this application." + Environment.NewLine +
                        "Are you connecting to the correct server?" + Environment.NewLine +
                        $"Server version: {serverInfo.ServerVersion}.   Your {ApplicationInfo.Instance.ApplicationName} version: {serverInfo.ExecutingClientVersion()}.";
                }
            }
            else
            {
                // Client is newer than server, or client is older than minimum client - either way, this client is incompatible with the server
                // assemblies (server wins)
                var clientVersion = serverInfo.ExecutingClientVersion();
                // This assumes ServerVersion is a parsable version string. The Version constructor
                // throws on anything else.
                Version serverVersion = new Version(serverInfo.ServerVersion);
                checkVersionWarningMessage = "The version of the QuasaRia Server is not compatible with the version of this application." + Environment.NewLine +
                    (clientVersion > serverVersion ? ""
                        : ("You need to upgrade to at least minimum version " + serverInfo.MinimumClientVersion + "." + Environment.NewLine)) +
                    $"Server version: {serverVersion}. Your {ApplicationInfo.Instance.ApplicationName} version: {clientVersion}.";
            }

            return passCheck;
        }

        /// <summary>
        /// A user has successfully been authenticated or session already exists (windows auth). Populate for the rest of the sessions lifetime.
        /// NOTE: We don't want to keep <see cref="ClientSignInResult"/> around longer than required
        /// </summary>
        private void HandleUserIsAuthenticated()
        {
            ClearPreviousError();

            // This needs a non-null SignInResult carrying a principal. Every caller sets
            // SignInResult just before calling.
            var username = AuthenticationHelper.GetUsername(SignInResult.ClaimsPrincipal);
            LoggedInUser = username;
            currentState = UserFlowState.LoggedIn;
        }

        private bool HandleRequireChangePassword(LoginViewModel loginViewModel)
        {
            // Popup a new window to ask for the new password
            var username = AuthenticationHelper.GetUsername(SignInResult.ClaimsPrincipal);

            logger.LogInformation($"User '{username}' is required change their password before continuing.");

            var changePasswordFirstTimeLoginViewModel = new ChangeQuasaRiaServerPasswordViewModel
            {
                OldPassword = loginViewModel.Password,
                OldPasswordRequired = false,
                Username = username,
            };

            changePasswordFirstTimeLoginViewModel.MessagePanelViewModel.SetWarning("Your password has expired and must be changed.");

            var view = new ChangePasswordView(changePasswordFirstTimeLoginViewModel);

            return IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Change Password", changePasswordFirstTimeLoginViewModel.Validate);
        }

        /// <summary>
        /// Close the login window that is being used for Single Sign On.
        /// </summary>
        private void CloseLoginView()
        {
            if (this.loginView != null)
            {
                // The browser flow can finish on another thread, so the close is marshalled to the
                // view's dispatcher. The flag is reset there as well.
                this.loginView.Dispatcher.Invoke(() =>
                {
                    this.loginView.Close();
                    singleSignOnInProgress = false;
                }, DispatcherPriority.Render);
            }
            else
            {
                logger.LogWarning("Attempted to Close LoginView but it is not open.");
            }
        }

        private void ClearPreviousError()
        {
            ClearPreviousErrorAction?.Invoke();
        }

        private void ShowMessage(string message)
        {
            ShowMessage(new Exception[] { }, message, isError: false);
        }

        private void ShowMessage(Exception exception, string message, bool isError)
        {
            ShowMessage(new Exception[] { exception }, message, isError);
        }

        private void ShowMessage(IEnumerable<Exception> exceptions, string message, bool isError)
        {
            // Callers with no exception pass an empty array rather than null. DisplayMessageAction
            // must be set, which IdentifyQuasaRiaServerAndLogin checks at the start.
            Contract.RequiresNotNull(exceptions, nameof(exceptions));
            var param = new MessageDisplayParams()
            {
                Exceptions = exceptions,
                Message = message,
                IsError = isError,
            };

            DisplayMessageAction.Invoke(param);
        }

        private enum UserFlowState
        {
            Cancel,
            ServerAddressRequired,
            ServerInfoRequired,
            LoginRequired,
            LoggedIn,
        }
    }
}
