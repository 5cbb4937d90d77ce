/*
 * Renders a list of filter clauses as { "$op" : [ ... ] }, where op is the subclass's Operator. A
 * single clause is returned as it stands, without the wrapper, and no clauses give an empty
 * string.
 */
using System;
using System.Linq;
using System.Text;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Conjunctions
{
    public abstract class PritenexConjunction : Conjunction
    {
        public override String ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder result = new StringBuilder();

            var clauseCount = this.clauses.Count;

            if (clauseCount == 1)
            {
                return this.clauses[0].ToQuery(dataSource, parameterCollection);
            }
            else if (clauseCount > 1)
            {
                result.Append("{ \"$" + this.Operator + "\" : [");

                string prefix = string.Empty;
                foreach (var whereClause in this.clauses)
                {
                    var clauseString = whereClause.ToQuery(dataSource, parameterCollection);
                    // Clauses that render as empty are skipped so no stray commas appear. The
                    // wrapper is still written even when every clause is skipped, which gives {
                    // "$and" : [ ]}.
                    if (!string.IsNullOrEmpty(clauseString))
                    {
                        result.Append(prefix);
                        result.Append(clauseString);
                        prefix = ", ";
                    }
                }
                result.Append(" ]}");
            }

            return result.ToString();
        }
    }
}
