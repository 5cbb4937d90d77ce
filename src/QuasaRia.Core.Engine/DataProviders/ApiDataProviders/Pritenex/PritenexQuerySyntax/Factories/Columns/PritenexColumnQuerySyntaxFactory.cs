/*
 * Builds the column parts of a Pritenex query. The factory methods return Pritenex select and
 * aggregated columns. AddColumnToQuery adds a label column and groups by it, while
 * AddAggregatedColumnToQuery adds a measure with its set function. Each alias comes from the
 * column's result path. It is stored in queryProperties.Aliases under the attribute or measure
 * member, and the matching label or value count goes up by one.
 */
using System;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api;
using QuasaRia.Core.Data.Columns.Api.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Columns;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Columns
{
    /// <summary>
    /// Adds label and measure columns to a Pritenex query and names each result column after the
    /// path it comes back under, so results can be read back by alias.
    /// </summary>
    public class PritenexColumnQuerySyntaxFactory : ColumnQuerySyntaxFactory
    {
        #region Overrides of ColumnQuerySyntaxFactory

        /// <inheritdoc />
        public override SelectColumn SelectColumn(Column column, string alias) => new PritenexSelectColumn(column, alias);

        /// <inheritdoc />
        public override SelectColumn AggregatedColumn(Column column, string alias, SetFunction setFunction) =>
            new PritenexAggregatedColumn(column, alias, setFunction);
        /// <inheritdoc />
        public override void AddColumnToQuery(SelectQuery query,
            Column column,
            QueryProperties queryProperties,
            ColumnAttributeDimension attribute,
            bool isSchemaQuery)
        {
            var alias = GenerateLabelColumnAlias(column);

            query.Select(column, alias);
            query.GroupBy(column); // Must group by since selecting a FullExpression column that is agregated

            // The alias is keyed by attribute so that result rows can be matched back to it.
            // Assigning by index means a second column for the same attribute replaces the first
            // alias, while the count still goes up.
            queryProperties.Aliases[attribute] = alias;
            queryProperties.LabelColumnCount++;
        }

        /// <inheritdoc />
        public override void AddAggregatedColumnToQuery(
            SelectQuery query,
            Measure measure,
            MeasureMember measureMember,
            Column column,
            SetFunction setFunction,
            QueryProperties queryProperties)
        {
            // Throws before anything is added to the query if the set function or column type is
            // not supported.
            var alias = GenerateMeasureAlias(measure, column, setFunction);

            query.Select(column, alias, setFunction);

            queryProperties.Aliases[measureMember] = alias;
            queryProperties.ValueColumnCount++;
        }
        /// <summary>
        /// Only Sum and Count are supported. The alias is the result path plus the function name,
        /// so a currency field with path Price summed gives "Price.CurrencyBigDecimalValue_sum".
        /// </summary>
        private string GenerateMeasureAlias(Measure measure, Column column, SetFunction setFunction)
        {
            var alias = string.Empty;

            switch (setFunction)
            {
                case SetFunction.Sum:
                    alias = "sum";
                    break;
                case SetFunction.Count:
                    alias = "count";
                    break;
                default:
                    throw new NotImplementedException($"Measure Alias for {setFunction}");
            }

            var resultPath = PritenexColumnQuerySyntaxFactory.GetResultPathForColumn(column);
            // GetResultPathForColumn already throws for unsupported column types, so this check
            // only catches a null or blank path.
            if (string.IsNullOrWhiteSpace(resultPath))
            {
                throw new FeatureNotSupportedInPritenexException($"GenerateMeasureAlias: Measure - '{measure.Name}', type: '{column.GetType().FullName}'");
            }

            return $"{resultPath}_{alias}";
        }

        /// <summary>
        /// Columns from a table other than the main one get that table's alias as a prefix. For
        /// example, table alias "c" and path "Name" give "c_Name", which keeps same-named paths
        /// from different tables apart.
        /// </summary>
        private string GenerateLabelColumnAlias(Column column)
        {
            var labelColumnName = string.Empty;

            if (!column.Table.MainTableInQuery)
            {
                labelColumnName += $"{column.Table.Alias}_";
            }

            var resultPath = PritenexColumnQuerySyntaxFactory.GetResultPathForColumn(column);
            if (string.IsNullOrWhiteSpace(resultPath))
            {
                throw new FeatureNotSupportedInPritenexException($"GenerateLabelColumnAlias: Column - '{column?.Table?.Name}.{column.ColumnName}', type: '{column.GetType().FullName}'");
            }

            labelColumnName += resultPath;
            
            return labelColumnName;
        }

        /// <summary>
        /// The currency check runs first, so a column matching both types gets the
        /// CurrencyBigDecimalValue suffix. For example, path "Price" becomes
        /// "Price.CurrencyBigDecimalValue".
        /// </summary>
        private static string GetResultPathForColumn(Column column)
        {
            string retPath;
            if (column is PritenexCurrencyField ncf)
            {
                retPath = $"{ncf.ResultPath}.CurrencyBigDecimalValue";
            }
            else if (column is ApiEntityField af)
            {
                retPath = af.ResultPath;
            }
            else
            {
                // Any other column type cannot be mapped to a result path, so query generation
                // stops here.
                throw new InvalidOperationException($"Pritenex query generation expected a PritenexCurrencyField or ApiEntityField but got passed a {column.GetType().FullName} for column {column.Table?.Name}.{column.ColumnName}.");
            }
            return retPath;
        }


        #endregion
    }
}
