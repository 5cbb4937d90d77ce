/*
 * Connects a SapB1ServiceLayerDataSource to the generic API provider through
 * SapB1ServiceLayerQueryResultParser; querying, paging and tuple generation all come from
 * ApiDataProvider unchanged.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer;
using QuasaRia.Core.Olap.Elements.Members.Connections;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SapBusinessOneServiceLayer
{
    public class SapB1ServiceLayerDataProvider : ApiDataProvider
    {
        public SapB1ServiceLayerDataProvider(ConnectionMember connectionMember,
                                             string connectionName,
                                             SapB1ServiceLayerDataSource sapB1ServiceLayerDataSource,
                                             ICatalogProvider catalogProvider)
        : base(connectionMember,
            connectionName,
            sapB1ServiceLayerDataSource,
            catalogProvider,
            new SapB1ServiceLayerQueryResultParser())
        {

        }


    }
}
