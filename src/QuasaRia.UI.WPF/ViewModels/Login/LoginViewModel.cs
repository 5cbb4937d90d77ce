/*
 * Backs the login screen. On construction it reads application info, and it takes the security
 * info and the server provider from the IoC container. It then picks a starting username. From the
 * server's authentication type it works out whether sign-on is single sign-on and whether a
 * password-reset link is offered. The provider must already hold server info before construction,
 * or the contract check fails. IsReadyToPerformSignIn is the gate before a sign-in: it needs
 * IsServerOkForLogin set by the caller, and for QuasaRia authentication a non-empty username and
 * password, posting a warning to the message panel otherwise.
 */
using System;
using System.Security;
using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.UI.WPF.ViewModels.Messages;

namespace QuasaRia.UI.WPF.ViewModels.Login
{
    public class LoginViewModel : QuasaRiaViewModel
    {
        private readonly ApplicationInfo applicationInfo;
        private readonly ISecurityInfo securityInfo;
        private readonly IRepositoryServerProvider repositoryServerProvider;

        private string username;
        /// <summary>
        /// Unlike Username, the Password setter raises no change notification; only its null state
        /// and length are read here.
        /// </summary>
        private SecureString password;
        private Uri downloadNewVersionUrl;
        
        /// <summary>
        /// Set from outside and read only by IsReadyToPerformSignIn; it stays false until set, so
        /// sign-in is refused by default.
        /// </summary>
        public bool IsServerOkForLogin { get; set; }

        #region Application Info Properties
        public string Copyright => applicationInfo.Copyright;
        public string Version => applicationInfo.BuildNumber;
        public string ApplicationName => applicationInfo.ApplicationName;
        public string SplashImageURL => applicationInfo.SplashImageURL;

        #endregion

        public MessagePanelViewModel MessagePanelViewModel { get; } = 
            IocContainer.Instance.Get<MessagePanelViewModel>();

        #region Login Properties

        public string ServerAddress { get; }

        public bool IsSingleSignOn { get; }

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                RaisePropertyChanged(() => Username);
            }
        }
        
        public SecureString Password
        {
            get { return password; }
            set { password = value; }
        }

        #region Reset Password

        /// <summary>
        /// True only when HandlePasswordResetFeature built a URL, which needs QuasaRia
        /// authentication and the server's reset feature turned on.
        /// </summary>
        public bool ShowResetPassword => StartResetPasswordUrl != null;

        public Uri StartResetPasswordUrl { get; private set; }

        #endregion

        #endregion

        #region Command Buttons

        public bool ChangeServerAddressButtonClicked { get; set; }

        #endregion

        #region New Version Available

        public bool ShowNewVersionAvailable => DownloadNewVersionUrl != null;

        public Uri DownloadNewVersionUrl
        {
            get { return downloadNewVersionUrl; }
            set
            {
                // The login manager sets this after the view is bound, so the link and its
                // visibility are raised here.
                downloadNewVersionUrl = value;
                RaisePropertyChanged(() => DownloadNewVersionUrl);
                RaisePropertyChanged(() => ShowNewVersionAvailable);
            }
        }

        #endregion
        
        public LoginViewModel()
        {
            applicationInfo = ApplicationInfo.Instance;
            securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            repositoryServerProvider = IocContainer.Instance.Get<IRepositoryServerProvider>();

            // Must come before the ServerInfo and ServerUrl reads below, which rely on the
            // provider already holding server info.
            Contract.Requires(
                repositoryServerProvider.HasServerInfo,
                $"The Server should be set before loading the Login ViewModel.");

            // Load the default username
            if (!string.IsNullOrEmpty(securityInfo.Username))
            {
                Username = securityInfo.Username;
            }
            else
            {
                // Username falls back in order: the security info's name, then the last saved
                // username setting, then the OS user name. For example, an empty security name and
                // an empty setting give Environment.UserName.
                string defaultUsername = Properties.Settings.Default.LastUsername;

                if (string.IsNullOrEmpty(defaultUsername))
                {
                    defaultUsername = Environment.UserName;
                }

                Username = defaultUsername;
            }
            
            // Load the server info type
            ServerAddress = repositoryServerProvider.ServerUrl;
            // Throws NotImplementedException for any authentication type not listed in
            // DetermineIsSingleSignOn, so an unhandled type stops construction.
            IsSingleSignOn = DetermineIsSingleSignOn();
            
            HandlePasswordResetFeature();
        }
        
        /// <summary>
        /// A server that is not ready returns false with no message; warnings are posted only for a
        /// missing username or password. Authentication types other than QuasaRia skip both field
        /// checks and return true.
        /// </summary>
        public bool IsReadyToPerformSignIn()
        {
            if (!IsServerOkForLogin)
            {
                // The server is not ready for connection
                return false;
            }
            
            if (repositoryServerProvider.ServerInfo.ServerAuthenticationType == 
                AuthenticationType.QuasaRia)
            {
                // For user/group authentication we must
                //  ensure that a user name and password is fully filled out.

                if (string.IsNullOrEmpty(username))
                {
                    // QuasaRia Server requires a username and password
                    MessagePanelViewModel.SetWarning(
                        "Username is required.");
                    return false;
                }

                // An empty SecureString counts as missing, just like null.
                if (password == null || password.Length == 0)
                {
                    // QuasaRia Server requires a username and password
                    MessagePanelViewModel.SetWarning(
                        "Password is required.");
                    return false;
                }
            }
            
            return true;
        }
        
        private bool DetermineIsSingleSignOn()
        {
            // QuasaRia is username and password login; Windows, OIDC and PritenexTokens are
            // treated as single sign-on.
            switch (repositoryServerProvider.ServerInfo.ServerAuthenticationType)
            {
                case AuthenticationType.QuasaRia:
                    return false;
                case AuthenticationType.Windows:
                case AuthenticationType.OIDC:
                case AuthenticationType.PritenexTokens:
                    return true;
                default:
                    throw new NotImplementedException(
                        repositoryServerProvider.ServerInfo.ServerAuthenticationType.ToString());
            }
        }

        private void HandlePasswordResetFeature()
        {
            var serverInfo = repositoryServerProvider.ServerInfo;
            if (serverInfo.ServerAuthenticationType == AuthenticationType.QuasaRia &&
                serverInfo.PasswordResetFeatureAvailable)
            {
                StartResetPasswordUrl = new Uri(
                    new Uri(repositoryServerProvider.ServerUrl), 
                    new Uri("/Account/ResetPassword/Start", UriKind.Relative));
            }
            else
            {
                // Null keeps ShowResetPassword false for other authentication types or when the
                // server lacks the feature.
                StartResetPasswordUrl = null;
            }
        }
    }
}
