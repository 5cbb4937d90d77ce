/*
 * Null check with negate set to false, so it renders with the data source's IsNull function.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls
{
    public class SqlIsNull : SqlNull
    {
        public SqlIsNull(Column column)
            : base(column, false)
        {
        }
    }
}
