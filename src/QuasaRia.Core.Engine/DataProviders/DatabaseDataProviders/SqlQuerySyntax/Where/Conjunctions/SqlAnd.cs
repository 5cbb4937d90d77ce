/*
 * SQL conjunction that joins its grouped clauses with AND.
 */
namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Conjunctions
{
    public class SqlAnd : SqlConjunction
    {
        public SqlAnd()
        {
            Operator = "AND";
        }
    }
}
