using System;
using QuasaRia.Core.Data.Columns.Api.ComponentFields;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections
{
    public abstract class DatabaseConnectionDataSourceProperties : DataSourceProperties
    {
        public abstract string CurrentDateQuery { get; }

        public override string FormatComponentPartIdentifier(Entity table, ApiComponentField apiComponentField)
        {
            return FormatColumnIdentifier(table, apiComponentField.ColumnName);
        }

        public override string FormatTableIdentifier(Entity entity)
        {
            string entityIdentifier;

            if (entity is Table table)
            {
                // Blank parts are dropped, so a table with no schema yields just the quoted name
                // and not a leading dot.
                entityIdentifier = new[] { FormatIdentifier(table.Schema), FormatIdentifier(table.Name) }.JoinNonNullOrWhitespace(".");
            }
            else
            {
                entityIdentifier = FormatIdentifier(entity.Name);
            }


            // The alias follows the identifier with a single space, as in a FROM clause.
            if (entity.HasAlias)
            {
                entityIdentifier = $"{entityIdentifier} {FormatAlias(entity.Alias)}";
            }

            return entityIdentifier;
        }

        /// <summary>
        /// Returns the as-of date one day later than the parameter holds, e.g. 2020-01-30 becomes
        /// 2020-01-31, so that it falls inside the represented month's start and end dates.
        /// </summary>
        protected DateTime AsOfDateToInject(QueryParameterCollection queryParameters)
        {
            DateTime asOfDate = queryParameters.AsOfDateParameter.VariantValue.GetValueAsDateTime();

            // Advance the date by one day: 
            // The As-of date needs to be in between (inclusively) the represented 
            // month's start and end date. Currently, it's set to the cutoff date which is maxDate - 1. 
            asOfDate = asOfDate.AddDays(1);

            return asOfDate;
        }
    }
}
