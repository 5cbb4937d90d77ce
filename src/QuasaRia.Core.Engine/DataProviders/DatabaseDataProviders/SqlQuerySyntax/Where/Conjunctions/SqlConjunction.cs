/*
 * Renders a group of where clauses joined by the Operator string that SqlAnd or SqlOr sets. Each
 * clause is wrapped in its own parentheses, and the group gets outer parentheses only when it
 * holds more than one clause.
 */
using System.Text;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Conjunctions
{
    public abstract class SqlConjunction : Conjunction
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder result = new StringBuilder();

            //This clause is conjunction that represents a bracket surrounded ... AND or OR encapsulated WHERE statement, 
            var whereClauseCount = clauses.Count;

            if (whereClauseCount > 0)
            {
                // With Operator AND, one clause a gives (a), two clauses give ((a) AND (b)), and
                // no clauses give an empty string.
                var requiresBrackets = whereClauseCount > 1;
                if (requiresBrackets)
                    result.Append("(");

                var delimiter = string.Empty;
                foreach (var clause in clauses)
                {
                    result.Append(delimiter);

                    result.Append("(");
                    result.Append(clause.ToQuery(dataSource, parameterCollection));
                    result.Append(")");

                    delimiter = string.Format(" {0} ", Operator);
                }

                if (requiresBrackets)
                    result.Append(")");
            }

            return result.ToString();
        }
    }
}
