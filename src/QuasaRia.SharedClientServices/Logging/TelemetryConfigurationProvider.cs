/*
 * Holds one process-wide Application Insights configuration, built once with this program's
 * telemetry initializer, whose connection string is set from server info.
 */
using System;
using QuasaRia.Core;
using QuasaRia.Core.ApiClient.Models;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Extensions;
using Microsoft.ApplicationInsights.Extensibility;

namespace QuasaRia.SharedClientServices.Logging
{
    public static class TelemetryConfigurationProvider
    {
        public static TelemetryConfiguration Configuration { get; }

        static TelemetryConfigurationProvider()
        {
            // The static constructor runs once, so the initializer is added only once.
            Configuration = TelemetryConfiguration.CreateDefault();
            Configuration.TelemetryInitializers.Add(new TelemetryInitializer());
        }

        public static void ConfigureAppInsightsForLogging(QuasaRiaServerInfo serverInfo)
        {
            // An empty connection string leaves any earlier value in place rather than clearing
            // it.
            if (String.IsNullOrEmpty(serverInfo.AppInsightsConnString))
            {
                return;
            }

            Configuration.ConnectionString = serverInfo.AppInsightsConnString;
        }
    }
}
