/*
 * Hands the generic query generator SQL-specific join objects, creating a new plain join or
 * subquery join on each call.
 */
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Joins
{
    public class SqlJoinQuerySyntaxFactory : JoinQuerySyntaxFactory
    {
        public override QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins.Join Join()
        {
            return new SqlJoin();
        }

        public override SubQueryJoin SubQueryJoin()
        {
            return new SqlSubQueryJoin();
        }
    }
}
