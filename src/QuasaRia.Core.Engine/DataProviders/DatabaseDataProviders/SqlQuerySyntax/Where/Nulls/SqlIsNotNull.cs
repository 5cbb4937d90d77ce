/*
 * Null check with negate set to true, so it renders with the data source's IsNotNull function.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls
{
    public class SqlIsNotNull : SqlNull
    {
        public SqlIsNotNull(Column column)
            : base(column, true)
        {
        }
    }
}
