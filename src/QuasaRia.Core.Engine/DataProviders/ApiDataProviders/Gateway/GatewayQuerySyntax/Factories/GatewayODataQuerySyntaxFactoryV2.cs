/*
 * Supplies the query-syntax parts for gateway OData version 2 requests by reusing the SQL syntax
 * factory, but with the gateway join factory and the version 2 select query.
 */
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SqlQuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Factories
{
    public class GatewayODataQuerySyntaxFactoryV2 : SqlQuerySyntaxFactory
    {
        #region Constructors
        public GatewayODataQuerySyntaxFactoryV2()
        {
            // Replaces the inherited join factory so that plain joins built through this factory
            // can carry navigation and parameter data.
            this.Joins = new GatewayODataJoinQuerySyntaxFactory();
        }
        #endregion

        #region Methods
        public override SelectQuery SelectQuery()
        {
            return new GatewayODataSelectQueryV2();
        }
        #endregion
    }
}
