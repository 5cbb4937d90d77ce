/*
 * Builds the default log folder under the common application data folder, e.g. application code
 * Abc gives a subfolder named AbcLogs.
 */
using System.IO;
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Logging
{
    public static class FolderHelper
    {
        public static string GetDefaultLogFileFolderForApp()
        {
            return Path.Combine(Paths.CommonApplicationDataFolder, $"{ApplicationInfo.Instance.ApplicationCode}Logs");
        }
    }
}
