using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Helpers;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Collections;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRia.Core.Gateway
{
    /// <summary>
    /// Registry of configured gateway services, kept in the repository folder it is given; the
    /// entries are read through the inherited items map.
    /// </summary>
    public class QuasaRiaGatewayServicesCollection : RepositoryObjectCollection<GatewayServiceConfiguration>
    {
        public QuasaRiaGatewayServicesCollection(FolderType folderType, IRepositoryUser systemUser)
            : base(folderType, systemUser)
        {
        }

        /// <summary>
        ///     Checks if this Gateway Service was already configured.
        /// </summary>
        /// <param name="id">The id of the scenario being checked.</param>
        /// <param name="gatewayServiceUrl">The Url of the Gateway Service.</param>
        /// <returns><code>True</code> if this Gateway Service was already configured, <code>False</code> otherwise.</returns>
        public bool GatewayServiceAlreadyConfigured(System.Guid id, string gatewayServiceUrl)
        {
            return items.Values.Any(i => i.Id != id && i.GatewayServiceAddressUrl.Equals(gatewayServiceUrl, System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Performs a health check on all Gateway Services
        /// </summary>
        /// <returns>Its result may contain Gateway Services that return error messages.</returns>
        public async Task<IEnumerable<GatewayServiceHealthCheckResult>> HealthCheckAll()
        {
            // Loads the items before they are enumerated.
            Initialize();

            var result = new List<GatewayServiceHealthCheckResult>();

            // Services are checked one at a time, so the total wait is the sum of every service's
            // check.
            foreach (var service in items.Values)
            {
                var healthCheckResult = await HealthCheckHelper.PerformHealthCheck(service);

                result.Add(new GatewayServiceHealthCheckResult(service, healthCheckResult));
            }

            return result;
        }
    }
}
