/*
 * Wraps the server's command and authentication endpoints for server info, client download info,
 * an authorized ping, password change and password policy. Each method makes one GET or POST
 * through the controller base class and returns the wrapped result. Most are async; ServerInfo and
 * ClientDownloadInfo block the caller, ServerInfo by running its async twin through
 * AsyncHelper.RunSync.
 */
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Models.Security;
using QuasaRia.Core.ApiClient.Models.Security.Authentication;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Helpers;

namespace QuasaRia.Core.ApiClient.Commands
{
    public class QuasaRiaServerCommandApi : QuasaRiaServerControllerApi
    {
        private const string ServerInfoCommandRelativeUrl = "Api/Command/ServerInfo";
        private const string ClientDownloadInfoRelativeUrl = "Api/Command/ClientDownloadInfo?appCode={0}";
        private const string PingAuthorizedRelativeUrl = "Api/Command/PingAuthorized";
        private const string ChangePasswordCommandRelativeUrl = "Api/Authentication/ChangePassword";
        private const string PasswordPolicyCommandRelativeUrl = "Api/Authentication/PasswordPolicy";

        public QuasaRiaServerCommandApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection)
        {
        }
        
        /// <summary>
        /// Blocking wrapper over ServerInfoAsync for callers that cannot await.
        /// </summary>
        public QuasaRiaServerApiResult<QuasaRiaServerInfo> ServerInfo()
        {
            return AsyncHelper.RunSync(async () => await ServerInfoAsync());
        }

        public async Task<QuasaRiaServerApiResult<QuasaRiaServerInfo>> ServerInfoAsync()
        {
            return await ApiGetAsync<QuasaRiaServerInfo>(ServerInfoCommandRelativeUrl);
        }

        public QuasaRiaServerApiResult<ClientDownloadModel> ClientDownloadInfo()
        {
            // The application code of the running program, read from the ApplicationInfo
            // singleton, fills the {0} placeholder, so the query always names this application.
            var url = string.Format(ClientDownloadInfoRelativeUrl, ApplicationInfo.Instance.ApplicationCode);
            return ApiGet<ClientDownloadModel>(url);
        }
        public async Task<QuasaRiaServerApiResult<NullApiResult>> PingAuthorized()
        {
            return await ApiGetAsync<NullApiResult>(PingAuthorizedRelativeUrl);
        }
        
        public async Task<QuasaRiaServerApiResult<bool>> ChangePasswordAsync(string oldPassword, string newPassword)
        {
            // Both passwords travel in the POST body as a ChangePasswordModel rather than in the
            // URL.
            var request = new ChangePasswordModel
            {
                OldPassword = oldPassword,
                NewPassword = newPassword,
            };

            return await ApiPostAsync<bool>(ChangePasswordCommandRelativeUrl, request);
        }

        public async Task<QuasaRiaServerApiResult<QuasaRiaPasswordPolicyModel>> PasswordPolicy()
        {
            return await ApiGetAsync<QuasaRiaPasswordPolicyModel>(PasswordPolicyCommandRelativeUrl);
        }
    }
}
