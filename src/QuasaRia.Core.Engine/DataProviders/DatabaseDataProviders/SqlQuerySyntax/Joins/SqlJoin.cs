/*
 * Renders a join as SQL text: the join keyword from JoinType.ToSql, the target table, ON, and then
 * the join's conditions joined by AND.
 */
using System.Text;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins
{
    public class SqlJoin : Join
    {
        public SqlJoin()
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // Runs the inherited where-clause check before any text is built or any parameters are
            // added.
            this.VerifyHasWhereClause();

            StringBuilder result = new StringBuilder();
            result.Append(this.JoinType.ToSql());
            // NOTE: To table already contains the alias
            result.AppendFormat(" {0} ON ", this.To.ToQuery(dataSource, parameterCollection));

            this.AddWhereClause(dataSource, parameterCollection, result);

            return result.ToString();
        }

        /// <summary>
        /// Appends each On clause in order, the first preceded by a single space and each later one
        /// by AND; with no clauses nothing is appended after ON. It is protected so derived joins
        /// can reuse it.
        /// </summary>
        protected void AddWhereClause(DataSource dataSource, QueryParameterCollection parameterCollection, StringBuilder result)
        {
            string delimiter = string.Empty;
            foreach (var whereClause in On)
            {
                result.AppendFormat("{0} {1}", delimiter, whereClause.ToQuery(dataSource, parameterCollection));
                delimiter = " AND ";
            }
        }
    }
}
