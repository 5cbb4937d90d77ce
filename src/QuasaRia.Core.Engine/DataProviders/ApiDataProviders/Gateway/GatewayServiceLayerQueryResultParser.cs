/*
 * Turns a gateway service layer JSON reply into a DataTable whose columns come from the given
 * column list. ParseResult reads the reply as a top-level array of objects and makes one row per
 * object. ExtractResultsArray reads the array under a value property instead, and
 * ExtractPagingInfo supplies no paging info.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Newtonsoft.Json.Linq;

using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway
{
    public class GatewayServiceLayerQueryResultParser : ApiQueryResultParser
    {
        #region Methods

        public override ApiQueryResult ParseResult(IEnumerable<Column> columns, string jsonQueryResult)
        {
            ApiQueryResult queryResult = new ApiQueryResult();

            queryResult.Table = CreateDataTable(columns);

            // An empty or whitespace reply yields an empty table that still has all its columns.
            if (!String.IsNullOrWhiteSpace(jsonQueryResult))
            {
                JArray rows = JArray.Parse(jsonQueryResult);

                // Each array element is cast to JObject, so a reply that holds bare values throws
                // here.
                foreach (JObject row in rows)
                {
                    DataRow dr = queryResult.Table.NewRow();

                    foreach (DataColumn column in queryResult.Table.Columns)
                    {
                        string columnName = column.ColumnName;
                        JToken jTokenValue = row[columnName];

                        // check for null values
                        if (jTokenValue != null && jTokenValue.Type != JTokenType.Null)
                        {
                            // Properties missing from the row or holding JSON null leave the cell
                            // as DBNull; any other value is converted to the column's type, for
                            // example a JSON 12 into an Int32 column.
                            dr[columnName] = Convert.ChangeType(jTokenValue, column.DataType);
                        }
                    }

                    queryResult.Table.Rows.Add(dr);
                }
            }

            return queryResult;
        }

        protected override JArray ExtractResultsArray(JObject jsonQueryResult)
        {
            return (JArray)jsonQueryResult?["value"];
        }

        protected override ApiPagingInfo ExtractPagingInfo(JObject jsonQueryResult)
        {
            return null;
        }

        #endregion
    }
}
