using System;
using System.Linq;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using QuasaRia.Core.Data.Columns.Api.ComponentFields;
using QuasaRia.Core.Data.Entities;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Data.Connections.DataSources
{
    /// <summary>
    /// Constants which are specific to a given type of relational database
    /// </summary>
    public abstract class DataSourceProperties
    {
        public abstract string MultipleCharacterWildCard { get; }

        public abstract string SingleCharacterWildCard { get; }

        /// <summary>
        /// Fixed positional marker used in query text regardless of dialect.
        /// </summary>
        public const string ParameterPlaceholder = "?";

        /// <summary>
        /// Composite format with {0} for the name; both FormatIdentifier and FormatAlias depend on
        /// subclasses setting it.
        /// </summary>
        public string IdentifierFormatString { get; protected set; }

        public string StringColumnDelimiter { get; protected set; }

        public string BooleanColumnDelimiter { get; protected set; }

        public string ApiComponentFieldSeparator { get; protected set; }

        /// <summary>
        /// Defaults cover the whole DateTime range; dialects with narrower ranges narrow them.
        /// </summary>
        public DateTime MinDate { get; protected set; } = DateTime.MinValue;

        public DateTime MaxDate { get; protected set; } = DateTime.MaxValue;

        public int MaxMilliseconds { get; protected set; } = 999;

        /// <summary>
        /// 0 in the base class; subclasses override it with a dialect limit.
        /// </summary>
        public virtual int MaxQueryParameters => 0;

        /// <summary>
        /// This relevant to SQL server where wildcards are not allowed with a numeric column
        /// </summary>
        public bool AllowWildcardWithNumericType { get; protected set; } = true;

        public abstract string Template(SetFunction function);

        /// <summary>
        /// Used for queries around a core SQL operation like dropping db objects. 
        /// By default the data source provider has logic but it is always safer to just create a table in the local storage with the sql needed to perform these functions. 
        /// That is called BEFORE falling back to the default provider version of the SQL.These can still be parameterized
        /// </summary>
        public abstract string Template(DataSourceFunctions function);

        public abstract string ApplyDelimitersToDateTime(DateTime value);

        /// <summary>
        /// Applies prefix to query parameters as required in ODBC vs. SQL Server. And represents the name around the parameter in the query template including prefix as appropriate.
        /// </summary>
        public abstract string FormatCommandParameterName(string parameterName);

        public virtual string FormatAlias(string identifier)
        {
            // Null, empty or whitespace aliases yield null so callers can drop them when joining.
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return null;
            }

            return string.Format(this.IdentifierFormatString, identifier);
        }

        public virtual string AppendFromClauseToStaticRow(string rowSql)
        {
            return rowSql;
        }

        /// <summary>
        /// Places delimiters around an identifier to handle non standard object names
        /// Delimiters can be derived from the object name in regard to spaces and/or provider specific reserved keywords.
        /// PT-1144 - Executing a query which reference an object with spaces and not using delimiters thorws an error
        /// PT-1247 - Analysis fails with keyword as the column name
        /// </summary>
        public virtual string FormatIdentifier(string identifier)
        {
            // Null for blank input lets FormatColumnIdentifier omit the table or column part.
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return null;
            }

            return string.Format(this.IdentifierFormatString, identifier);
        }

        /// <summary>
        /// Customized formatting of the Identifier
        /// </summary>
        public abstract string FormatComponentPartIdentifier(Entity table, ApiComponentField apiComponentField);

        /// <summary>
        /// Fully qualifies the table identifier.
        /// </summary>
        public abstract string FormatTableIdentifier(Entity entity);

        public virtual string FormatIdentifierForColumn(Entity tableView)
        {
            string ret = string.Empty;

            if (tableView.HasAlias)
            {
                // An alias takes precedence over the table name, so columns are qualified by the
                // alias used in the query.
                ret = FormatAlias(tableView.Alias);
            }
            else
            {
                // Only a Table is fully qualified; other entities such as views are qualified by
                // their bare formatted name.
                var realTable = tableView as Table;

                if (realTable == null)
                {
                    ret = FormatIdentifier(tableView.Name);
                }
                else
                {
                    ret = FormatTableIdentifier(realTable);
                }
            }
            return ret;
        }

        public virtual string FormatColumnIdentifier(Entity table, string column)
        {
            var tableIdentifier = FormatIdentifierForColumn(table);

            // Blank parts are skipped, so a null table identifier gives just the formatted column
            // with no leading dot.
            return new[] { tableIdentifier, FormatIdentifier(column) }.JoinNonNullOrWhitespace(".");
        }

        public Dictionary<Type, DbType> TypeMap = new Dictionary<Type, DbType>();

        public DataSourceProperties()
        {
            // Nullable types map to the same DbType as their underlying type; types not listed are
            // absent, so indexing the map with them throws.
            TypeMap[typeof(byte)] = DbType.Byte;
            TypeMap[typeof(sbyte)] = DbType.SByte;
            TypeMap[typeof(short)] = DbType.Int16;
            TypeMap[typeof(ushort)] = DbType.UInt16;
            TypeMap[typeof(int)] = DbType.Int32;
            TypeMap[typeof(uint)] = DbType.UInt32;
            TypeMap[typeof(long)] = DbType.Int64;
            TypeMap[typeof(ulong)] = DbType.UInt64;
            TypeMap[typeof(float)] = DbType.Single;
            TypeMap[typeof(double)] = DbType.Double;
            TypeMap[typeof(decimal)] = DbType.Decimal;
            TypeMap[typeof(bool)] = DbType.Boolean;
            TypeMap[typeof(string)] = DbType.String;
            TypeMap[typeof(char)] = DbType.StringFixedLength;
            TypeMap[typeof(Guid)] = DbType.Guid;
            TypeMap[typeof(DateTime)] = DbType.DateTime;
            TypeMap[typeof(DateTimeOffset)] = DbType.DateTimeOffset;
            TypeMap[typeof(byte[])] = DbType.Binary;
            TypeMap[typeof(byte?)] = DbType.Byte;
            TypeMap[typeof(sbyte?)] = DbType.SByte;
            TypeMap[typeof(short?)] = DbType.Int16;
            TypeMap[typeof(ushort?)] = DbType.UInt16;
            TypeMap[typeof(int?)] = DbType.Int32;
            TypeMap[typeof(uint?)] = DbType.UInt32;
            TypeMap[typeof(long?)] = DbType.Int64;
            TypeMap[typeof(ulong?)] = DbType.UInt64;
            TypeMap[typeof(float?)] = DbType.Single;
            TypeMap[typeof(double?)] = DbType.Double;
            TypeMap[typeof(decimal?)] = DbType.Decimal;
            TypeMap[typeof(bool?)] = DbType.Boolean;
            TypeMap[typeof(char?)] = DbType.StringFixedLength;
            TypeMap[typeof(Guid?)] = DbType.Guid;
            TypeMap[typeof(DateTime?)] = DbType.DateTime;
            TypeMap[typeof(DateTimeOffset?)] = DbType.DateTimeOffset;           
        }

        public virtual string QuoteValue(Type columnType, Variant value)
        {
            string ret = null;
            // Only exactly DateTime gets date delimiters; DateTime? and DateTimeOffset fall
            // through to plain ToString.
            if (columnType == typeof(DateTime))
            {
                ret = ApplyDelimitersToDateTime(value.GetValueAsDateTime());
            }
            else
            {
                // A null value gives null, but a string or bool column then becomes just two
                // delimiters with nothing between.
                ret = value.Value()?.ToString();

                string delimiter = null;

                if (columnType == typeof(string))
                {
                    delimiter = StringColumnDelimiter;
                }
                else if ((columnType == typeof(bool)) || (columnType == typeof(byte)))
                {
                    delimiter = BooleanColumnDelimiter;
                }

                // Numeric and other types are returned bare, with no delimiters.
                if (delimiter != null)
                {
                    // Embedded delimiter characters in the value are escaped by doubling them.
                    if (ret != null && delimiter.Length > 0)
                    {
                        ret = ret.Replace(delimiter, delimiter + delimiter);
                    }
                    ret = $"{delimiter}{ret}{delimiter}";
                }
            }
            return ret;
        }

        public virtual string AdjustQuery(string query, DataSource dataSource, QueryParameterCollection queryParameters)
        {
            return query;
        }

        public virtual string DataTypeSpecification(Column column)
        {
            throw new NotImplementedException();
        }

        public virtual void HandleNonVariantParameter(QueryParameter queryParameter, DbParameter dbParam)
        {
            // Base behaviour accepts only Variant parameter values; subclasses override to support
            // others.
            throw new NotSupportedException(
                $"The DataSourceProperties subclass {GetType().FullName} does not support query " +
                $"parameters such as {queryParameter.ParameterName} with values of type {queryParameter.ParameterValue.GetType().FullName} " +
                $"which are not of type {nameof(Variant)}.");
        }
    }
}
