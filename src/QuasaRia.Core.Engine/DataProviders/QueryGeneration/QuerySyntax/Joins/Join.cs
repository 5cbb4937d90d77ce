/*
 * Base for a join clause: a target entity, a join type, and a list of restriction clauses in On,
 * rendered by each dialect's ToQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins
{
    public abstract class Join : IQueryableObject
    {
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public Join()
        {
            // On is created here and its setter is private, so it is never null and callers add
            // conditions to this one list.
            On = new List<IWhereClause>();
        }

        public Entity To { get; set; }

        public List<IWhereClause> On { get; private set; }

        public JoinType JoinType { get; set; }

        /// <summary>
        /// Throws InvalidOperationException when On is empty. Derived classes can call it to reject
        /// a join without conditions.
        /// </summary>
        protected void VerifyHasWhereClause()
        {
            if (On.Any() == false)
            {
                throw new InvalidOperationException("Join must have at least one restriction.");
            }
        }

        /// <summary>
        /// No-op by default; a derived join can override it to read extra data from a query spec.
        /// </summary>
        internal virtual void SetAdditionalData(IRelatableQuerySpec querySpec) { }
    }
}
