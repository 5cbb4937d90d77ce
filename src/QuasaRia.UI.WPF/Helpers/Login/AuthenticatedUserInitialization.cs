/*
 * Sets up the session after a successful sign-in and turns the outcome into a single error,
 * warning or success result. It checks the licence, stores the signed-in principal, prepares
 * repository folders, injects a refresh token, remembers the username and configures telemetry. It
 * then refreshes the data providers and maps the refresh outcome to a result. Steps run in a fixed
 * order because later steps read the principal stored in securityInfo. An exception thrown inside
 * Initialize is logged and returned as an error result instead of propagating.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.UI.WPF.Helpers.Licencing;
using Microsoft.Extensions.Logging;


namespace QuasaRia.UI.WPF.Helpers.Login {
    public class AuthenticatedUserInitialization {
        private readonly SpecialRepositoryFolders specialRepositoryFolders;
        private readonly ISecurityInfo securityInfo;
        private readonly PritenexRefreshTokenProvider pritenexRefreshTokenProvider;
        private readonly IDataProviderCollection dataProviderCollection;
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly ILogger<AuthenticatedUserInitialization> logger;

        
        public AuthenticatedUserInitialization(
                SpecialRepositoryFolders specialRepositoryFolders, 
                ISecurityInfo securityInfo, 
                PritenexRefreshTokenProvider pritenexRefreshTokenProvider, 
                IDataProviderCollection dataProviderCollection, 
                IRepositoryServerProvider repositoryServerProvider, 
                ILogger<AuthenticatedUserInitialization> logger) {
            this.specialRepositoryFolders = specialRepositoryFolders;
            this.securityInfo = securityInfo;
            this.pritenexRefreshTokenProvider = pritenexRefreshTokenProvider;
            this.dataProviderCollection = dataProviderCollection;
            this.repositoryServerProvider = repositoryServerProvider;
            this.logger = logger;
        }


        
        /// <summary>
        /// The checks run in order and the first one that matches decides the result. A failed
        /// licence check returns before the principal is stored, so securityInfo is left unchanged.
        /// A missing-permissions outcome is reported ahead of an empty repository. Unavailable data
        /// sources yield only a warning, and that return skips the catalog check, so catalog
        /// validation errors stay unreported whenever that warning applies.
        /// </summary>
        public ErrorWarningResult Initialize(ClientSignInResult signInResult, LicenseHelper licenseHelper) {
            try {
                // A non-authenticated result fails here inside the try, so it comes back as an
                // error result rather than escaping to the caller.
                Contract.Requires(signInResult.IsAuthenticated, "Expected Authenticated Sign In result.");

                if (!licenseHelper.CheckLicence()) {
                    return ErrorWarningResult.Error(licenseHelper.ServerWarning);
                }

                // This must be set before TryInjectRefreshToken and SaveLastUsername, because both
                // read the principal back from securityInfo.
                securityInfo.ClaimsPrincipal = signInResult.ClaimsPrincipal;

                specialRepositoryFolders.Initialize();

                pritenexRefreshTokenProvider.TryInjectRefreshToken(securityInfo.ClaimsPrincipal);

                SaveLastUsername();

                TelemetryConfigurationProvider.ConfigureAppInsightsForLogging(repositoryServerProvider.ServerInfo);

                var dataProviderRefreshResult = dataProviderCollection.Refresh();

                // This is tested before RepositoryHasConnections so that a repository whose
                // connections are all hidden from this user gets the permissions message, not the
                // "no connections" one.
                if (dataProviderRefreshResult.NoPermissionsToRepositoryConnections) {
                    logger.LogWarning("There are connections in the repository but the current user does not have permissions to any of them.");
                    return ErrorWarningResult.Error(
                        "You have logged in successfully, but you do not have access to any of the ERP connections in the QuasaRia repository." + Environment.NewLine +
                        "Please contact your QuasaRia Administrator for more help.");
                }

                if (!dataProviderRefreshResult.RepositoryHasConnections) {
                    logger.LogWarning("There are no connections in the repository.");
                    return ErrorWarningResult.Error(
                        "You have logged in successfully, but no ERP connections are available in the QuasaRia repository." + Environment.NewLine +
                        "Please use the QuasaRia Administration app to define one.");
                }

                // An empty or null message means every data source is reachable. Otherwise sign-in
                // still counts as usable, and the result is only a warning.
                if (!string.IsNullOrEmpty(dataProviderRefreshResult.UnavailableDataSourcesMessage)) {
                    return ErrorWarningResult.Warning(
                        "Planning functionality may be restricted because the database is not operational: " + 
                        dataProviderRefreshResult.UnavailableDataSourcesMessage + "." + Environment.NewLine +
                        "Please contact your QuasaRia Administrator for more help.");
                }

                if (!dataProviderRefreshResult.CatalogValidationExceptions.IsNullOrEmpty()) {
                    return ErrorWarningResult.Error(
                        "There is a problem with one or more of the catalogs associated with the ERP connections." + Environment.NewLine +
                        "Please contact your QuasaRia Administrator for more help.");
                }

                return ErrorWarningResult.Success();
            } catch (Exception ex) {
                logger.LogError(ex, "Error during user initialization.");
                // The exception message is appended so the user sees the cause without opening the
                // logs.
                return ErrorWarningResult.Error("Error during user initialization, please see the logs for more information. " + ex.Message);
            }
        }

        /// <summary>
        /// Only applies when the server uses QuasaRia authentication. The username is trimmed
        /// before it is compared, so " user1 " is stored as "user1". Settings are written only when
        /// the value is non-empty and differs from the stored one, which avoids a Save on every
        /// repeat login by the same user.
        /// </summary>
        private void SaveLastUsername() {
            if (repositoryServerProvider.ServerInfo.ServerAuthenticationType == AuthenticationType.QuasaRia) {
                var username = AuthenticationHelper.GetUsername(securityInfo.ClaimsPrincipal).Trim();
                if (!string.IsNullOrEmpty(username) && Properties.Settings.Default.LastUsername != username) {
                    Properties.Settings.Default.LastUsername = username;
                    Properties.Settings.Default.Save();
                }
            }
        }
    }
}
