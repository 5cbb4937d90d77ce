/*
 * Keeps the client's server URL in QuasaRiaServerConfiguration.fcl, which lives under the
 * ApplicationDataFolder setting or else the common application data folder. LoadServerUrl is the
 * entry point. It first scans the command line for a /quasariaserver value and saves it to the
 * file when it is an absolute, well-formed URI. It then reads the file back and copies the URL
 * into the shared ServerUrl service. Because the value is saved, a URL given once on the command
 * line is also read on later starts without the switch.
 */
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.IO;
using QuasaRia.Core.Repository.FileSystem.Providers;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Web;
using System;
using System.IO;
using System.Linq;

namespace QuasaRia.UI.WPF.Helpers.QuasaRiaServer
{
    /// <summary>
    /// Resolves the server address. A /quasariaserver switch is written to the shared config file,
    /// and the file is then read back.
    /// </summary>
    public class ServerUrlManager
    {
        /// <summary>
        /// Compared against lowercased arguments, so it must stay all lowercase for the switch to
        /// match.
        /// </summary>
        const string QuasaRiarServerArgument = "/quasariaserver";

        private readonly IAppSettings appSettings;
        private readonly IFile fileService;
        private readonly FileSystemRepositoryObjectProvider fileSystemRepositoryObjectProvider;
        private readonly ServerUrl serverUrlService;

        public ServerUrlManager(IAppSettings appSettings, IFile fileService, FileSystemRepositoryObjectProvider fileSystemRepositoryObjectProvider, ServerUrl serverUrlService)
        {
            this.appSettings = appSettings;
            this.fileService = fileService;
            this.fileSystemRepositoryObjectProvider = fileSystemRepositoryObjectProvider;
            this.serverUrlService = serverUrlService;
        }

        private string ConfigFileFolder
        {
            get
            { 
                var configFilePath = appSettings.Get<string>("ApplicationDataFolder", (string)null);
                if (!String.IsNullOrEmpty(configFilePath))
                { 
                    return configFilePath;
                }
                else
                { 
                    return Paths.CommonApplicationDataFolder;
                }
            }
        }

        private string ConfigFilePathName
        { 
            get
            {
                return Path.Combine(ConfigFileFolder, "QuasaRiaServerConfiguration.fcl");
            }
        }

        public bool ConfigFileExists
        { 
            get
            { 
                return fileService.Exists(ConfigFilePathName);
            }
        }

        public void SaveToFile(ServerUrl serverUrl)
        {
            fileSystemRepositoryObjectProvider.Save(ConfigFilePathName, serverUrl, new SystemUser(), null, true);
        }

        public void LoadServerUrl()
        {
            var loadedServerUrl = Load();
            // When the provider returns null, the shared service keeps its current Url.
            if (loadedServerUrl != null)
            { 
                serverUrlService.Url = loadedServerUrl.Url;
            }
        }

        private ServerUrl Load()
        {
            // The argument check runs before every read, so a valid command-line URL is written
            // before the file is read.
            CheckForServerUrlArg();
            return fileSystemRepositoryObjectProvider.Get<ServerUrl>(ConfigFilePathName, new SystemUser(), out _);
        }

        private void CheckForServerUrlArg()
        {
            var cmdArgs = Environment.GetCommandLineArgs();
            string serverUrlString = null;

            // check for /QuasaRiaServer arg
            for (int i = 0; i < cmdArgs.Length; i++)
            {
                // Lowercasing makes /QuasaRiaServer and /quasariaserver match alike.
                string lowerArgument = cmdArgs[i].ToLower();

                if (string.Equals(QuasaRiarServerArgument, lowerArgument))
                {
                    // In the two-argument form the next argument is taken with its casing kept; a
                    // trailing switch with nothing after it is skipped and the scan goes on.
                    if (i + 1 < cmdArgs.Length)
                    { 
                        serverUrlString = cmdArgs[i + 1];
                        break;
                    }
                } 
                else if (lowerArgument.StartsWith(QuasaRiarServerArgument))
                {
                    if (lowerArgument.Contains('='))
                    { 
                        var split = lowerArgument.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                        if (split.Length == 2)
                        {
                            serverUrlString = split[1];
                            break;
                        }
                    }
                }
            }

            // Nothing is saved when no switch was found, because null is not a well-formed URI, or
            // when the value is relative or malformed.
            if (Uri.IsWellFormedUriString(serverUrlString, UriKind.Absolute))
            {
                var serverUrl = new ServerUrl
                {
                    Url = serverUrlString
                };

                SaveToFile(serverUrl);
            }
        }
    }
}
