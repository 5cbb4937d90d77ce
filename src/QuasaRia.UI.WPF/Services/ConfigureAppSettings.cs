/*
 * Builds configuration from appsettings.json, which must exist, then from
 * appsettings.LocalDev.json if it exists; the later file's values win for the same key.
 */
using Microsoft.Extensions.Configuration;

namespace QuasaRia.UI.WPF.Services
{
    public static class ConfigureAppSettings
    {
        public static IConfiguration GetApplicationConfiguration()
        {
            ConfigurationBuilder config = new ConfigurationBuilder();
            config.AddJsonFile("appsettings.json");
            config.AddJsonFile("appsettings.LocalDev.json", optional: true);
            return config.Build();
        }
    }
}
