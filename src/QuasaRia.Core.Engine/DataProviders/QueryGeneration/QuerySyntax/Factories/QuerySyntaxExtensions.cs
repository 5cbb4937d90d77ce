/*
 * Picks a dialect-specific select-query builder for a data source by testing its runtime type in a
 * fixed order: database connections, gateway sources, Pritenex API sources, then Epicor
 * service-layer sources. Any other type throws NotImplementedException. Gateway sources are split
 * further by their provider identifier. QuerySyntax reaches a dialect's syntax factory by building
 * a new select query and returning that query's QuerySyntaxFactory, so each call allocates a query
 * object.
 */
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Epicor.EpicorQuerySyntax;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories
{
    public static class QuerySyntaxExtensions
    {
        public static SelectQuery CreateSelectQuery(this DataSource dataSource)
        {
            // A null source is rejected here, before any type test runs.
            Contract.RequiresNotNull(dataSource, nameof(dataSource));

            if (dataSource is DatabaseConnection)
            {
                return new SqlSelectQuery();
            }

            if (dataSource is GatewayDataSource gatewaySource)
            {
                // Only ODataV4 and ODataV2 are handled. Any other identifier throws, and the
                // message uses the enum's display name.
                switch (gatewaySource.DataSourceProviderIdentifier)
                {
                    case GatewayDataSourceProviderEnum.ODataV4:
                        return new GatewayODataSelectQueryV4();
                    case GatewayDataSourceProviderEnum.ODataV2:
                        return new GatewayODataSelectQueryV2();
                    default:
                        throw new System.NotImplementedException("Unknown Gateway Data Source integration type: " + gatewaySource.DataSourceProviderIdentifier.GetDisplayName());
                }
            }

            if (dataSource is PritenexApiDataSource pritenexApiDataSource)
            {
                // The source's page-size limit is handed to the query at construction, so the
                // query keeps the value it had at this moment.
                return new PritenexSelectQuery(pritenexApiDataSource.MaxQueryResultsPerPage);
            }

            if (dataSource is EpicorServiceLayerDataSource)
            {
                return new EpicorSelectQuery();
            }
            
            throw new System.NotImplementedException("Unknown data source type: " + dataSource.GetType().FullName);
        }

        public static QuerySyntaxFactory QuerySyntax(this DataSource dataSource)
        {
            // A null or unsupported source fails inside CreateSelectQuery, so this throws the same
            // exceptions.
            return dataSource.CreateSelectQuery().QuerySyntaxFactory;
        }
    }
}
