/*
 * Renders a select query as a JSON-style request body for the Pritenex aggregate API. ToQuery
 * writes nwFields (aggregated columns first, then the rest), then nwTable, then the optional
 * nwGroupBy, nwSort and nwFilter, and finally nwPaging. Each column and clause renders itself
 * through its own ToQuery, using the same data source and parameter collection. The page size
 * comes from the constructor, or from application settings when that value is zero. The paging
 * offset is written as the literal token "||offset||" rather than as a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api.Pritenex;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Settings;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax
{
    public class PritenexSelectQuery : SelectQuery
    {
        /// <summary>
        /// Fallback used when the "MaxQueryResultsPerPage" setting is absent.
        /// </summary>
        public const int DefaultMaxQueryResultsPerPage = 10000;

        private int maxQueryResultsPerPage;

        /// <summary>
        /// Each read builds a new factory that carries the resolved page size, so the first read
        /// can trigger the settings lookup.
        /// </summary>
        public override QuerySyntaxFactory QuerySyntaxFactory
        {
            get
            {
                return new PritenexQuerySyntaxFactory(MaxQueryResultsPerPage);
            }
        }

        public int MaxQueryResultsPerPage
        {
            get
            {
                // Zero means not set. The first read fetches the setting through the IoC container
                // and caches it in the field, so later reads skip the lookup. Negative values are
                // not replaced.
                if (maxQueryResultsPerPage == 0)
                {
                    var settings = IocContainer.Instance.Get<IAppSettings>();
                    maxQueryResultsPerPage = settings.Get("MaxQueryResultsPerPage", DefaultMaxQueryResultsPerPage);
                }

                return maxQueryResultsPerPage;
            }
        }

        public PritenexSelectQuery(int maxQueryResultsPerPage)
        {
            this.maxQueryResultsPerPage = maxQueryResultsPerPage;
        }

        /// <summary>
        /// Returns an empty string when there are no select columns. Example: one aggregated column
        /// rendered as "a" and one other column rendered as "b", from table T, with no grouping,
        /// sorting or filters, gives nwFields "a, b", then nwTable "T", then nwPaging with limit
        /// 10000, each on its own line.
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            var result = new StringBuilder();

            if (HasSelectColumns)
            {
                var commaSpaceConstant = ", ";
                string tableName = null;

                // Calculated columns are rejected before any text is written.
                if (selectColumns.OfType<CalculatedColumn>().Any())
                {
                    throw new FeatureNotSupportedInPritenexException("Catalog Calculated Columns");
                }

                result.Append("{");
                result.Append(Environment.NewLine);

                var selectPostfix = string.Empty;

                var aggregatedColumns = selectColumns.OfType<AggregatedColumn>();
                result.Append("\t\"nwFields\": \"");
                if (aggregatedColumns.Any())
                {
                    // The first aggregated column names the fact table, and every aggregated
                    // column must share that table. The name becomes nwTable unless FromTable
                    // overrides it. If there are no aggregated columns and no FromTable, nwTable
                    // renders as an empty string.
                    tableName = aggregatedColumns.ElementAt(0).Table.Name;
                    if (!aggregatedColumns.All(c => c.Table.Name == tableName))
                    {
                        throw new FeatureNotSupportedInPritenexException("Aggregated columns from multiple fact tables.");
                    }

                    // selectPostfix is still empty at this point, so the first field gets no
                    // leading separator.
                    result.Append(selectPostfix);
                    AppendColumns(dataSource, parameterCollection, result, commaSpaceConstant, aggregatedColumns);

                    selectPostfix = commaSpaceConstant;
                }

                // Enumerable.Except also removes duplicates, so a repeated non-aggregated column
                // is written only once.
                var nonAggregatedColumns = selectColumns.Except(aggregatedColumns);
                if (nonAggregatedColumns.Any())
                {
                    // Holds ", " when aggregated columns were written, which separates the two
                    // groups inside the same nwFields string.
                    result.Append(selectPostfix);
                    AppendColumns(dataSource, parameterCollection, result, commaSpaceConstant, nonAggregatedColumns);

                    selectPostfix = commaSpaceConstant + Environment.NewLine;
                }

                result.Append("\"");
                // The separator before nwTable is ", " plus a newline when non-aggregated columns
                // were written. It is a bare ", " when only aggregated columns were written, so
                // nwTable then stays on the same line.
                result.Append(selectPostfix);

                if (FromTable != null)
                {
                    tableName = FromTable.Name;
                }

                result.AppendFormat("\t\"nwTable\" : \"{0}\"", tableName);

                // From this point on, every optional section starts with a comma and a new line.
                selectPostfix = commaSpaceConstant + Environment.NewLine;

                //Optional GroupBy 
                if (groupByColumns.Any())
                {
                    result.Append(selectPostfix);
                    result.Append("\t\"nwGroupBy\": \"");
                    AppendColumns(dataSource, parameterCollection, result, commaSpaceConstant, this.groupByColumns);
                    result.Append("\"");
                }

                //Optional OrderBy
                if (orderByColumns.Any())
                {
                    result.Append(selectPostfix);
                    result.Append("\t\"nwSort\": \"");
                    AppendColumns(dataSource, parameterCollection, result, commaSpaceConstant, this.orderByColumns);
                    result.Append("\"");
                }
                else if (groupByColumns.Any())
                {
                    result.Append(selectPostfix);
                    result.Append("\t\"nwSort\": \"");
                    AppendColumns(dataSource, parameterCollection, result, commaSpaceConstant, this.groupByColumns);
                    result.Append("\"");
                }

                //Optional Where
                if (whereClauses.Any())
                {
                    result.Append(selectPostfix);
                    result.Append("\t\"nwFilter\": ");
                    // All filters are wrapped in a single PritenexAnd. With only one filter, the
                    // conjunction renders that filter on its own, without a "$and" wrapper.
                    var conjunction = new PritenexAnd();
                    foreach (var whereClause in whereClauses)
                    {
                        conjunction.Where(whereClause);
                    }

                    result.Append(conjunction.ToQuery(dataSource, parameterCollection));
                }


                result.Append(selectPostfix);
                result.Append("\t\"nwPaging\": { \"limit\": ");
                // With the default settings this gives "limit": 10000. The offset stays as the
                // "||offset||" token, which is not a number.
                result.Append(this.MaxQueryResultsPerPage);
                result.Append(", \"offset\": ");
                result.Append("||offset||");
                result.Append(" }");

                result.Append(Environment.NewLine);
                result.Append("}");
            }

            return result.ToString();
        }


        /// <summary>
        /// Joins the rendered columns with the given separator, with none before the first; an
        /// empty sequence appends nothing.
        /// </summary>
        private static void AppendColumns(DataSource dataSource, QueryParameterCollection parameterCollection, StringBuilder result, string commaSpaceConstant, IEnumerable<IQueryableObject> columns)
        {
            string postfix = "";
            foreach (var column in columns)
            {
                result.Append(postfix);
                result.Append(column.ToQuery(dataSource, parameterCollection));
                postfix = commaSpaceConstant;
            }
        }

    }
}
