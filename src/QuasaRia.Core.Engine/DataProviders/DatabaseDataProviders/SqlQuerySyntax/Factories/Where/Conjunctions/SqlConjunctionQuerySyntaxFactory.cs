/*
 * Creates SQL conjunction objects: And and Or return new SqlAnd and SqlOr instances, which differ
 * only in the operator string that SqlConjunction places between the grouped clauses.
 */
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Conjunctions
{
    public class SqlConjunctionQuerySyntaxFactory : ConjunctionQuerySyntaxFactory
    {
        public override Conjunction And()
        {
            return new SqlAnd();
        }

        public override Conjunction Or()
        {
            return new SqlOr();
        }
    }
}
