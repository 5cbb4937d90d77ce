/*
 * Supplies the SQL where-clause pieces. The constructor wires in the between, blank, conjunction,
 * null and wildcard sub-factories, each factory method returns a new clause object, and
 * WhereOperatorToQuery turns a WhereOperator into its SQL token. SqlOnColumns, SqlOnMultipleValues
 * and SqlOnValue render their operator by calling WhereOperatorToQuery on the where factory of the
 * data source's query syntax. An operator added to the enum without a case here therefore fails at
 * render time.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Between;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where
{
    public class SqlWhereClauseQuerySyntaxFactory : WhereClauseQuerySyntaxFactory
    {
        /// <summary>
        /// The sub-factories are set once per instance; callers reach them through the Between,
        /// Blanks, Conjunctions, Nulls and Wildcards properties.
        /// </summary>
        public SqlWhereClauseQuerySyntaxFactory()
        {
            this.Between = new SqlBetweenClauseQuerySyntaxFactory();
            this.Blanks = new SqlBlankClauseQuerySyntaxFactory();
            this.Conjunctions = new SqlConjunctionQuerySyntaxFactory();
            this.Nulls = new SqlNullClauseQuerySyntaxFactory();
            this.Wildcards = new SqlWildcardClauseQuerySyntaxFactory();
        }

        public override Not Not()
        {
            return new SqlNot();
        }

        public override OnColumns OnColumns()
        {
            return new SqlOnColumns();
        }

        /// <summary>
        /// The SqlOnMultipleValues constructor rejects a null column, null values or a null column
        /// data type, and any operator other than In or NotIn.
        /// </summary>
        public override OnMultipleValues OnMultipleValues(Column column, WhereOperator whereOperator, IEnumerable<Member> values)
        {
            return new SqlOnMultipleValues(column, whereOperator, values);
        }

        public override OnValue OnValue()
        {
            return new SqlOnValue();
        }

        /// <summary>
        /// For example, WhereOperator.NotIn maps to NOT IN and GreaterThanOrEqual maps to &gt;=;
        /// the callers place the token between the left and right text with single spaces.
        /// </summary>
        public override string WhereOperatorToQuery(WhereOperator op)
        {
            switch (op)
            {
                case WhereOperator.Equal:
                    return "=";
                
                case WhereOperator.NotEqual:
                    return "<>";
                
                case WhereOperator.In:
                    return "IN";
                
                case WhereOperator.NotIn:
                    return "NOT IN";
                
                case WhereOperator.GreaterThan:
                    return ">";
                
                case WhereOperator.GreaterThanOrEqual:
                    return ">=";
                
                case WhereOperator.LessThan:
                    return "<";
                
                case WhereOperator.LessThanOrEqual:
                    return "<=";
                
                // Any operator without a case throws InvalidOperationException rather than
                // emitting text.
                default:
                    throw new InvalidOperationException("Where Operator has not been added to WhereOperatorExtensions.ToSql: " + op.ToString());
            }
        }


    }
}
