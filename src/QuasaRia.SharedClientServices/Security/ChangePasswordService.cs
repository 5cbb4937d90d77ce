/*
 * Changes the signed-in user's password through the server command API and then signs the client
 * in again with the new password, reporting the outcome as an IResult. It also fetches the
 * server's password policy.
 */
using System;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Models.Security;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.SSO;
using Microsoft.Extensions.Logging;

namespace QuasaRia.SharedClientServices.Security
{
    public class ChangePasswordService
    {
        private readonly QuasaRiaServerCommandApi commandApi;
        private readonly ClientSignInService clientSignInService;
        private readonly ISecurityInfo securityInfo;
        private readonly ILogger<ChangePasswordService> logger;

        public ChangePasswordService(QuasaRiaServerCommandApi commandApi, ClientSignInService clientSignInService, ISecurityInfo securityInfo, ILogger<ChangePasswordService> logger)
        {
            this.commandApi = commandApi;
            this.clientSignInService = clientSignInService;
            this.securityInfo = securityInfo;
            this.logger = logger;
        }

        /// <summary>
        /// A server-side rejection returns its error text with double quotes removed. Any
        /// exception, including a failed re-authentication, is logged and turned into an error
        /// result whose text ends with the exception message, so callers only receive a success or
        /// error result.
        /// </summary>
        public async Task<IResult> ChangePassword(string username, string existingPassword, string newPassword)
        {
            try
            {
                var result = await commandApi.ChangePasswordAsync(existingPassword, newPassword);

                if (result.ResultOk == false)
                {
                    return EmptyResult.Error(result.Errors.Replace("\"", string.Empty));
                }

                // The new sign-in uses the passed username and this machine's name as the device
                // name. It runs only after the server has accepted the change.
                var request = new SignInRequestUsernamePassword
                {
                    DeviceName = securityInfo.MachineName,
                    Username = username,
                    Password = newPassword
                };

                var signInResult = await clientSignInService.SignIn(request);

                if (signInResult.IsAuthenticated == false)
                {
                    throw new Exception("Failed to authenticate client again after password change. Errors: " + signInResult.ErrorMessage);
                }

                return EmptyResult.Success();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error changing password.");
                return EmptyResult.Error("Unexpected error, please try again later. " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike ChangePassword, this method catches no failures: EnsureSuccess is called on the
        /// response before Result is returned.
        /// </summary>
        public async Task<QuasaRiaPasswordPolicyModel> GetPasswordPolicy()
        {
            var result = await commandApi.PasswordPolicy();
            result.EnsureSuccess();

            return result.Result;
        }
    }
}
