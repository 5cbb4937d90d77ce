/*
 * Renders an In or NotIn filter as a JSON object that maps the column to an operator and a list of
 * values, each value quoted by the data source according to the column's type. The operator text
 * normally comes from the data source's where-clause factory. Multi-value columns instead use the
 * "$multi" or "$multini" tokens from PritenexQuerySyntaxFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where
{
    public class PritenexOnMultipleValues : OnMultipleValues
    {
        public PritenexOnMultipleValues()
        {
        }

        /// <summary>
        /// Contracts reject a null column, null values, a null column data type, and any operator
        /// other than In or NotIn, so the multi-value mapping only ever receives those two.
        /// </summary>
        public PritenexOnMultipleValues(Column column, WhereOperator operation, IEnumerable<Member> values) : this()
        {
            Contract.RequiresNotNull(column, nameof(column));
            Contract.RequiresNotNull(values, nameof(values));
            Contract.RequiresNotNull(column.DataSourceDataType, nameof(column.DataSourceDataType));
            Contract.Requires<ArgumentException>(new[] { WhereOperator.In, WhereOperator.NotIn }.Contains(operation), "Operation is not in the list of valid operations: " + operation);

            this.Column = column;
            this.Operation = operation;
            this.Values.AddRange(values);
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder result = new StringBuilder();

            // With no values the result is an empty string. PritenexConjunction skips such a
            // result when it combines several filters.
            if (this.Values.Any())
            {
                string codeValue = this.Column.ToQuery(dataSource, parameterCollection);

                var operation = dataSource.QuerySyntax().Where.WhereOperatorToQuery(Operation);

                if (Column.IsMultiValueColumn())
                {
                    operation = PritenexQuerySyntaxFactory.ApiEntityMultiValueFieldOperator(Operation);
                }

                // Doubled braces are escapes for literal braces. A multi-value column that renders
                // as tags, with NotIn and two values, gives {"tags": {"$multini": [v1, v2]}}.
                result.AppendFormat("{{\"{0}\": {{\"{1}\": [", codeValue, operation);

                string commaSpace = string.Empty;
                foreach (var value in this.Values)
                {
                    result.Append(commaSpace);
                    result.Append(dataSource.DataSourceProperties.QuoteValue(this.Column.DataSourceDataType, value.QueryValue));
                    commaSpace = ", ";
                }

                result.Append("]}}");
            }

            return result.ToString();
        }
    }
}
