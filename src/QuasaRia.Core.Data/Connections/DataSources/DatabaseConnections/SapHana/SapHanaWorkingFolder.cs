/*
 * Points the process current directory at a folder holding the unmanaged SAP HANA client DLL whose
 * version matches the managed provider assembly, so the provider can load it. Set<T, K, L> is the
 * entry: it acts only when some data source is of type L, resolves the HANA provider factory and
 * passes it to the private Set. That method builds an ordered list of candidate folders, takes the
 * first whose DLL matches the managed version, and throws if none does. A static flag checked
 * under a lock makes the directory change happen at most once per process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;
using static System.Environment;

namespace QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.SapHana
{
    public static class SapHanaWorkingFolder
    {
        private static object synchRoot = new object();
        /// <summary>
        /// Once true, later calls skip the search loop and do not throw.
        /// </summary>
        static bool workingFolderSet = false;

        public static void Set<T, K, L>(IEnumerable<K> dataSources)
        {
            if (dataSources.OfType<L>().Any())
            {
                var factory = Core.IoC.IocContainer.Instance.Get<DbProviderFactoryCollection>().GetFactory("Sap.Data.Hana");
                if (factory == null)
                {
                    GetLogger().LogError("Could not find the SAP HANA Data Provider Factory.");
                    // A missing factory is only logged; no exception reaches the caller.
                    return;
                }

                Set<T>(factory);
            }
        }

        private static void Set<T>(DbProviderFactory hanaFactory)
        {
            lock (synchRoot)
            {
                var logger = GetLogger();
                // The DLL name follows the process bitness, since a 64-bit process cannot load a
                // 32-bit native library and vice versa.
                var hanaUnmanagedDll = Environment.Is64BitProcess ? "libadonetHDB.dll" : "libadonetHDB32.dll";
                var directory = IocContainer.Instance.Get<IDirectory>();
                var file = IocContainer.Instance.Get<IFile>();
                var assembly = hanaFactory.GetType().Assembly;

                List<string> searchLocations = SearchLocations(assembly);

                var nugetAssemblyVersion = assembly.GetName().Version;
                var nugetVersion = new Version(nugetAssemblyVersion.Major, nugetAssemblyVersion.Minor, nugetAssemblyVersion.Build);

                logger.LogDebug($"Using managed Hana dll: '{assembly.Location}', Version: '{nugetAssemblyVersion}', In GAC: {assembly.GlobalAssemblyCache}.");

                for (int i = 0; !workingFolderSet && i < searchLocations.Count; i++)
                {
                    string location = searchLocations[i];

                    // Blank or nonexistent folders, such as a whitespace-only HDBADONET value, are
                    // skipped without logging.
                    if (!string.IsNullOrWhiteSpace(location) && directory.Exists(location))
                    {
                        var assemblyPath = Path.Combine(location, hanaUnmanagedDll);
                        if (file.Exists(assemblyPath))
                        {
                            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assemblyPath);
                            var assemblyVersion = new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart);
                            logger.LogDebug($"Found unmanaged HANA DLL: '{assemblyPath}', Version: '{assemblyVersion}'");

                            if (nugetVersion == assemblyVersion)
                            {
                                logger.LogDebug($"Managed and Unmanaged HANA DLLs match, version: '{nugetAssemblyVersion}'");

                                // The current directory is process-wide, so this also changes how
                                // relative paths resolve everywhere else in the process.
                                logger.LogDebug("Changing current directory for SAP HANA from '" + directory.GetCurrentDirectory() + "' to '" + location + "'.");
                                directory.SetCurrentDirectory(location); // IMPORTANT: Do not use shadow copying so it finds HANA DLLs!
                                logger.LogDebug("Current directory for SAP HANA is '" + directory.GetCurrentDirectory() + "'.");

                                workingFolderSet = true;
                            }
                            else
                            {
                                string message = $"The HANA dll versions don't match. '{assembly.Location}: {nugetAssemblyVersion}', {assemblyPath}: {versionInfo.FileVersion}.";
                                logger.LogDebug(message);
                            }
                        }
                    }
                }

                if (!workingFolderSet)
                {
                    // The message lists every searched location, one per line, leaving blank
                    // entries out.
                    throw new FileNotFoundException($"Could not find a version of {hanaUnmanagedDll} that matches the managed version '{nugetVersion}'.  Locations searched: {NewLine}{NewLine}{searchLocations.JoinNonNullOrWhitespace(NewLine)}");
                }
            }
        }

        private static List<string> SearchLocations(Assembly hanaManagedAssembly)
        {
            var searchLocations = new List<string>();
            var isDebug = RuntimeInfo.ConfigurationMode.IsDebug;

            // The folder named by HDBADONET is searched first, and only when the managed assembly
            // is in the GAC or the build is Debug; otherwise only the install folders added below
            // are tried.
            if (hanaManagedAssembly.GlobalAssemblyCache || isDebug) // The CLR will shadow copy on IIS deployments, so we need to ensure that it doesn't when the assembly is in the GAC.
            {
                var osInstallSearchPath = HanaClientInstallFolder();
                if (!string.IsNullOrEmpty(osInstallSearchPath))
                {
                    searchLocations.Add(osInstallSearchPath);
                }
            }

            AddQuasaRiaInstallToSearchLocations(searchLocations);

            return searchLocations;
        }

        private static void AddQuasaRiaInstallToSearchLocations(List<string> searchLocations)
        {
            string path;

            if (CommonInterfaces.Application.ApplicationInfo.Instance.ApplicationCode == Applications.QuasaRiaApplication.ExcelAddIn)
            {
                // In Debug builds of the add-in no install folders are added, so the list may be
                // empty unless HDBADONET supplied one, which ends in the FileNotFoundException.
                if (!RuntimeInfo.ConfigurationMode.IsDebug) // When SAP HANA connects using this folder, it loads the NLS DLLs in this path, so we use it to ensure we don't load DLLs from a weird place when developing.
                {
                    // The per-user roaming application data folder is tried before Program Files.
                    var commonApplicationData = Environment.GetFolderPath(SpecialFolder.ApplicationData);
                    searchLocations.Add(Path.Combine(commonApplicationData, "QuasaRia", "ExcelAddIn"));

                    var programFilesFolder = Environment.GetFolderPath(SpecialFolder.ProgramFiles);
                    searchLocations.Add(Path.Combine(programFilesFolder, "QuasaRia", "ExcelAddIn"));
                }
            }
            else // Deployment and integration tests (the two places that DB is used.
            {
                // Any application other than the add-in searches the folder of its entry
                // executable.
                path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                searchLocations.Add(path);
            }
        }

        private static string HanaClientInstallFolder()
        {
            var targets = new[] { EnvironmentVariableTarget.Process, EnvironmentVariableTarget.User, EnvironmentVariableTarget.Machine };
            string hdbAdoNetPath = null;

            // Process, then user, then machine variables are read; the first non-blank value wins,
            // and a null or blank value is returned when none has content.
            for (int i = 0; string.IsNullOrWhiteSpace(hdbAdoNetPath) && i < targets.Length; i++)
            {
                var target = targets[i];
                hdbAdoNetPath = GetEnvironmentVariable("HDBADONET", target);
            }

            return hdbAdoNetPath;
        }

        private static Microsoft.Extensions.Logging.ILogger GetLogger()
        {
            var loggerFactory = IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILoggerFactory>();
            // Loggers are categorised by this class's namespace rather than its type name.
            return loggerFactory.CreateLogger(typeof(SapHanaWorkingFolder).Namespace);
        }
    }
}
