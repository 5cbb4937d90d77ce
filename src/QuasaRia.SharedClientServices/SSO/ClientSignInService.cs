/*
 * Signs a client in through the QuasaRia server API in one of four ways. Each SignIn overload
 * requires a server to be set, logs the attempt, calls the login endpoint for its request type and
 * hands the API result to ProcessApiLogin. That method turns failures into an ErrorMessage, stores
 * the returned tokens on the shared API connection, then asks the server for the user's claims.
 * Every overload finally logs success or failure from the same result object.
 */
using System.Threading.Tasks;
using QuasaRia.Core.Applications;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.ApiClient.Models.Security;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Security;
using QuasaRia.Core.ApiClient.Models.Security.Authentication;
using Microsoft.Extensions.Logging;
using System;
using QuasaRia.SharedClientServices.RepositoryServerProvider;

namespace QuasaRia.SharedClientServices.SSO
{
    /// <summary>
    /// Provides a multi auth sign in service for any client app to use, e.g. Core.Web and Excel.
    /// Does NOT resid in server web Core.Web because these endpoints are called using the QuasaRia API
    /// </summary>
    public class ClientSignInService
    {
        /// <summary>
        /// Shared connection; ProcessApiLogin stores the login tokens on it.
        /// </summary>
        private readonly QuasaRiaServerApiConnection apiConnection;
        private readonly LoginApi loginApi;
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly ILogger<ClientSignInService> logger;

        public ClientSignInService(QuasaRiaServerApiConnection apiConnection, LoginApi loginApi, IRepositoryServerProvider repositoryServerProvider, ILogger<ClientSignInService> logger)
        {
            this.apiConnection = apiConnection;
            this.loginApi = loginApi;
            this.repositoryServerProvider = repositoryServerProvider;
            this.logger = logger;
        }

        //Classical multi auth server sign in - usernamepassword
        public async Task<ClientSignInResult> SignIn(SignInRequestUsernamePassword request)
        {
            Contract.Requires(repositoryServerProvider.HasServerInfo, "Expected a valid QuasaRia Server to be set.");
            var repositoryServerUrl = repositoryServerProvider.ServerUrl;
            // The password is left out of this log line; only the username, device and server URL
            // are recorded.
            logger.LogInformation($"Authentication attempt. ClientAuthenticationType:{request.ClientAuthenticationType} Username:{request.Username} Device:{request.DeviceName} RepositoryUrl:{repositoryServerUrl}");


            QuasaRiaServerApiResult<LoginResultModel> loginResult = await this.loginApi.DoLoginQuasaRiaAuthenticationAsync(request.Username, request.Password, request.DeviceName);

            var signInResult = await ProcessApiLogin(request, loginResult);
            LogAuthenticationResult(signInResult);
            return signInResult;
        }

        //Multi auth Excel SSO type
        public async Task<ClientSignInResult> SignIn(SignInRequestChallengeResponse request)
        {
            Contract.Requires(repositoryServerProvider.HasServerInfo, "Expected a valid QuasaRia Server to be set.");
            var repositoryServerUrl = repositoryServerProvider.ServerUrl;
            logger.LogInformation($"Sign in attempt. ClientAuthenticationType:{request.ClientAuthenticationType} Username:{request.Username} Device:{request.DeviceName} RepositoryUrl:{repositoryServerUrl}");

            // The server gets only a salted SHA-512 hash of the application's client secret joined
            // with the challenge, not the secret itself.
            string response = ChallengeResponseHelper.ComputeResponse(ApplicationInfo.Instance.ApplicationCode, request.Challenge);
            QuasaRiaServerApiResult<LoginResultModel> loginResult = await this.loginApi.SignInChallengeResponse(response);

            var signInResult = await ProcessApiLogin(request, loginResult);
            LogAuthenticationResult(signInResult);
            return signInResult;
        }

        //Multi auth server sign in - Windows
        public async Task<ClientSignInResult> SignIn(SignInRequestWindowsAuth request)
        {
            Contract.Requires(repositoryServerProvider.HasServerInfo, "Expected a valid QuasaRia Server to be set.");
            var repositoryServerUrl = repositoryServerProvider.ServerUrl;
            logger.LogInformation($"Authentication attempt. ClientAuthenticationType:{request.ClientAuthenticationType} Device:{request.DeviceName} RepositoryUrl:{repositoryServerUrl}");

            // Nothing from the request is passed to this call; its type and device name are used
            // only for logging.
            QuasaRiaServerApiResult<LoginResultModel> loginResult = await this.loginApi.DoLoginWindowsAuthentication();

            var signInResult = await ProcessApiLogin(request, loginResult);
            LogAuthenticationResult(signInResult);
            return signInResult;
        }

