/*
 * Picks the integration class that matches the command's data source provider and initialises its
 * HTTP client. It then wraps the integration, together with the command's SQL Server settings, in
 * a local table manager.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Errors;
using QuasaRia.Core.Gateway.Integrations;
using QuasaRia.Core.Gateway.Integrations.Acumatica;
using QuasaRia.Core.Gateway.Integrations.SAPByD;
using System.Threading.Tasks;

namespace QuasaRia.GatewayService.Services;

public static class GatewayLocalTableManagerHelper
{
    public static async Task<GatewayLocalTableManager> GetIntegratedTableManager(GatewayCommandModel model)
    {
        GatewayAPIIntegration integration = null;

        switch (model.DataSourceProviderIdentifier)
        {
            case GatewayDataSourceProviderEnum.Acumatica:
                integration = new AcumaticaIntegration(model);
                break;

            case GatewayDataSourceProviderEnum.SAPByD:
                integration = new SAPByDIntegration(model);
                break;

            // Any provider other than the two handled cases throws GatewayException before any
            // client is created.
            default:
                throw new GatewayException("Unknown Gateway data integration");
        }

        // The HTTP client is initialised before the table manager is constructed, so the manager
        // receives an integration that is ready to use.
        await integration.InitialiseHttpClient();

        return new GatewayLocalTableManager(integration, model.GatewayDataSourceSQLServerModel);
    }
}
