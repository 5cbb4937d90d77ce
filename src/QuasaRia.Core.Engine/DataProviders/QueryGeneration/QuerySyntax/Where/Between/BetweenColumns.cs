/*
 * Carries the three columns a between-style where clause needs. All three are settable and
 * unchecked, so any of them can be null when ToQuery runs.
 */
using System.Diagnostics.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between
{
    public abstract class BetweenColumns : IWhereClause, IQueryableObject
    {
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public Column Column { get; set; }
        public Column StartColumn { get; set; }
        public Column EndColumn { get; set; }
    }
}
