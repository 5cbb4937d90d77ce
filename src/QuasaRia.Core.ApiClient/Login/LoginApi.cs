/*
 * Client for the server's authentication calls: username and password login, Windows
 * authentication login, Pritenex refresh-token login, the single sign-on challenge response,
 * refresh-token login and reading the current user's claims. The login requests built in this
 * class carry the application code from the ApplicationInfo singleton. Each call except
 * DoLoginWithRefreshToken makes one async request through the controller base class.
 */
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Models.Security;
using QuasaRia.Core.ApiClient.Models.Security.Authentication;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.QuasaRiaServerApi;
using Newtonsoft.Json;

namespace QuasaRia.Core.ApiClient.Login
{
    public class LoginApi : QuasaRiaServerControllerApi
    {
        public const string LoginCommandRelativeUrl = "Api/Authentication/Login";
        public const string LoginWindowsAuthenticationCommandRelativeUrl = "Api/Authentication/LoginWindowsAuthentication";
        public const string LoginPritenexRefreshTokenCommandRelativeUrl = "Api/Authentication/LoginWithPritenexRefreshToken";
        public const string SignInChallengeResponseRelativeUrl = "Api/SingleSignOn/SignInChallengeResponse";
        private const string MyClaimsRelativeUrl = "Api/Authentication/MyClaims";

        public LoginApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection)
        {
        }

        public async Task<QuasaRiaServerApiResult<LoginResultModel>> DoLoginWindowsAuthentication()
        {
            // The request body holds only the application code.
            var request = new LoginRequestWindowsAuthenticationModel
            {
                ApplicationCode = ApplicationInfo.Instance.ApplicationCode
            };
            return await ApiPostAsync<LoginResultModel>(LoginWindowsAuthenticationCommandRelativeUrl, request);
        }

        public async Task<QuasaRiaServerApiResult<LoginResultModel>> DoLoginPritenexRefreshToken(LoginRequestPritenexTokensModel loginModel)
        {
            return await ApiPostAsync<LoginResultModel>(LoginPritenexRefreshTokenCommandRelativeUrl, loginModel);
        }
        
        public async Task<QuasaRiaServerApiResult<LoginResultModel>> SignInChallengeResponse(string response)
        {
            // The response string itself is posted as the whole body.
            return await ApiPostAsync<LoginResultModel>(SignInChallengeResponseRelativeUrl, response);
        }

        public async Task<QuasaRiaServerApiResult<LoginResultModel>> DoLoginQuasaRiaAuthenticationAsync(string username, string password, string machineName)
        {
            var request = new LoginRequestModel
            {
                Username = username,
                Password = password,
                MachineName = machineName,
                ApplicationCode = ApplicationInfo.Instance.ApplicationCode
            };

            return await ApiPostAsync<LoginResultModel>(LoginCommandRelativeUrl, request);
        }

        /// <summary>
        /// Makes no request of its own: it stores a token set holding only the refresh token on the
        /// connection, then awaits Reauthenticate. Saving must come first so that Reauthenticate
        /// sees the new token, and the connection's stored tokens are replaced.
        /// </summary>
        public async Task DoLoginWithRefreshToken(string refreshToken)
        {
            apiConnection.SaveTokens(new TokenSetModel {RefreshToken = refreshToken});
            await apiConnection.Reauthenticate();
        }

        public async Task<QuasaRiaServerApiResult<ClaimsResponseModel>> GetMyClaims()
        {
            return await ApiGetAsync<ClaimsResponseModel>(MyClaimsRelativeUrl);
        }
    }
}
