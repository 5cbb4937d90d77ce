/*
 * Builds the application info for the gateway service with its full and short names, a false flag,
 * an empty string and no claim set. It installs the result through the static SetApplicationInfo;
 * Program calls this before logging starts.
 */
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.CommonInterfaces.Claims;

namespace QuasaRia.GatewayService.Services;

static class ApplicationInfoHelper
{
    internal static void ConfigureApplicationInfo()
    {
        var applicationInfo = new ApplicationInfo(Core.Applications.QuasaRiaApplication.GatewayService,
                                                  "QuasaRia Gateway Service",
                                                  "Gateway Service",
                                                   false,
                                                   "",
                                                   (IClaimSet)null);

        ApplicationInfo.SetApplicationInfo(applicationInfo);
    }
}
