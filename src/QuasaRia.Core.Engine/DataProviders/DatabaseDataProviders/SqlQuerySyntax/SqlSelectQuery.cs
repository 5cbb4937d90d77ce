/*
 * Turns the select query's collected columns, joins, where clauses, grouping and ordering into one
 * SQL SELECT statement. The lists and the distinct flag come from the base class and are filled
 * before ToQuery runs. ToQuery walks them in the fixed SQL clause order and lets each item render
 * itself against the same data source and parameter collection, so parameters are added in the
 * order their text appears. AddSelectColumn feeds the select list and sets the FROM table on first
 * use.
 */
using System.Linq;
using System.Text;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax
{
    /// <summary>
    /// Provides basic SQL SELECT query functionality
    /// </summary>
    public class SqlSelectQuery : SelectQuery
    {
        /// <summary>
        /// Each read creates a new SqlQuerySyntaxFactory, so callers never share factory state
        /// through this property.
        /// </summary>
        public override QuerySyntaxFactory QuerySyntaxFactory
        {
            get
            {
                return new SqlQuerySyntaxFactory();
            }
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder query = new StringBuilder();

            // With no select columns the method returns an empty string; FROM, the joins and every
            // other clause are rendered only inside this branch.
            if (this.HasSelectColumns)
            {
                query.Append("SELECT ");

                if (distinct)
                {
                    query.Append("DISTINCT ");
                }

                var delimiter = string.Empty;
                foreach (SelectColumn column in this.selectColumns)
                {
                    query.AppendFormat("{0}{1}", delimiter, column.ToQuery(dataSource, parameterCollection));
                    delimiter = ", ";
                }

                // FromTable is dereferenced here, so it must be set whenever select columns exist.
                query.AppendFormat(" FROM {0}", this.FromTable.ToQuery(dataSource, parameterCollection));

                // Append the joins
                foreach (Join join in this.joins)
                {
                    query.AppendFormat(" {0}", join.ToQuery(dataSource, parameterCollection));
                }

                // Append the where clauses
                if (this.whereClauses.Any())
                {
                    query.Append(" WHERE");

                    delimiter = string.Empty;
                    foreach (var whereClause in this.whereClauses)
                    {
                        // Clauses are joined with AND: two clauses a and b give " WHERE a AND b".
                        query.AppendFormat(" {0}{1}", delimiter, whereClause.ToQuery(dataSource, parameterCollection));
                        delimiter = "AND ";
                    }
                }

                // Append group by
                var constantCalcColumns = this.groupByColumns.OfType<CalculatedColumn>().Where(c => c.IsConstant(dataSource));
                // Calculated columns that are constant for this data source are left out of GROUP
                // BY; if every group-by column is constant, no GROUP BY is written at all.
                var groupByColumnsThatAreNotConstant = this.groupByColumns.Except(constantCalcColumns);
                if (groupByColumnsThatAreNotConstant.Any())
                {
                    query.Append(" GROUP BY ");

                    delimiter = string.Empty;
                    foreach (var groupByColumn in groupByColumnsThatAreNotConstant)
                    {
                        query.AppendFormat("{0}{1}", delimiter, groupByColumn.ToQuery(dataSource, parameterCollection));
                        delimiter = ", ";
                    }
                }

                // Append order by
                if (this.orderByColumns.Any())
                {
                    query.Append(" ORDER BY ");

                    delimiter = string.Empty;
                    foreach (var orderByColumn in this.orderByColumns)
                    {
                        query.AppendFormat("{0}{1}", delimiter, orderByColumn.ToQuery(dataSource, parameterCollection));
                        delimiter = ", ";
                    }
                }
            }

            return query.ToString();
        }
        
        /// <summary>
        /// The first table passed becomes FromTable; later calls add columns without changing it.
        /// </summary>
        private void AddSelectColumn(Entity table, SelectColumn column)
        {
            this.selectColumns.Add(column);
            if (this.FromTable == null)
            {
                this.FromTable = table;
            }
        }
    }
}
