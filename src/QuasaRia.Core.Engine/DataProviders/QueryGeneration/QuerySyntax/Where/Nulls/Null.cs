/*
 * Base for null tests on one column. The constructor rejects a null column and fixes Column and
 * the negate flag. IsNull passes false and IsNotNull passes true.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls
{
    public abstract class Null : IWhereClause, IQueryableObject
    {
        /// <summary>
        /// Protected, so subclasses can still change it after construction, even though Negate has
        /// no setter.
        /// </summary>
        protected bool negate;

        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public Column Column { get; }
        public bool Negate => negate;

        public Null(Column column, bool negate)
        {
            Contract.RequiresNotNull(column, nameof(column));

            Column = column;
            this.negate = negate;
        }
    }
}
