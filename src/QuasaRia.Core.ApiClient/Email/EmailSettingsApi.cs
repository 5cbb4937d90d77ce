/*
 * Reads the server's email-sending settings with a single blocking GET through the shared
 * controller base class.
 */
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository.SystemSettings;

namespace QuasaRia.Core.ApiClient.Email
{
    public class EmailSettingsApi : QuasaRiaServerControllerApi
    {
        private const string EmailSettingsUrl = "Api/EmailSettings";

        public EmailSettingsApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection)
        {
        }

        public QuasaRiaServerApiResult<SendEmailSettings> GetEmailSettings()
        {
            return ApiGet<SendEmailSettings>(EmailSettingsUrl);
        }
    }
}
