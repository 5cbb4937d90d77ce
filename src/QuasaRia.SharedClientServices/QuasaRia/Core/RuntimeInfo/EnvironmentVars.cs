using System;

namespace QuasaRia.Core.RuntimeInfo
{
    /// <summary>
    /// Reads the environment variables that tell where this process is deployed.
    /// </summary>
    public static class EnvironmentVars
    {
        public static QuasaRiaEnvironmentVars QuasaRia { get; } = new QuasaRiaEnvironmentVars();

        public static AzureEnvironmentVars Azure { get; } = new AzureEnvironmentVars();

        private static string Read(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        public class QuasaRiaEnvironmentVars
        {
            /// <summary>
            /// QUASARIA_CLOUD_DEPLOYMENT: "true" when this process runs as a QuasaRia cloud service.
            /// </summary>
            public bool IsCloudDeployment()
            {
                return string.Equals(Read("QUASARIA_CLOUD_DEPLOYMENT"), "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The variables Azure App Service sets for a web app.
        /// </summary>
        public class AzureEnvironmentVars
        {
            public string WebsiteName => Read("WEBSITE_SITE_NAME");

            public string RegionName => Read("REGION_NAME");

            public string WebsiteInstanceId => Read("WEBSITE_INSTANCE_ID");

            /// <summary>
            /// The addresses the host is told to listen on (ASPNETCORE_URLS).
            /// </summary>
            public string Urls => Read("ASPNETCORE_URLS");

            public bool IsAzureCloudDeployment()
            {
                return !string.IsNullOrEmpty(WebsiteName);
            }
        }
    }
}
