/*
 * Pairs a configured gateway service with the health data it returned; HealthCheckAll builds one
 * of these for each stored service.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Models;
using System.Linq;

namespace QuasaRia.Core.Gateway
{
    public class GatewayServiceHealthCheckResult
    {
        /// <summary>
        /// Service information (Url) for the Connection
        /// </summary>
        public GatewayServiceConfiguration ServiceInfo { get; private set; }

        /// <summary>
        /// Health information from the Gateway Service api
        /// </summary>
        public GatewayServiceHealthCheckModel HealthCheckInfo { get; private set; }

        public GatewayServiceHealthCheckResult(GatewayServiceConfiguration serviceInfo, GatewayServiceHealthCheckModel healthCheckInfo)
        {
            // Both arguments must be non-null. The private setters keep the pair fixed once it is
            // constructed.
            Contract.RequiresNotNull(serviceInfo, nameof(serviceInfo));
            Contract.RequiresNotNull(healthCheckInfo, nameof(healthCheckInfo));

            ServiceInfo = serviceInfo;
            HealthCheckInfo = healthCheckInfo;
        }
    }
}
