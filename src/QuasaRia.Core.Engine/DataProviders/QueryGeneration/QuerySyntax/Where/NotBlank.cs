/*
 * Standalone clause on one column. Unlike IsNotBlank, it takes Column through a settable property
 * with no null check and does not derive from IsBlank.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    public abstract class NotBlank : IWhereClause, IQueryableObject
    {
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public Column Column { get; set; }
    }
}
