/*
 * Builds the worker service's ApplicationInfo and stores it through the static SetApplicationInfo,
 * so it must run before anything reads ApplicationInfo.Instance, as Program.Main does for its
 * startup log.
 */
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;

namespace QuasaRia.Scheduler.Services;

internal static class ApplicationInfoHelper
{
    internal static void ConfigureApplicationInfo()
    {
        var applicationInfo = new ApplicationInfo(QuasaRiaApplication.WorkerService,
            "QuasaRia Worker Service",
            "Worker Service",
            false,
            "",
            null);

        ApplicationInfo.SetApplicationInfo(applicationInfo);
    }
}
