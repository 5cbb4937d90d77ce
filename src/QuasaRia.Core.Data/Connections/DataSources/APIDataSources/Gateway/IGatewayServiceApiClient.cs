using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway
{
    /// <summary>
    /// The client a gateway data source calls the Gateway Service through.
    /// </summary>
    public interface IGatewayServiceApiClient
    {
        void SetGatewayBaseUrl(string baseUrl);

        Task<IEnumerable<Table>> GetTableMetadataAsync(GatewayEntityInfoCommandModel gatewayEntityInfoCommandModel, CancellationToken cancellationToken);

        Task<string> ExecuteQueryAsync(GatewayCommandModel gatewayCommandModel, CancellationToken cancellationToken);
    }
}
