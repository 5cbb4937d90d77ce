using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax
{
    /// <summary>
    /// Represents a Select statement.
    /// </summary>
    public abstract class SelectQuery : IQueryableObject
    {
        /// <summary>
        /// UniqueList holds each select column, group-by column, order-by column and join at most
        /// once, so adding the same one twice has no effect.
        /// </summary>
        protected UniqueList<SelectColumn> selectColumns = new UniqueList<SelectColumn>();
        protected UniqueList<Column> groupByColumns = new UniqueList<Column>();
        protected UniqueList<Column> orderByColumns = new UniqueList<Column>();
        /// <summary>
        /// A plain list, so the same where clause can be added more than once; null clauses are
        /// never added.
        /// </summary>
        protected List<IWhereClause> whereClauses = new List<IWhereClause>();
        protected UniqueList<Join> joins = new UniqueList<Join>();
        protected bool distinct;

        /// <inheritdoc />
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        /// <summary>
        /// The QuerySyntaxFactory that will be used with this query.
        /// </summary>
        public abstract QuerySyntaxFactory QuerySyntaxFactory { get; }

        /// <summary>
        /// FROM Entity table
        /// </summary>
        public Entity FromTable { get; protected set; }

        /// <summary>
        /// Selected columns
        /// </summary>
        public bool HasSelectColumns => selectColumns.Any();

        /// <summary>
        /// Indicates if this is a schema query to create temporary tables.
        /// </summary>
        public bool IsSchemaQuery { get; set; }

        /// <summary>
        /// Returns the live list, so callers that change it change this query.
        /// </summary>
        public List<IWhereClause> WhereClauses => whereClauses;

        /// <summary>
        /// Adds an aggregated column such as SUM or COUNT. The first aggregated column also
        /// supplies the FROM table when none has been set yet.
        /// </summary>
        public virtual void Select(Column column, string columnAlias, SetFunction setFunction)
        {
            var selectColumn = QuerySyntaxFactory.Columns.AggregatedColumn(column, columnAlias, setFunction);
            AddSelectColumn(column.Table, selectColumn);
        }

        /// <summary>
        /// SELECT column
        /// </summary>
        /// <param name="column"></param>
        /// <param name="alias"></param>
        public virtual SelectQuery Select(Column column, string alias)
        {
            // The alias is the key: a second column under an alias already in use is dropped
            // without error, and the first one stays.
            if (!selectColumns.Any(c => c.Alias == alias))
            {
                var selectColumn = QuerySyntaxFactory.Columns.SelectColumn(column, alias);
                selectColumns.Add(selectColumn);
            }
            return this;
        }

        /// <summary>
        /// FROM table
        /// </summary>
        /// <param name="table"></param>
        public virtual SelectQuery From(Entity table)
        {
            FromTable = table;
            return this;
        }

        /// <summary>
        /// SELECT DISTINCT
        /// </summary>
        public virtual SelectQuery Distinct()
        {
            distinct = true;
            return this;
        }

        /// <summary>
        /// FROM x JOIN y
        /// </summary>
        /// <param name="join"></param>
        public virtual SelectQuery Join(Join join)
        {
            joins.Add(join);
            return this;
        }

        /// <summary>
        /// FROM x WHERE...
        /// </summary>
        /// <param name="where"></param>
        public virtual SelectQuery Where(IWhereClause @where)
        {
            // A null clause is ignored, so callers can pass the result of a builder that produced
            // nothing.
            if (@where != null)
            {
                whereClauses.Add(@where);
            }
            return this;
        }

        /// <summary>
        /// FROM x GROUP BY column
        /// </summary>
        /// <param name="column"></param>
        public virtual SelectQuery GroupBy(Column column)
        {
            groupByColumns.Add(column);
            return this;
        }

        /// <summary>
        /// FROM x ORDER BY column
        /// </summary>
        /// <param name="column"></param>
        public virtual SelectQuery OrderBy(Column column)
        {
            orderByColumns.Add(column);
            return this;
        }

        /// <summary>
        /// Only sets FromTable when it is still null, so an explicit From call, or an earlier
        /// column, is never overridden.
        /// </summary>
        private void AddSelectColumn(Entity table, SelectColumn column)
        {
            selectColumns.Add(column);

            if (FromTable == null)
            {
                FromTable = table;
            }
        }
    }
}
