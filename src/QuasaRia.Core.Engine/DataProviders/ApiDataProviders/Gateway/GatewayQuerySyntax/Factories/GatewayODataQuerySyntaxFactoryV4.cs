/*
 * Same shape as the version 2 factory and differing only in the select query it hands out: joins
 * still come from the gateway join factory, while selects are version 4.
 */
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SqlQuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Factories
{
    public class GatewayODataQuerySyntaxFactoryV4 : SqlQuerySyntaxFactory
    {
        #region Constructors
        public GatewayODataQuerySyntaxFactoryV4()
        {
            this.Joins = new GatewayODataJoinQuerySyntaxFactory();
        }
        #endregion

        #region Methods
        public override SelectQuery SelectQuery()
        {
            // A new select query is created on every call, so no two callers share one.
            return new GatewayODataSelectQueryV4();
        }
        #endregion
    }
}
