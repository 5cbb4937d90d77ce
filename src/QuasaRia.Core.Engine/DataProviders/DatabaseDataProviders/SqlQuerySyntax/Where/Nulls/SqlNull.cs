/*
 * Renders a null test for one column. The negate flag passed by SqlIsNull or SqlIsNotNull picks
 * the IsNull or IsNotNull data source function, which receives the column's own rendered text.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls
{
    public abstract class SqlNull : Null
    {
        public SqlNull(Column column, bool negate)
            : base(column, negate)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            DataSourceFunctions function = this.negate ? DataSourceFunctions.IsNotNull : DataSourceFunctions.IsNull;

            return dataSource.Function(function, this.Column.ToQuery(dataSource, parameterCollection));
        }
    }
}
