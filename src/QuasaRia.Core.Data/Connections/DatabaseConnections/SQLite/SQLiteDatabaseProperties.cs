/*
 * Supplies the SQLite spellings of the SQL fragments that shared query-building code asks a data
 * source for: identifier and literal delimiters, wildcards, function templates with {0}-style
 * placeholders, date literals and parameter names. The constructor sets the delimiter fields on
 * the base class. Each Template overload maps its supported enum values to format strings and
 * throws NotImplementedException for any other value, so a new enum member needs a case here.
 */
using System;
using System.Globalization;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite
{
    /// <summary>
    /// DataSource properties that apply specifically to SQLite databases.
    /// </summary>
    public class SQLiteDatabaseProperties : DatabaseConnectionDataSourceProperties
    {
        public override string CurrentDateQuery
        {
            get
            {
                // In SQLite, date('now') returns the current UTC date as 'YYYY-MM-DD' text, with
                // no time part.
                return "SELECT date('now');";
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

        public SQLiteDatabaseProperties()
        {
            // Identifiers are wrapped in brackets, so a column named Order Date becomes [Order
            // Date].
            IdentifierFormatString = "[{0}]";
            StringColumnDelimiter = "'";
            // Boolean values get the same single quotes as strings.
            BooleanColumnDelimiter = "'";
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
                    // LENGTH is the built-in SQLite function for the length of a value.
                    return "LENGTH({0})";
                case DataSourceFunctions.Trim:
                    // Nesting trims both ends, so '  a  ' becomes 'a'.
                    return "RTRIM(LTRIM({0}))";
                case DataSourceFunctions.Like:
                    return "{0} LIKE {1}"; //omit carriage return at end so that we can adjust query as necessary for indidividual queries
                case DataSourceFunctions.Between:
                    return "{0} BETWEEN {1} AND {2}";
                case DataSourceFunctions.StripTime:
                    // DATE() keeps only the date part of a datetime value, which is why
                    // CanStripTimeValuesInQuery on the connection returns true.
                    return "DATE({0})";
                default:
                    throw new NotImplementedException("Set function has not been implemented: " + function.ToString());
            }
        }

        /// <summary>
        /// Only Sum and Max are supported; every other set function throws.
        /// </summary>
        public override string Template(SetFunction function)
        {
            switch (function)
            {
                case SetFunction.Sum:
                    return "SUM({0})";
                case SetFunction.Max:
                    return "MAX({0})";
                default:
                    throw new NotImplementedException("DataSource function has not been implemented: " + function.ToString());
            }
        }

        public override string ApplyDelimitersToDateTime(DateTime value)
        {
            // Dates are formatted as ISO text, the form SQLite date functions use, so text
            // comparisons against stored dates work.
            return string.Format("'{0}'", value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public override string FormatCommandParameterName(string parameterName)
        {
            Contract.RequiresNotNullOrEmpty(parameterName, "parameterName");

            // For example, "id" becomes "@id". A null or empty name is rejected first.
            return string.Format("@{0}", parameterName);
        }
    }
}
