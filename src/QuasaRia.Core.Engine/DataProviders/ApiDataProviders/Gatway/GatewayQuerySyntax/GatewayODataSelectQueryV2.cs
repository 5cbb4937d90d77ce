/*
 * Builds OData V2 filter text for a gateway select query. Clause turns a multi-value where
 * condition into a filter: bool columns go through the base class's ComparisonPerValue with a
 * Yes/No-to-literal mapping, while other columns become a bracketed chain of "eq" tests joined by
 * "or", wrapped in not(...) for NotIn. FormatVariant writes each value as a V2 literal and is also
 * used for bool values that are neither Yes nor No. ColumnIDPrefix puts the join navigation in
 * front of columns that belong to joined tables, using the base class's joins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax
{
    public class GatewayODataSelectQueryV2 : GatewayODataSelectQuery
    {
        /// <summary>
        /// OData V2 QuerySyntaxFactory
        /// </summary>
        public override QuerySyntaxFactory QuerySyntaxFactory
        {
            // A new factory instance is returned on every read of the property.
            get { return new GatewayODataQuerySyntaxFactoryV2(); }
        }

        public GatewayODataSelectQueryV2() : base()
        {
        }

        /// <summary>
        /// Returns an empty string when no values are selected. It throws for calculated columns.
        /// </summary>
        protected override string Clause(SqlOnMultipleValues onMultipleValues, Column column, string columnNamePrefix)
        {
            string oDataWhereCondition = string.Empty;

            // check if there is any selected member
            if (onMultipleValues.Values.Any())
            {
                // ignore Calculated Columns
                if (!(column is CalculatedColumn))
                {
                    if (column.DataSourceDataType == typeof(bool))
                    {
                        var equalityComparisonType = WhereOperator.Equal;

                        // NotIn flips each bool test to "ne", and the helper then joins those
                        // tests with "and".
                        if (onMultipleValues.Operation == WhereOperator.NotIn)
                            equalityComparisonType = WhereOperator.NotEqual;


                        // Each selected value gives one comparison: In joins "eq" tests with "or",
                        // NotIn joins "ne" tests with "and".
                        // Turns Yes/No member codes into OData literals, e.g. "Active eq 'Yes'"
                        // becomes "Active eq true". Only the value is converted, not the column name.
                        oDataWhereCondition = ComparisonPerValue(onMultipleValues, columnNamePrefix, equalityComparisonType,
                                              value => value.ToString() == "Yes" ? "true" : value.ToString() == "No" ? "false" : FormatVariant(value));


                    }
                    else
                    {

                        StringBuilder filter = new StringBuilder();
                        filter.Append("(");

                        // Each clause keeps its trailing " or ", so the clauses are later joined
                        // with no separator.
                        UniqueList<string> uniqueClauses = new UniqueList<string>();

                        foreach (var memberValue in onMultipleValues.Values)
                        {
                            // e.g. (City eq ‘London’ or City eq ‘Berlin’
                            uniqueClauses.Add(columnNamePrefix + onMultipleValues.Column.ColumnName + " eq " + FormatVariant(memberValue.CodeValue) + " or ");
                        }

                        // With Values London and Berlin, the joined text is "City eq 'London' or
                        // City eq 'Berlin' or ". Cutting four characters leaves "(City eq 'London'
                        // or City eq 'Berlin'". Values is never empty here, so at least one clause
                        // exists to cut from.
                        filter.Append(string.Join("", uniqueClauses));
                        // remove last ("or ")
                        filter.Remove(filter.Length - 4, 4);

                        filter.Append(")");

                        oDataWhereCondition = filter.ToString();

                        if (onMultipleValues.Operation == WhereOperator.NotIn)
                        {
                            // The whole chain is negated at once. With the values above, the
                            // result is not((City eq 'London' or City eq 'Berlin')).
                            oDataWhereCondition = "not(" + oDataWhereCondition + ")";
                        }

                    }

                }
                else
                {
                    // The exception uses the base class's gatewayDataSource name.
                    throw new FeatureNotSupportedInDataSourceException("Gateway API: Unsupported where clause structure - Calculated Expression = x", gatewayDataSource.Name);
                }
            } //None- No where
            return oDataWhereCondition;
        }

        protected override string FormatVariant(Variant variant)
        {
            string formattedVariant = string.Empty;

            switch (variant.DataType)
            {
                case VariantType.DateTime:
                    // The value is written in 24-hour time with seconds, in the invariant culture,
                    // and fractional seconds are dropped.
                    formattedVariant = "datetime'" + variant.GetValueAsDateTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "'";
                    break;
                case VariantType.Guid:
                    formattedVariant = "guid'" + variant.ToString() + "'";
                    break;
                case VariantType.Integer:
                case VariantType.Decimal:
                case VariantType.Double:
                    // Numbers are unquoted, with a dot for the decimal point, e.g. Amount gt 1.5.
                    formattedVariant = Convert.ToString(variant.Value(), CultureInfo.InvariantCulture);
                    break;
                default:
                    // Strings and other types are quoted, and embedded quotes are doubled, e.g.
                    // it's becomes 'it''s'. A null ToString gives ''.
                    formattedVariant = "'" + (variant.ToString() ?? string.Empty).Replace("'", "''") + "'";
                    break;
            }

            return formattedVariant;
        }

        #region Abstract methods

        protected override string ColumnIDPrefix(Column column)
        {
            string prefix = string.Empty;

            // Columns of the query's main table are used without a prefix.
            if (!column.Table.MainTableInQuery)
            {
                // The prefix comes from the first join whose target is the column's table. A
                // navigation named Customer gives "Customer/", so the column is addressed as
                // Customer/Name.
                prefix = ((ODataSqlJoin)joins.FirstOrDefault(j => j.To == column.Table)).Navigation + "/";
            }

            return prefix;
        }
        #endregion
    }
}
