using System;
using System.Globalization;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana
{
    public class SapHanaDatabaseProperties : DatabaseConnectionDataSourceProperties
    {
        public const string DatabaseNamePlaceholder = "{{DatabaseName}}";
        public const string AsOfDatePlaceholder = "{{AsOfDate}}";

        public override string CurrentDateQuery
        {
            get
            {
                // Throws whenever it is read, so nothing should ask HANA for the current date this
                // way.
                throw new NotImplementedException();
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

        public SapHanaDatabaseProperties()
        {
            IdentifierFormatString = "\"{0}\"";
            StringColumnDelimiter = "'";
            // Empty because boolean literals are not delimited.
            BooleanColumnDelimiter = ""; //not supported

            // minimum date supported in SapHanaDate was 0001/01/01 12:00:00 AM.
            // https://help.sap.com/doc/4fe29514fd584807ac9f2a04f6754767/2.0.05/en-US/classSAP_1_1Data_1_1Hana_1_1HanaDateTime.html#a4f3b48f18de426e3e852cf061cb0ec08
            // Queries were failing like
            // Sample Exception: 
            // System.Data.Common.DbException was unhandled by user code
            // Message=Type conversion not possible: Source value '1746-02-09 09:08:35.310 -05:00' out of range for 
            // target type 'DATETIME'. ; 22003 [599]: Numeric value out of range
            MinDate = new DateTime(1, 1, 1);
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
                    throw new InvalidOperationException("Set function has not been implemented: " + function.ToString());
            }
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
                    return "LENGTH({0})";
                case DataSourceFunctions.Trim:
                    return "TRIM({0})";
                case DataSourceFunctions.Like:
                    return "{0} LIKE {1}";
                case DataSourceFunctions.Between:
                    return "{0} BETWEEN {1} AND {2}";
                case DataSourceFunctions.StripTime:
                    // Returns the expression unchanged, in line with CanStripTimeValuesInQuery
                    // being false.
                    return "{0}";
                default:
                    throw new NotImplementedException("DataSource function has not been implemented: " + function.ToString());
            }
        }

        public override string ApplyDelimitersToDateTime(DateTime value)
        {
            // Example: the HANA literal form timestamp'...', with the value in ISO form
            // whatever the current culture.
            return string.Format("timestamp'{0}'", value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture));
        }

        public override string FormatCommandParameterName(string parameterName)
        {
            //for SAP HANA, parameter name is actually not used, since its position in the parameters collection is important
            return "?";
        }

        public override string FormatAlias(string identifier)
        {
            // Removes every space, so "Net Amount" becomes "NetAmount"; null stays null.
            return identifier?.Trim().Replace(" ", string.Empty);
        }

        public override string AdjustQuery(string query, DataSource dataSource, QueryParameterCollection queryParameters)
        {
            // For other data sources both placeholders are left as they are.
            if (dataSource is SapHanaDatabaseConnection connection)
            {
                // The database name is inserted as raw text; a null DatabaseName makes Replace
                // throw.
                query = query.Replace(DatabaseNamePlaceholder, connection.DatabaseName);

                string dateFormatted;
                if (queryParameters.AsOfDateParameter != null)
                {
                    DateTime asOfDateValue = AsOfDateToInject(queryParameters);
                    dateFormatted = asOfDateValue.ToString("yyyy-MM-dd");
                }
                else
                {
                    dateFormatted = System.DateTime.Now.ToString("yyyy-MM-dd");
                }

                // Example: 2024-03-31 becomes TO_DATE('2024-03-31', 'YYYY-MM-DD').
                string asOfClause = "TO_DATE('" + dateFormatted + "', 'YYYY-MM-DD')";
                query = query.Replace(AsOfDatePlaceholder, asOfClause);
            }
            
            return query;
        }

        /// <summary>
        /// for this database provider we must return a valid sql query by adding the first part of a FROM statement to our SELECT
        /// because most QuasaRia queries really rely upon referencing a base table, we assume only those users that are
        /// trying to generate static rows will benefit from this SQL change, and thus apply it here sepearted from the main queryBuilder
        /// </summary>
        /// <param name="rowSql"></param>
        /// <remarks>
        /// If the output of this method is included in a collection with other static rows, and the HANA server executes this collection, 
        /// it is possible that HANA may complain about the variable count being different on the different rows, and thus hang.
        /// </remarks>
        /// <returns>"select 'A' as A, X as B from Dummy" or "select 'A' as A from Dummy"</returns>
        public override string AppendFromClauseToStaticRow(string rowSql)
        {
            // Dummy is HANA's one-row table, which a SELECT with no table of its own needs.
            return rowSql + " From Dummy";
        }
    }
}
