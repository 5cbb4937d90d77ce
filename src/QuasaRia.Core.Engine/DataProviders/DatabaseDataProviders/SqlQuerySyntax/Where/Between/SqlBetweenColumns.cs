using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between
{
    internal class SqlBetweenColumns : BetweenColumns
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            var dsp = dataSource.DataSourceProperties;
            //NOTE: Think we should always use the actual table name and column name when querying (instead of the aliased name) as this way the proper data source indexs can be utilised.
            var formattedColumn = dsp.FormatColumnIdentifier(this.Column.Table, this.Column.ColumnName);
            var formattedStart = dsp.FormatColumnIdentifier(this.StartColumn.Table, this.StartColumn.ColumnName);
            var formattedEnd = dsp.FormatColumnIdentifier(this.EndColumn.Table, this.EndColumn.ColumnName);

            // The Between template takes the column, then the start, then the end, in positions
            // {0}, {1} and {2}.
            return string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Between), formattedColumn, formattedStart, formattedEnd);
        }
    }
}
