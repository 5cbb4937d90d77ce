/*
 * Query dialect for the SAP Business One Service Layer data source, used when query text is
 * rendered. Identifiers use a bracket format string, and strings are delimited by single quotes
 * while booleans have no delimiter. Dates are rendered as quoted yyyy-MM-dd, parameters get a
 * colon prefix, and the wildcards are * and _. The Template overloads return format strings whose
 * {0}, {1} and {2} placeholders are filled by callers with operand text. Any function without a
 * template throws rather than producing a fallback.
 */
using System;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer
{
    public class SapB1ServiceLayerDataSourceProperties : DatabaseConnectionDataSourceProperties
    {
        public SapB1ServiceLayerDataSourceProperties()
        {
            // With this format string, a name such as Orders becomes [Orders].
            IdentifierFormatString = "[{0}]";

            StringColumnDelimiter = "'";
            BooleanColumnDelimiter = "";

            ApiComponentFieldSeparator = ":";

            // The year-1 date, the same value as DateTime.MinValue.
            MinDate = new DateTime(1, 1, 1);
        }

        public override string CurrentDateQuery => throw new NotImplementedException();
        public override string MultipleCharacterWildCard => "*";
        public override string SingleCharacterWildCard => "_";

        public override string ApplyDelimitersToDateTime(DateTime value)
        {
            // The time of day is dropped, so two values on the same day render identically as the
            // quoted date alone.
            return $"'{value.ToString("yyyy-MM-dd")}'";
        }

        public override string FormatCommandParameterName(string parameterName)
        {
            Contract.RequiresNotNullOrEmpty(parameterName, nameof(parameterName));

            // For example, "Id" becomes ":Id". A null or empty name is rejected by the contract
            // check first.
            return String.Format(":{0}", parameterName);
        }

        /// <summary>
        /// Only SetFunction.Sum and SetFunction.Max have a template; any other value throws.
        /// </summary>
        public override string Template(SetFunction function)
        {
            switch (function)
            {
                case SetFunction.Sum: return "SUM({0})";
                case SetFunction.Max: return "MAX({0})";
                default: throw new InvalidOperationException("Set function has not been implemented: " + function.ToString());
            }
        }

        /// <summary>
        /// Functions not listed here fall through to the NotImplementedException below.
        /// </summary>
        public override string Template(DataSourceFunctions function)
        {
            switch (function)
            {
                case DataSourceFunctions.IsNotNull: return "{0} IS NOT NULL";
                case DataSourceFunctions.IsNull: return "{0} IS NULL";
                case DataSourceFunctions.Length: return "LENGTH({0})";
                case DataSourceFunctions.Trim: return "TRIM({0})";
                case DataSourceFunctions.Like: return "{0} LIKE {1}";
                // For example, with operands Price, 1 and 10 this renders Price BETWEEN 1 AND 10.
                case DataSourceFunctions.Between: return "{0} BETWEEN {1} AND {2}";
                // StripTime leaves the operand unchanged, which is consistent with dates already
                // being rendered without a time part.
                case DataSourceFunctions.StripTime: return "{0}";
            }

            throw new NotImplementedException("DataSource function has not been implemented: " + function.ToString());
        }

        public override string FormatTableIdentifier(Entity entity)
        {
            // When the entity has an alias, the table identifier is followed by a space and the
            // formatted alias. Otherwise the identifier stands alone.
            string result = FormatIdentifier(entity.Name);

            if (entity.HasAlias)
            {
                result = string.Format("{0} {1}", result, FormatAlias(entity.Alias));
            }

            return result;
        }
    }
}
