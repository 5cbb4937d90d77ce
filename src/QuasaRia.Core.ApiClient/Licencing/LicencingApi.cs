/*
 * Wraps the server's licensing calls: reading licence details, checking a feature for a user,
 * checking this device and releasing its licence. The device check and the release identify the
 * client by the machine name from ISecurityInfo and the application code from the ApplicationInfo
 * singleton. ReleaseLicence blocks on its async twin.
 */
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Models.Licencing;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Helpers;

namespace QuasaRia.Core.ApiClient.Licencing
{
    public class LicencingApi : QuasaRiaServerControllerApi
    {
        private const string LicenceCommandRelativeUrl = "Api/Command/Licencing";
        private const string FeatureCheckCommandRelativeUrl = "Api/Command/LicencedFeature";
        private const string DeviceCheckCommandRelativeUrl = "Api/Authentication/DeviceCheck?deviceName={0}&appType={1}";
        private const string LicenceReleaseCommandRelativeUrl = "Api/Authentication/ReleaseLicence";

        private readonly ISecurityInfo securityInfo;


        public LicencingApi(QuasaRiaServerApiConnection apiConnection, ISecurityInfo securityInfo)
            : base(apiConnection)
        {
            this.securityInfo = securityInfo;
        }

        public QuasaRiaServerApiResult<QuasaRiaLicencingModel> Licencing()
        {
            return ApiGet<QuasaRiaLicencingModel>(LicenceCommandRelativeUrl);
        }

        public QuasaRiaServerApiResult<bool> LicencedFeature(string userId, string shortFeatureCode)
        {
            // A null user id is sent as the literal text "null" so the route keeps both segments,
            // e.g. ".../LicencedFeature/null/ABC".
            var actualUserId = userId ?? "null";
            return ApiGet<bool>($"{FeatureCheckCommandRelativeUrl}/{actualUserId}/{shortFeatureCode}");
        }
        
        public QuasaRiaServerApiResult<NullApiResult> DeviceCheck()
        {
            // The machine name fills {0} and the application code {1}; neither is URL-escaped.
            var url = string.Format(DeviceCheckCommandRelativeUrl, securityInfo.MachineName, ApplicationInfo.Instance.ApplicationCode);
            return ApiGet<NullApiResult>(url);
        }

        public async Task<bool> ReleaseLicenceAsync()
        {
            var request = new ReleaseLicenceRequestModel
            {
                DeviceName = securityInfo.MachineName,
                QuasaRiaApplication = ApplicationInfo.Instance.ApplicationCode
            };
            // The response is typed as object and reduced to ResultOk, so any response body is
            // discarded.
            var result = await ApiPostAsync<object>(LicenceReleaseCommandRelativeUrl, request);
            return result.ResultOk;
        }

        public bool ReleaseLicence()
        {
            return AsyncHelper.RunSync(async () => await ReleaseLicenceAsync());
        }
    }
}
