using System.Collections.Generic;

namespace QuasaRia.Core.Logging
{
    public class LoggingAppSettings
    {
        /// <summary>
        /// Name of the configuration section that binds to this class.
        /// </summary>
        public const string SettingKey = "Logging";

        /// <summary>
        /// The Logging:LogLevel section: level name by category ("Default" for QuasaRia's own sources).
        /// </summary>
        public Dictionary<string, string> LogLevel { get; set; }

        public string OtherLibrariesLogLevel { get; set; }
        
        public string LogFilePath { get; set; }

        public bool EnableFileLogging { get; set; }

        public string BlobSasUrlEncrypted { get; set; }
    }
}
