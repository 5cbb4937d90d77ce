/*
 * Guards report runs by checking that the injected server API connection is authenticated before
 * work starts.
 */
using System;
using QuasaRia.Core.QuasaRiaServerApi;

namespace QuasaRia.Core.ReportRunner.Services
{
    public class QuasaRiaServerApiConfigurator
    {
        private readonly QuasaRiaServerApiConnection connectionSettings;

        public QuasaRiaServerApiConfigurator(
            QuasaRiaServerApiConnection connectionSettings)
        {
            this.connectionSettings = connectionSettings;
        }

        public void EnsureInitialized()
        {
            // Throws a general Exception; in the dispatcher it is caught and surfaced later from
            // GetOlapQueryResult.
            if (!connectionSettings.IsAuthenticated)
            {
                throw new Exception("The QuasaRia Server Api Client is not authenticated with QuasaRia Server. Ensure you have authenticated and the session has not expired.");
            }
        }
    }
}
