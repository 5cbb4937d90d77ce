using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Blanks
{
    public class SqlIsNotBlank : SqlIsBlank
    {
        public SqlIsNotBlank(Column column)
            : base(column)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string query = base.ToQuery(dataSource, parameterCollection);

            // Make sure that the query is not null or whitespace before negating
            if (!string.IsNullOrWhiteSpace(query))
            {
                // This is a test for blank column (a test for NULL or "" (empty string) values), negate the result if its IsNotBlank
                query = "NOT (" + query + ")";
            }

            return query;
        }
    }
}
