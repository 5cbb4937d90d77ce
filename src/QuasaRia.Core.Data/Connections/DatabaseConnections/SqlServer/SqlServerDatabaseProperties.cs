/*
 * Supplies the T-SQL spellings of SQL fragments and column types that shared query and
 * table-building code asks a data source for. The constructor sets base-class delimiters and the
 * date limits SQL Server can hold. Each Template overload maps its supported enum values to format
 * strings and throws for others. AdjustQuery replaces the {{AsOfDate}} placeholder with a CONVERT
 * date expression, DataTypeSpecification maps a column's .NET type to a column definition, and
 * HandleNonVariantParameter fills a SqlParameter, including its TypeName.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.Data.Parameters;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;

using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer
{
    public class SqlServerDatabaseProperties : DatabaseConnectionDataSourceProperties
    {
        public const string AsOfDatePlaceholder = "{{AsOfDate}}";

        public override string CurrentDateQuery
        {
            get
            {
                // GETUTCDATE returns a UTC datetime that includes the time of day.
                return "Select GETUTCDATE()";
            }
        }

        public override string MultipleCharacterWildCard
        {
            get
            {
                return "%";
            }
        }

        public override string SingleCharacterWildCard
        {
            get
            {
                return "_";
            }
        }

        public override int MaxQueryParameters
        {
            get
            {
                // SQL Server allows at most 2100 parameters per request, and this limit stays
                // below that.
                return 2000;
            }
        }

        public SqlServerDatabaseProperties()
        {
            IdentifierFormatString = "[{0}]";
            StringColumnDelimiter = "'";
            BooleanColumnDelimiter = "'";
            // 1753-01-01 is the lowest value the SQL Server datetime type accepts.
            MinDate = new DateTime(1753, 1, 1);
            MaxMilliseconds = 997; //Because we are loggin at millisecond precision, and sql server defines a 997 by not 999. Doh.
        }

        public override string Template(DataSourceFunctions function)
        {
            switch (function)
            {
                case DataSourceFunctions.IsNotNull:
                    return "{0} IS NOT NULL";
                case DataSourceFunctions.IsNull:
                    return "{0} IS NULL";
                case DataSourceFunctions.Length:
                    return "LEN({0})";
                case DataSourceFunctions.Trim:
                    // Nesting trims both ends, so '  a  ' becomes 'a'.
                    return "LTRIM(RTRIM({0}))";
                case DataSourceFunctions.Like:
                    return "{0} LIKE {1}"; //omit carriage return at end so that we can adjust query as necessary for indidividual queries
                case DataSourceFunctions.Between:
                    return "{0} BETWEEN {1} AND {2}";
                case DataSourceFunctions.StripTime:
                    // Casting to date drops the time part, which is why CanStripTimeValuesInQuery
                    // on the connection returns true.
                    return "CAST({0} AS date)";
                default:
                    throw new NotImplementedException("Set function has not been implemented: " + function.ToString());
            }
        }

        public override string Template(SetFunction function)
        {
            switch (function)
            {
                case SetFunction.Sum:
                    return "SUM({0})";
                case SetFunction.Max:
                    return "MAX({0})";
                default:
                    throw new InvalidOperationException("DataSource function has not been implemented: " + function.ToString());
            }
        }

        public override string ApplyDelimitersToDateTime(DateTime value)
        {
            // ISO 8601 text, which SQL Server reads the same whatever the machine's locale or the
            // session's language.
            return string.Format("'{0}'", value.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
        }

        public override string FormatCommandParameterName(string parameterName)
        {
            Contract.RequiresNotNullOrEmpty(parameterName, "parameterName");

            return string.Format("@{0}", parameterName);
        }

        public override string AdjustQuery(string query, DataSource dataSource, QueryParameterCollection queryParameters)
        {
            // Queries without the placeholder are returned unchanged. Otherwise the date comes
            // from AsOfDateToInject when an as-of parameter exists, or else from today.
            if (query.Contains(AsOfDatePlaceholder))
            {
                string dateFormatted;
                if (queryParameters.AsOfDateParameter != null)
                {
                    DateTime asOfDate = AsOfDateToInject(queryParameters);
                    dateFormatted = asOfDate.ToString("yyyy-MM-dd");
                }
                else
                {
                    // DateTime.Now is the local machine time, while CurrentDateQuery uses UTC on
                    // the server.
                    dateFormatted = System.DateTime.Now.ToString("yyyy-MM-dd");
                }

                // The date becomes CONVERT(DATE, 'yyyy-MM-dd'), and every occurrence of the
                // placeholder is replaced.
                string asOfClause = "CONVERT(DATE, '" + dateFormatted + "')";
                query = query.Replace(AsOfDatePlaceholder, asOfClause);
            }

            return query;
        }

        public override string DataTypeSpecification(Column column)
        {
            string dataTypeSpecification = null;

            var columnType = column.DataSourceDataType;
            if (columnType == typeof(string))
            {
                // A MaxLength of 50 gives nvarchar(50). A length of 0, a negative length or
                // int.MaxValue gives nvarchar(max).
                dataTypeSpecification = (column.MaxLength > 0 && column.MaxLength != int.MaxValue) ? string.Format("nvarchar({0})", column.MaxLength) : "nvarchar(max)";
            }
            else if (columnType == typeof(int))
            {
                dataTypeSpecification = "int";
            }
            else if (columnType == typeof(Int64))
            {
                dataTypeSpecification = "bigint";
            }
            else if (columnType == typeof(Int16))
            {
                dataTypeSpecification = "smallint";
            }
            else if (columnType == typeof(byte))
            {
                dataTypeSpecification = "tinyint";
            }
            else if (columnType == typeof(float))
            {
                // .NET float (4 bytes) is mapped to SQL real and double (8 bytes) to float.
                dataTypeSpecification = "real";
            }
            else if (columnType == typeof(double))
            {
                dataTypeSpecification = "float";
            }
            else if (columnType == typeof(decimal))
            {
                // The precision is fixed at 18 with 3 decimal places, whatever the source scale.
                dataTypeSpecification = "decimal(18,3)";
            }
            else if (columnType == typeof(DateTime))
            {
                dataTypeSpecification = "datetime2";
            }
            else if (columnType == typeof(bool))
            {
                dataTypeSpecification = "bit";
            }
            else if (columnType == typeof(byte[]))
            {
                dataTypeSpecification = "varbinary(max)";
            }
            else if (columnType == typeof(Guid))
            {
                dataTypeSpecification = "uniqueidentifier";
            }
            else
            {
                // Any type not listed, such as TimeSpan, throws here rather than producing a
                // guess.
                throw new NotImplementedException(string.Format("Don't know how to create a SQL Server data type specification for column {0} of type {1}", column.ColumnName, columnType));
            }

            // For example, a nullable string column with MaxLength 50 gives "nvarchar(50) NULL".
            dataTypeSpecification += column.Nullable ? " NULL" : " NOT NULL";
            return dataTypeSpecification;
        }

        public override void HandleNonVariantParameter(QueryParameter queryParameter, DbParameter dbParam)
        {
            // The cast requires a SqlClient parameter. TypeName is set from DbTypeName because
            // SqlClient uses it to name the user-defined type of a table-valued parameter.
            var sqlParameter = (SqlParameter)dbParam;
            sqlParameter.Value = queryParameter.ParameterValue;
            sqlParameter.TypeName = queryParameter.DbTypeName;
        }
    }
}
