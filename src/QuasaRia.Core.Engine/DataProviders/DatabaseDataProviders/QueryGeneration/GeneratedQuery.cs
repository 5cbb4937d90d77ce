/*
 * Holds one generated query's identifier, SQL text, parameters and query properties. The provider
 * runs Query with Parameters and labels its log and debug output with QueryIdentifier.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration
{
    public class GeneratedQuery
    {
        public string Query { get; private set; }
        public string QueryIdentifier { get; private set; }
        public QueryParameterCollection Parameters { get; private set; }
        internal QueryProperties QueryProperties { get; private set; }

        public GeneratedQuery(string queryIdentifier, string query, QueryParameterCollection parameters, QueryProperties queryProperties)
        {
            // The identifier and query text must be non-empty and the parameters non-null.
            // queryProperties is not checked.
            Contract.RequiresNotNullOrEmpty(queryIdentifier, "queryIdentifier");
            Contract.RequiresNotNullOrEmpty(query, "query");
            Contract.RequiresNotNull(parameters, "parameters");

            this.QueryIdentifier = queryIdentifier;

            this.Query = query;
            this.Parameters = parameters;
            this.QueryProperties = queryProperties;
        }
    }
}
