/*
 * Renders a join against a nested query: the join keyword, the subquery in parentheses, AS with
 * the target's alias quoted by the data source, then ON and the conditions joined by AND.
 */
using System.Text;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins
{
    public class SqlSubQueryJoin : SubQueryJoin
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            this.VerifyHasWhereClause();
            // The subquery is required because its text forms the joined table; of To, only the
            // alias is used, not To's own query text.
            this.SubQuery.RequiresNotNull("SubQuery");

            StringBuilder result = new StringBuilder();
            result.Append(this.JoinType.ToSql());
            result.AppendFormat(" ({0}) ", this.SubQuery.ToQuery(dataSource, parameterCollection));
            result.AppendFormat("AS {0} ON ", dataSource.DataSourceProperties.FormatIdentifier(this.To.Alias));

            string delimiter = string.Empty;
            foreach (var whereClause in this.On)
            {
                result.AppendFormat("{0} {1}", delimiter, whereClause.ToQuery(dataSource, parameterCollection));
                delimiter = " AND ";
            }

            return result.ToString();
        }

    }
}
