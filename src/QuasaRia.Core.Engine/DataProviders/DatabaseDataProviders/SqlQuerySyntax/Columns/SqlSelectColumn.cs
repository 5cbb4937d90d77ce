/*
 * Renders a plain select-list column, optionally followed by an alias. ToQuery asks the column for
 * its dialect-specific expression, passes that expression through the date-only adjustment, and
 * then appends the alias. ToString builds the same shape from the base text and does not consult a
 * data source.
 */
using System.Text;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Columns
{
    public class SqlSelectColumn : SelectColumn
    {
        public SqlSelectColumn(Column column, string alias)
            : base(column, alias)
        {
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            // Blank or whitespace aliases are left out, so no empty "AS" is emitted.
            if (!string.IsNullOrWhiteSpace(Alias))
            {
                sb.AppendFormat(" AS {0}", Alias);
            }

            return sb.ToString();
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder sb = new StringBuilder();

            string columnQuery = dataColumn.ToQuery(dataSource, parameterCollection);
            // The date-only rewrite works on the rendered expression, before the alias is
            // attached.
            columnQuery = ApplyDateOnlySyntax(columnQuery, dataSource);

            sb.Append(columnQuery);

            // With alias "c0" and expression e, the result is "e AS c0".
            if (!string.IsNullOrWhiteSpace(Alias))
            {
                sb.AppendFormat(" AS {0}", Alias);
            }

            return sb.ToString();
        }
    }
}
