using System;
using System.Collections.Generic;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Between;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where
{
    /// <summary>
    /// Supplies the Pritenex forms of each where-clause piece; the constructor swaps every
    /// sub-factory for its Pritenex counterpart so no base implementation leaks into the query
    /// text.
    /// </summary>
    public class PritenexWhereClauseQuerySyntaxFactory : WhereClauseQuerySyntaxFactory
    {
        /// <inheritdoc />
        public PritenexWhereClauseQuerySyntaxFactory() : base()
        {
            Between = new PritenexBetweenClauseQuerySyntaxFactory();
            Blanks = new PriteNexBlankClauseQuerySyntaxFactory();
            Conjunctions = new PritenexConjunctionQuerySyntaxFactory();
            Nulls = new PritenexNullClauseQuerySyntaxFactory();
            Wildcards = new PritenexWildcardClauseQuerySyntaxFactory();
        }

        #region Overrides of WhereClauseQuerySyntaxFactory

        /// <inheritdoc />
        public override Not Not() => new PritenexNot();

        /// <inheritdoc />
        public override OnColumns OnColumns() => new PritenexOnColumns();

        /// <inheritdoc />
        public override OnMultipleValues OnMultipleValues(
            Column column,
            WhereOperator whereOperator,
            IEnumerable<Member> values) => new PritenexOnMultipleValues(column, whereOperator, values);

        /// <inheritdoc />
        public override OnValue OnValue() => new PritenexOnValue();

        /// <exception cref="T:System.InvalidOperationException">If the where operator hasn't been added to the got in <see cref="WhereOperatorExtensions.ToSql" />.</exception>
        public override string WhereOperatorToQuery(WhereOperator op)
        {
            // Maps a comparison to the Pritenex operator token; any operator not listed here
            // throws, so In and NotIn work but others such as Like do not.
            switch (op)
            {
                // Equality has no operator token and yields an empty string, so callers must treat
                // the empty result as plain equality rather than as a missing operator.
                case WhereOperator.Equal:
                    return "";
                case WhereOperator.NotEqual:
                    return "$ne";
                case WhereOperator.In:
                    return "$in";
                case WhereOperator.NotIn:
                    return "$nin";
                case WhereOperator.GreaterThan:
                    return "$gt";
                case WhereOperator.GreaterThanOrEqual:
                    return "$gte";
                case WhereOperator.LessThan:
                    return "$lt";
                case WhereOperator.LessThanOrEqual:
                    return "$lte";
                default:
                    throw new InvalidOperationException(
                        "Where Operator has not been added to WhereOperatorExtensions.ToSql: " + op.ToString());
            }
        }
        #endregion
    }
}
