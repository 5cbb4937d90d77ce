/*
 * SQL conjunction that joins its grouped clauses with OR.
 */
namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Conjunctions
{
    public class SqlOr : SqlConjunction
    {
        public SqlOr()
        {
            Operator = "OR";
        }
    }
}
