using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using System;
using System.Globalization;
using System.Linq;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax
{
    /// <summary>
    /// Builds OData V4 filter text for the gateway API. Columns get no path prefix in this version.
    /// </summary>
    public class GatewayODataSelectQueryV4 : GatewayODataSelectQuery
    {
        /// <summary>
        /// OData V4 QuerySyntaxFactory
        /// </summary>
        public override QuerySyntaxFactory QuerySyntaxFactory
        {
            get { return new GatewayODataQuerySyntaxFactoryV4(); }
        }

        public GatewayODataSelectQueryV4() : base()
        {
        }

        /// <summary>
        /// Returns an empty string when no values are selected, so no filter is applied; calculated
        /// columns throw instead.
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

                        if (onMultipleValues.Operation == WhereOperator.NotIn)
                            equalityComparisonType = WhereOperator.NotEqual;


                        // The bool value is written unquoted, so the Yes/No replace below gives a
                        // plain literal, e.g. "Active eq true".
                        // The replace runs on each value only, not on the column name.
                        oDataWhereCondition = ComparisonPerValue(onMultipleValues, columnNamePrefix, equalityComparisonType,
                                              value => (value.ToString() ?? string.Empty).Replace("Yes", "true").Replace("No", "false"));


                    }
                    else
                    {
                        // it will generate something like: "City in ('London','Berlin')", or "Qty in (1,2.5)"
                        // for numbers, which are left unquoted.
                        oDataWhereCondition = columnNamePrefix + onMultipleValues.Column.ColumnName + " in (" + string.Join(",", onMultipleValues.Values.Select(v => v.CodeValue.IsNumberType ? Convert.ToString(v.CodeValue.Value(), CultureInfo.InvariantCulture) : string.Format("'{0}'", (v.CodeValue.ToString() ?? string.Empty).Replace("'", "''")))) + ")";

                        if (onMultipleValues.Operation == WhereOperator.NotIn)
                        {
                            // Exclusion negates the whole list, e.g. "not(City in
                            // ('London','Berlin'))".
                            oDataWhereCondition = "not(" + oDataWhereCondition + ")";
                        }
                    }

                }
                else
                {
                    throw new FeatureNotSupportedInDataSourceException("Gateway API: Unsupported where clause structure - Calculated Expression = x", gatewayDataSource.Name);
                }

            } //None- No where

            return oDataWhereCondition;
        }

        #region Abstract methods

        protected override string ColumnIDPrefix(Column column)
        {
            // Returns no prefix, so related-table columns are written by bare name.
            return string.Empty;
        }
        #endregion
    }
}
