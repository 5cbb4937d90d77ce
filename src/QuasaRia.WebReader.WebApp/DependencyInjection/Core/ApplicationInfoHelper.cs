/*
 * Builds the reader web app's claim set and registers it, with the app's names and logo path, as
 * the static ApplicationInfo.
 */
namespace QuasaRia.WebReader.WebApp.DependencyInjection.Core;

using System.Diagnostics.CodeAnalysis;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Security.Claims;

[ExcludeFromCodeCoverage]
internal static class ApplicationInfoHelper
{
    internal static void ConfigureApplicationInfo()
    {
        // The claim set is built first because it is passed into the ApplicationInfo constructor.
        var claimSet = new ClaimSetBuilder().BuildQuasaRiaReaderWebAppClaimSet();

        var applicationInfo = new ApplicationInfo(QuasaRiaApplication.ReaderWebApp,
                                                  "Reader WebApp",
                                                  "Reader",
                                                  true,
                                                  "/img/logo/logo-lightbg.svg",
                                                  claimSet);

        // This is stored through a static setter, so later reads of ApplicationInfo see this
        // instance.
        ApplicationInfo.SetApplicationInfo(applicationInfo);
    }
}
