/*
 * Groups child where clauses under one Operator string that subclasses set, such as "AND" or "OR".
 * Where appends non-null clauses in call order and returns the conjunction for chaining.
 */
using System.Collections.Generic;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions
{
    public abstract class Conjunction : IWhereClause, IQueryableObject
    {
        protected List<IWhereClause> clauses = new List<IWhereClause>();

        public string Operator { get; protected set; }

        /// <summary>
        /// True until a non-null clause has been added. Callers can check it to avoid rendering an
        /// empty group.
        /// </summary>
        public bool IsEmpty => clauses.Count == 0;
        /// <summary>
        /// Exposes the live list, so additions made through it skip the null filter in Where.
        /// </summary>
        public List<IWhereClause> Clauses => clauses;

        public virtual Conjunction Where(IWhereClause where)
        {
            // A null clause is skipped silently rather than rejected.
            if (where != null)
            {
                clauses.Add(where);
            }
            return this;
        }

        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);
    }
}