        //Multi auth server sign in - PritenexToken
        public async Task<ClientSignInResult> SignIn(SignInRequestPritenexToken request)
        {
            Contract.Requires(repositoryServerProvider.HasServerInfo, "Expected a valid QuasaRia Server to be set.");
            var repositoryServerUrl = repositoryServerProvider.ServerUrl;
            logger.LogInformation($"Authentication attempt. ClientAuthenticationType:{request.ClientAuthenticationType} Username:{request.Username} Device:{request.DeviceName} RepositoryUrl:{repositoryServerUrl}");

            // The token is sent in its original encoded form (RawData) together with this
            // application's code.
            var pritenexTokenRequest = new LoginRequestPritenexTokensModel()
            {
                RefreshToken = request.PritenexRefreshToken.RawData,
                ApplicationCode = ApplicationInfo.Instance.ApplicationCode
            };

            QuasaRiaServerApiResult<LoginResultModel> loginResult = await this.loginApi.DoLoginPritenexRefreshToken(pritenexTokenRequest);

            var signInResult = await ProcessApiLogin(request, loginResult);
            LogAuthenticationResult(signInResult);
            return signInResult;
        }

        /// <summary>
        /// Turns the raw API result into a ClientSignInResult. Failures become an ErrorMessage,
        /// except a failed call with no error text at all, which is thrown as a communication
        /// exception.
        /// </summary>
        private async Task<ClientSignInResult> ProcessApiLogin(SignInRequest request, QuasaRiaServerApiResult<LoginResultModel> loginResult)
        {
            var signInResult = new ClientSignInResult(request);
            if (!loginResult.ResultOk)
            {
                // Any error text containing "Invalid Credentials" is replaced by a fixed message;
                // other text is kept with its double quotes removed, e.g. "\"Account locked\""
                // becomes Account locked.
                if (loginResult.Errors.Contains("Invalid Credentials"))
                {
                    signInResult.ErrorMessage = "Username or Password incorrect.";
                }
                else if (loginResult.HasErrors)
                {
                    signInResult.ErrorMessage = loginResult.Errors.Replace("\"", "");
                }
                else
                {
                    throw loginResult.GetCommunicationException("QuasaRia Server Login Error");
                }

                return signInResult;
            }

            // A success status with no parseable body becomes an error message rather than an
            // exception.
            if (loginResult.ResultOk && loginResult.Result == null)
            {
                logger.LogWarning("Server returned OK but no recognisable/deserializable result for login request by user: '" + request.Username + "'. Could be due to specifying http instead of https.");
                signInResult.ErrorMessage = "The server did not respond as expected." + Environment.NewLine + "Please check the server address carefully. Did you specify 'http://' instead of 'https://' for example?";

                return signInResult;
            }

            // From here the login succeeded: the TokenSet must be present, and the idle timeout
            // must be positive.
            Contract.RequiresNotNull(loginResult.Result?.TokenSet, "Expected a TokenSet from the Login API response.");
            this.apiConnection.SaveTokens(loginResult.Result.TokenSet);
            signInResult.UserMustChangePassword = loginResult.Result.MustChangePasswordOnNextLogin;
            Contract.Requires(loginResult.Result.IdleTimeMinutes > 0, "IdleTimeMinutes should be greater than 0.");
            signInResult.IdleTimeMinutes = loginResult.Result.IdleTimeMinutes;

            // Claims are fetched only after the tokens are saved; if this step reports an error,
            // the result is not authenticated, though the tokens stay stored on the connection.
            await this.GetClaimsForUser(signInResult);

            return signInResult;
        }

        /// <summary>
        /// An API error is copied into ErrorMessage and leaves ClaimsPrincipal null; a successful
        /// call with no result is thrown as a QuasaRiaException instead.
        /// </summary>
        private async Task GetClaimsForUser(ClientSignInResult signInResult)
        {
            QuasaRiaServerApiResult<ClaimsResponseModel> res = await this.loginApi.GetMyClaims();

            if (res.ResultOrError.IsError)
            {
                signInResult.ErrorMessage = res.ResultOrError.ErrorMessage;
                return;
            }

            if (res.Result == null)
            {
                throw new QuasaRiaException("The API call to Get MyClaims returned NULL. Has the API endpoint been implemented on the server?");
            }

            // On success the principal is built from the returned model and ErrorMessage stays
            // empty, so IsAuthenticated is true.
            signInResult.ClaimsPrincipal = ClaimsResponseModel.CreateFromModel(res.Result);
        }

        /// <summary>
        /// The username is logged only when the principal is authenticated, otherwise "Unknown";
        /// success or failure is judged by ErrorMessage, not by the principal.
        /// </summary>
        private void LogAuthenticationResult(ClientSignInResult signInResult)
        {
            var user = AuthenticationHelper.IsAuthenticated(signInResult.ClaimsPrincipal) ? AuthenticationHelper.GetUsername(signInResult.ClaimsPrincipal) : "Unknown";
            if (signInResult.IsAuthenticated)
            {
                // Successful authentication.
                logger.LogInformation($"Successful sign in. User:{user} ClientAuthenticationType:{signInResult.Request.ClientAuthenticationType}");
            }
            else
            {
                // Failed authentication.
                logger.LogInformation($"Failed authentication. User:{user} ClientAuthenticationType:{signInResult.Request.ClientAuthenticationType} Error:{signInResult.ErrorMessage}");
            }
        }
    }
}
