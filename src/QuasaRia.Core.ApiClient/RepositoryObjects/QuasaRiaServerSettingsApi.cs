/*
 * Reads the published-report endpoint setting from the server with one synchronous GET to a fixed
 * relative URI and returns the value as a string inside the base result wrapper.
 */
using QuasaRia.Core.QuasaRiaServerApi;

namespace QuasaRia.Core.ApiClient.RepositoryObjects
{
    public class QuasaRiaServerSettingsApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/SystemSettings/";
        private const string PublishedReportEndpointSettingUri = "Api/SystemSettings/PublishedReportEndpointSetting";
        
        public QuasaRiaServerSettingsApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }

        public QuasaRiaServerApiResult<string> PublishedReportEndpointSetting()
        {
            return ApiGet<string>(PublishedReportEndpointSettingUri);
        }
    }
}
