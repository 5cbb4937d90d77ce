/*
 * Renders an IN or NOT IN test of one column against a list of members. Each member's query value
 * is passed as a separate parameter typed with the column's data source type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where
{
    public class SqlOnMultipleValues : OnMultipleValues
    {
        /// <summary>
        /// The parameterless constructor leaves Column, Operation and Values for the caller to set;
        /// only the other constructor validates them.
        /// </summary>
        public SqlOnMultipleValues()
        {
        }

        public SqlOnMultipleValues(Column column, WhereOperator operation, IEnumerable<Member> values)
            : this()
        {
            column.RequiresNotNull("column");
            values.RequiresNotNull("values");

            column.DataSourceDataType.RequiresNotNull("DataSourceDataType");

            // Only In and NotIn pass; any other operator throws ArgumentException here rather than
            // at render time.
            Contract.Requires<ArgumentException>(new[] { WhereOperator.In, WhereOperator.NotIn }.Contains(operation), "Operation is not in the list of valid operations: " + operation.ToString());

            this.Column = column;
            this.Operation = operation;
            this.Values.AddRange(values);
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // Parameters are added in the order of Values before the column is rendered, so three
            // members give one parameter each and text such as col IN (p1, p2, p3).
            var parameterNames = new List<string>();
            foreach (var member in Values)
            {
                var parameterName = parameterCollection.AddParameter(member.QueryValue, this.Column.DataSourceDataType);
                parameterNames.Add(parameterName);
            }

            return string.Format(string.Format(
                "{0} {1} ({2})",
                this.Column.ToQuery(dataSource, parameterCollection),
                dataSource.QuerySyntax().Where.WhereOperatorToQuery(Operation),
                parameterNames.JoinNonNullOrWhitespace(", ")));
        }
    }
}
