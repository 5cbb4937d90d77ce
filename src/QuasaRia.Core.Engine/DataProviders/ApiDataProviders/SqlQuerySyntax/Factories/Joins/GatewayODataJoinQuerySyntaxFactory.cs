/*
 * Builds the join objects for gateway OData queries: plain joins become ODataSqlJoin so they can
 * carry navigation and parameter data, while subquery joins stay the standard SQL kind.
 */
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SqlQuerySyntax.Factories.Joins
{
    public class GatewayODataJoinQuerySyntaxFactory : SqlJoinQuerySyntaxFactory
    {
        public override Join Join()
        {
            return new ODataSqlJoin();
        }

        public override SubQueryJoin SubQueryJoin()
        {
            return new SqlSubQueryJoin();
        }
    }
}
