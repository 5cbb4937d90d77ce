using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Models;
using System;
using System.Threading.Tasks;

namespace QuasaRia.Core.Gateway.Helpers
{
    public static class HealthCheckHelper
    {
        /// <summary>
        /// Asks the gateway service for its status. A service that cannot be reached or answers
        /// with an error gives a result holding the error message; this never throws.
        /// </summary>
        public static async Task<GatewayServiceHealthCheckModel> PerformHealthCheck(GatewayServiceConfiguration service)
        {
            try
            {
                // The status call needs no token.
                var client = new TestGatewayServiceApiClient();
                client.SetGatewayBaseUrl(service.GatewayServiceAddressUrl);

                return await client.HealthCheck();
            }
            catch (Exception ex)
            {
                return new GatewayServiceHealthCheckModel
                {
                    ServiceName = service.Name,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
