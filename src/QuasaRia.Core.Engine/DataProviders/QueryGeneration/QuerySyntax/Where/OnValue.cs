/*
 * Compares Column with a single Variant value using Operator. ValueIsParameter is a plain flag
 * left for each dialect's ToQuery to interpret, and no property is validated.
 */
using System.Diagnostics.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    public abstract class OnValue : IWhereClause, IQueryableObject
    {
        public Column Column { get; set; }
        public Variant ColumnValue { get; set; }
        public WhereOperator Operator { get; set; }
        public bool ValueIsParameter { get; set; }

        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);
    }
}
