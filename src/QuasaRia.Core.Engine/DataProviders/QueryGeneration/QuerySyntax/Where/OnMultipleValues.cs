/*
 * Where clause that tests a column against a list of members using In or NotIn. The parameterless
 * constructor only creates an empty Values list and leaves Column null. The full constructor
 * validates its arguments before storing them. Clone produces a copy with its own Values list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    public abstract class OnMultipleValues : IWhereClause, IQueryableObject, ICloneable
    {
        public WhereOperator Operation { get; set; }
        public List<Member> Values { get; private set; }
        public Column Column { get; set; }

        public OnMultipleValues()
        {
            Values = new List<Member>();
        }

        public OnMultipleValues(Column column, WhereOperator operation, IEnumerable<Member> values)
            : this()
        {
            // Checks run in order: column, values, then the column's DataSourceDataType must all
            // be non-null. After that, the operation must be In or NotIn, otherwise
            // ArgumentException is thrown.
            Contract.RequiresNotNull(column, nameof(column));
            Contract.RequiresNotNull(values, nameof(values));
            Contract.RequiresNotNull(column.DataSourceDataType, nameof(column.DataSourceDataType));
            Contract.Requires<ArgumentException>(
                new[]
                    {
                        WhereOperator.In,
                        WhereOperator.NotIn
                    }.Contains(operation), "Operation is not in the list of valid operations: " + operation);

            Column = column;
            Operation = operation;
            // AddRange copies the members into this list, so later changes to the caller's
            // sequence do not reach it.
            Values.AddRange(values);
        }

        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        public object Clone()
        {
            // MemberwiseClone shares Column and each Member object with the original.
            var se = (OnMultipleValues)MemberwiseClone();
            // Giving the clone its own list means adding or removing values on one copy leaves the
            // other unchanged.
            se.Values = new List<Member>(Values);
            return se;
        }
    }
}
