/*
 * Compares two columns, Left and Right, using a WhereOperator. All three properties are settable
 * with no checks, and the text comes from each dialect's ToQuery.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    public abstract class OnColumns : IWhereClause, IQueryableObject
    {
        public Column Left { get; set; }
        public Column Right { get; set; }
        public WhereOperator Operator { get; set; }
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);
    }
}
