/*
 * Converts a JSON API response into a DataTable typed from the query's column aliases, plus paging
 * info. Subclasses only locate the records array and the paging data in the root object. This
 * class builds the columns from the GeneratedQuery aliases, creates the table and converts each
 * record's values by the column's VariantType. Records are read by alias name and arrays are
 * flattened to text. Boolean, date and datetime values that cannot be parsed are logged and stored
 * as DBNull, while timespans fall back to zero. Format and cast errors from other types are
 * rethrown as QuasaRiaException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders
{
    public abstract class ApiQueryResultParser
    {
        /// <summary>
        /// Builds one Column per alias. ColumnName is the alias, which is also the JSON property
        /// key in each record, and Caption is the element's unique name, used in log messages. The
        /// .NET column type comes from the dimension's DataSourceDataType or from the measure's
        /// VariantType.
        /// </summary>
        public virtual ApiQueryResult ParseResult(
            GeneratedQuery generatedQuery,
            string jsonQueryResult,
            ApiDataSource apiDataSource)
        {
            List<Column> columns = new List<Column>();

            foreach (var queryAlias in generatedQuery.QueryProperties.Aliases)
            {
                string columnName = queryAlias.Key.UniqueName;
                string alias = queryAlias.Value;
                VariantType dataType = GetDataType(queryAlias);
                var dataSourceDataType = typeof(decimal);

                if (queryAlias.Key is Dimension dimension)
                {
                    dataSourceDataType = dimension.DataSourceDataType;
                }
                else if (queryAlias.Key is MeasureMember measureMember)
                {
                    dataSourceDataType = measureMember.VariantType.ToDotNetType();
                }

                var column = new Column
                {
                    ColumnName = alias,
                    Caption = columnName,
                    VariantType = dataType,
                    DataSourceDataType = dataSourceDataType
                };

                columns.Add(column);
            }

            return ParseResult(columns, jsonQueryResult);
        }

        /// <summary>
        /// Always returns a table with every column, even for an empty or whitespace response;
        /// PagingInfo stays null unless a results array is found, so such a response ends paging.
        /// </summary>
        public virtual ApiQueryResult ParseResult(IEnumerable<Column> columns, string jsonQueryResult)
        {
            var queryProgress = new ApiQueryResult();

            queryProgress.Table = CreateDataTable(columns);

            if (!String.IsNullOrWhiteSpace(jsonQueryResult))
            {
                var jsonTextReader = new JsonTextReader(new StringReader(jsonQueryResult));
                // Dates are read as DateTimeOffset so the date parsers keep the sender's offset,
                // and fractional numbers are read as decimal to avoid binary floating-point
                // rounding.
                jsonTextReader.DateParseHandling = DateParseHandling.DateTimeOffset;
                jsonTextReader.FloatParseHandling = FloatParseHandling.Decimal;

                // The response root must be a JSON object; Newtonsoft throws for any other kind of
                // root.
                var root = JObject.Load(jsonTextReader);

                var queryResults = ExtractResultsArray(root);

                if (queryResults != null)
                {
                    ParseResultsArray(queryResults, queryProgress.Table, columns);
                    queryProgress.PagingInfo = ExtractPagingInfo(root);

                    if (queryProgress.PagingInfo != null)
                    {
                        // Count is set only after parsing and equals the number of records on this
                        // page; ApiPagingInfo compares it with Limit to decide whether to fetch
                        // again.
                        queryProgress.PagingInfo.Count = queryResults.Children().Count();
                    }
                }

            }

            return queryProgress;
        }

        protected abstract JArray ExtractResultsArray(JObject jsonQueryResult);
        protected abstract ApiPagingInfo ExtractPagingInfo(JObject jsonQueryResult);

        /// <summary>
        /// byte[] source columns are created as long columns; every other column keeps its
        /// DataSourceDataType.
        /// </summary>
        protected DataTable CreateDataTable(IEnumerable<Column> columns)
        {
            DataTable result = new DataTable();

            foreach (Column column in columns)
            {
                var dataType = column.DataSourceDataType == typeof(byte[])
                    ? typeof(long)
                    : column.DataSourceDataType;

                var dataColumn = new DataColumn(column.ColumnName, dataType);
                result.Columns.Add(dataColumn);
            }

            return result;
        }

        protected void ParseResultsArray(JArray queryResults,
                                        DataTable result,
                                        IEnumerable<Column> columns)
        {
            // Resolved from the container once per call and used only to log values that cannot be
            // parsed.
            var logger = IocContainer.Instance.Get<IOldLogger>();

            // A null array yields no rows instead of an error.
            foreach (var resultsRow in queryResults?.Children() ?? JEnumerable<JToken>.Empty)
            {
                var row = result.NewRow();

                foreach (var column in columns)
                {
                    var columnAlias = column.ColumnName;
                    // A missing property gives null and becomes DBNull; a JSON null is a JValue
                    // and goes on to the parser for its type.
                    var cellValue = resultsRow[columnAlias];

                    if (cellValue == null)
                    {
                        row[columnAlias] = DBNull.Value;
                        continue;
                    }

                    object resultCell = DBNull.Value;

                    // Array values become one string joined with ", " instead of being converted
                    // by the column type.
                    if (cellValue is JArray cellValueArray)
                    {
                        resultCell = cellValueArray.Children()
                            .Select(c => c?.ToString())
                            .JoinNonNullOrWhitespace(", ");
                    }
                    else
                    {
                        try
                        {
                            var dataType = column.VariantType;
                            var fieldName = column.Caption;

                            // Boolean, Timespan, Date and DateTime have lenient parsers that log
                            // failures; every other type goes through Convert.ChangeType, whose
                            // format and cast errors are rethrown below with the value and the
                            // type.
                            switch (dataType)
                            {
                                case VariantType.Boolean:
                                    resultCell = ParseBoolean(logger, fieldName, cellValue);

                                    break;
                                case VariantType.Timespan:
                                    resultCell = ParseTimespan(logger, fieldName, cellValue);

                                    break;
                                case VariantType.Date:
                                    resultCell = ParseDate(logger, fieldName, cellValue);

                                    break;

                                case VariantType.DateTime:
                                    resultCell = ParseDateTime(logger, fieldName, cellValue);

                                    break;

                                default:
                                    resultCell = ParseOtherDataType(resultsRow, columnAlias, cellValue, dataType);
                                    break;
                            }
                        }
                        catch (FormatException exc)
                        {
                            // Only these two exception types are wrapped; any other exception from
                            // conversion propagates unchanged.
                            throw new QuasaRiaException($"Could not convert query result value '{cellValue}' to datatype '{column.VariantType}'.", exc);
                        }
                        catch (InvalidCastException exc)
                        {
                            throw new QuasaRiaException($"Could not convert query result value '{cellValue}' to datatype '{column.VariantType}'.", exc);
                        }
                    }

                    row[columnAlias] = resultCell;
                }

                result.Rows.Add(row);
            }
        }

        /// <summary>
        /// Accepts a native JSON boolean or text that bool.TryParse accepts, such as "True" or
        /// "false"; anything else, including JSON null, is logged and stored as DBNull.
        /// </summary>
        protected virtual object ParseBoolean(IOldLogger logger, string fieldName, JToken cellValue)
        {
            object resultCell = DBNull.Value;

            if (cellValue is JValue jsonCellValue && jsonCellValue.Value is bool)
            {
                resultCell = (bool) jsonCellValue.Value;
            }
            else if (bool.TryParse(cellValue.ToString(), out var bo))
            {
                resultCell = bo;
            }
            else
            {
                logger.Debug<ApiQueryResultParser>($"Could not convert '{cellValue}' to a Boolean.  Field: {fieldName}", null);
            }

            return resultCell;
        }

        /// <summary>
        /// Numbers count as milliseconds, so 1500 becomes 1.5 seconds; strings go through
        /// TimeSpan.TryParse, so "01:30:00" becomes 90 minutes. Values that fail both, including
        /// JSON null, whose text is empty, are logged and become TimeSpan.Zero rather than DBNull.
        /// </summary>
        protected virtual object ParseTimespan(IOldLogger logger, string fieldName, JToken cellValue)
        {
            object resultCell;

            if (cellValue is JValue jsonCellValue)
            {
                // With decimal float parsing, fractional numbers arrive as decimal and whole
                // numbers as long, so both are read here as milliseconds.
                if (jsonCellValue.Value is double || jsonCellValue.Value is int
                    || jsonCellValue.Value is long || jsonCellValue.Value is decimal)
                {
                    resultCell = TimeSpan.FromMilliseconds(Convert.ToDouble(jsonCellValue.Value));

                    return resultCell;
                }
            }
            if (TimeSpan.TryParse(cellValue.ToString(), out TimeSpan bo))
            {
                resultCell = bo;
            }
            else
            {
                logger.Debug<ApiQueryResultParser>($"Could not convert '{cellValue}' to a TimeSpan.  Field: {fieldName}.  ", null);
                resultCell = TimeSpan.Zero;

            }

            return resultCell;
        }

        /// <summary>
        /// Keeps the calendar day as written and ignores the offset: 23:30 at offset -05:00 stays
        /// on its own day, although in UTC it falls on the next one. Unparseable values are logged
        /// and stored as DBNull.
        /// </summary>
        protected virtual object ParseDate(IOldLogger logger, string fieldName, JToken cellValue)
        {
            object resultCell;

            if (cellValue is JValue jsonCellValue && jsonCellValue.Value is DateTimeOffset dateTimeOffsetValue)
            {
                resultCell = dateTimeOffsetValue.Date;
            }
            else if (DateTime.TryParse(cellValue.ToString(), out DateTime dt))
            {
                resultCell = dt.Date;
            }
            else
            {
                logger.Debug<ApiQueryResultParser>($"Could not convert '{cellValue}' to a Date.  Field: {fieldName}.  ", null);
                resultCell = DBNull.Value;
            }

            return resultCell;
        }

        /// <summary>
        /// Normalises to UTC, so 10:00 at offset +02:00 is stored as 08:00; for a string without an
        /// offset, DateTimeOffset.TryParse assumes the local time zone. Unparseable values are
        /// logged and stored as DBNull.
        /// </summary>
        protected virtual object ParseDateTime(IOldLogger logger, string fieldName, JToken cellValue)
        {
            object resultCell;

            if (cellValue is JValue jsonCellValue && jsonCellValue.Value is DateTimeOffset dateTimeOffsetValue)
            {
                resultCell = dateTimeOffsetValue.UtcDateTime;
            }
            else if (DateTimeOffset.TryParse(cellValue.ToString(), out DateTimeOffset dt))
            {
                resultCell = dt.UtcDateTime;
            }
            else
            {
                logger.Debug<ApiQueryResultParser>(
                    $"Could not convert '{cellValue}' to a Date.  Field: {fieldName}.  ", null);
                resultCell = DBNull.Value;
            }

            return resultCell;
        }

        protected virtual object ParseOtherDataType(JToken resultsRow, string columnAlias, JToken cellValue,
                                                    VariantType dataType)
        {
            // JSON null maps to DBNull here; the caller has already handled a missing property.
            if (cellValue.Type == JTokenType.Null)
            {
                return DBNull.Value;
            }

            // Works because JValue implements IConvertible; an object or other container token
            // cannot be converted and raises InvalidCastException, which the caller wraps.
            return Convert.ChangeType(cellValue, dataType.ToDotNetType());
        }

        /// <summary>
        /// Only Dimension and MeasureMember keys are supported; any other element type throws
        /// NotImplementedException naming that type, before any column is added.
        /// </summary>
        protected VariantType GetDataType(KeyValuePair<OlapElement, string> queryAlias)
        {
            if (queryAlias.Key is Dimension dimension)
            {
                return dimension.VariantType;
            }

            if (queryAlias.Key is MeasureMember measure)
            {
                return measure.VariantType;
            }

            throw new NotImplementedException("Unknown query result type: " + queryAlias.Key.GetType().FullName);
        }
    }
}
