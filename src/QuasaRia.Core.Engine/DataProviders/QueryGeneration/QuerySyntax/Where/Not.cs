/*
 * Wraps one where clause in Clause for a dialect's ToQuery to render. Clause is settable and
 * unchecked, so it may be null.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    public abstract class Not : IWhereClause, IQueryableObject
    {
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public IWhereClause Clause { get; set; }
    }
}
