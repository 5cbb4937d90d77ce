/*
 * Abstract where clause on one column, fixed at construction. Column has no setter, so it cannot
 * be swapped afterwards.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks
{
    public abstract class IsBlank : IWhereClause, IQueryableObject
    {
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public IsBlank(Column column)
        {
            // A null column is rejected here, so Column is never null.
            Contract.RequiresNotNull(column, nameof(column));

            Column = column;
        }

        public Column Column { get; }
    }
}
