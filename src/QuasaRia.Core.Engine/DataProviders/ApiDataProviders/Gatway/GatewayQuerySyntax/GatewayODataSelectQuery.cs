/*
 * Turns a where-clause object into an OData filter fragment for the Gateway API.
 * ToDataSourceString picks the Clause overload that matches the clause's runtime type and passes
 * it a column prefix, which is computed once from ColumnIDPrefix. Subclasses supply that prefix
 * and the multi-value clause, and they can use ComparisonPerValue to build it. Values are written
 * through FormatVariant, and operators are mapped by WhereOperatorToODataCompOp. Any clause type,
 * operator or wildcard pattern that OData cannot express here throws
 * FeatureNotSupportedInDataSourceException and produces no partial text.
 */
using System;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax
{
    public abstract class GatewayODataSelectQuery : GatewaySelectQuery
    {
        /// <summary>
        /// Subclasses must render a list of values, such as an in or not-in test.
        /// ComparisonPerValue gives them a ready-made form of one comparison per value.
        /// </summary>
        protected abstract string Clause(
            SqlOnMultipleValues onMultipleValues,
            Column column,
            string columnNamePrefix);

        /// <summary>
        /// The text returned here is put directly in front of every column name in each fragment,
        /// so it must include any separator that the API needs.
        /// </summary>
        protected abstract string ColumnIDPrefix(Column column);

        #region GatewaySelectQuery Overrides

        /// <inheritdoc />
        protected override string ToDataSourceString(
            IWhereClause whereClause,
            Column column)
        {
            var where = string.Empty;
            // The prefix is worked out once and shared by every branch, so all fragments for one
            // clause name the column the same way.
            var idPrefix = this.ColumnIDPrefix(column);

            switch (whereClause)
            {
                case SqlOnMultipleValues onMultipleValues:
                    where = this.Clause(onMultipleValues, column, idPrefix);
                    break;
                case SqlOnValue onValue:
                    where = this.Clause(onValue, column, idPrefix);
                    break;
                case SqlBetweenMembers memberBetweenValues:
                    where = this.Clause(memberBetweenValues, column, idPrefix);
                    break;
                case SqlOnWildcardValue wildCardValue:
                    where = this.Clause(wildCardValue, column, idPrefix);
                    break;
                case SqlIsNull isNullValue:
                    where = this.Clause(isNullValue, column, idPrefix);
                    break;
                case SqlIsBlank isBlankValue:
                    where = this.Clause(isBlankValue, column, idPrefix);
                    break;
                // Any clause type not matched above, such as a NOT or column-to-column comparison,
                // cannot be sent to the Gateway API and fails the whole query.
                default:
                    throw new FeatureNotSupportedInDataSourceException(
                        "Gateway API: Unsupported where clause structure",
                        this.gatewayDataSource.Name);
            }

            return where;
        }

        /// <inheritdoc />
        public GatewayODataSelectQuery()
        {
        }

        #endregion

        #region Abstract Implementation

        protected virtual string Clause(
            SqlOnValue onValue,
            Column column,
            string columnNamePrefix)
        {
            // The column name comes from onValue.Column, not from the column parameter. For
            // example, a prefix "p/", column Qty, GreaterThan and a value of 5 give "p/Qty gt 5".
            return $"{columnNamePrefix}{onValue.Column.ColumnName} {this.WhereOperatorToODataCompOp(onValue.Operator)} {this.FormatVariant(onValue.ColumnValue)}";
        }

        protected virtual string Clause(
            SqlBetweenMembers memberBetweenValues,
            Column column,
            string columnNamePrefix)
        {
            // The range is inclusive at both ends and bracketed so it stays intact when joined
            // with other clauses. For example, codes 10 to 20 give "(pCode ge 10 and pCode le
            // 20)".
            return
                $"({columnNamePrefix}{memberBetweenValues.CodeColumn.ColumnName} ge {this.FormatVariant(memberBetweenValues.From.CodeValue)} and {columnNamePrefix}{memberBetweenValues.CodeColumn.ColumnName} le {this.FormatVariant(memberBetweenValues.To.CodeValue)})";
        }

        protected virtual string Clause(
            SqlOnWildcardValue wildCardValue,
            Column column,
            string columnNamePrefix)
        {
            var clause = wildCardValue.Member.CodeValue.ToString();

            var atFrontStar = clause.StartsWith("*");
            var atBackStar = clause.EndsWith("*");
            // OData has no single-character match, so any "?" rejects the clause before the
            // pattern is inspected.
            if (clause.Contains("?"))
            {
                throw new FeatureNotSupportedInDataSourceException(
                    "Single character wildcards are not supported: ?",
                    this.gatewayDataSource.Name);
            }

            // Remove the wildcards
            var searchTerm = clause.Replace("*", string.Empty);

            // Only a star at an edge can be expressed: "*abc" becomes endswith and "abc*" becomes
            // startswith. A term with no edge star, such as "a*b", falls through and throws.
            if (atFrontStar)
            {
                clause = "endswith";
            }
            else if (atBackStar)
            {
                clause = "startswith";
            }
            else
            {
                throw new FeatureNotSupportedInDataSourceException(
                    $"Gateway DataSource: Wildcards not currently supported in the middle of search terms",
                    this.gatewayDataSource.Name);
            }

            // Single quotes are doubled to escape them inside the OData string literal. For
            // example, "O'Br*" on Name gives "(startswith(Name,'O''Br'))".
            return $"({clause}({columnNamePrefix}{wildCardValue.CodeColumn.ColumnName},'{searchTerm.Replace("'", "''")}'))";
        }

        protected virtual string Clause(
            SqlIsNull isNullValue,
            Column column,
            string columnNamePrefix)
        {
            // A negated test flips the operator, so the result is "Name eq null" normally and
            // "Name ne null" when Negate is set.
            var op = WhereOperator.Equal;
            if (isNullValue.Negate)
            {
                op = WhereOperator.NotEqual;
            }

            return $@"{columnNamePrefix}{column.ColumnName} {this.WhereOperatorToODataCompOp(op)} null";
        }

        protected virtual string Clause(
            SqlIsBlank isBlankValue,
            Column column,
            string columnNamePrefix)
        {
            // Both an empty string and null count as blank. The or-pair is bracketed so a
            // surrounding "and" cannot split it.
            return $"({columnNamePrefix}{column.ColumnName} eq '' or {columnNamePrefix}{column.ColumnName} eq null)";
        }

        /// <summary>
        /// Gives one comparison per selected value: "eq" tests are joined with "or", "ne" tests
        /// with "and", and more than one test is bracketed, e.g. "(Active eq true or Active eq
        /// false)".
        /// </summary>
        protected string ComparisonPerValue(
            SqlOnMultipleValues onMultipleValues,
            string columnNamePrefix,
            WhereOperator comparison,
            Func<Variant, string> formatValue)
        {
            // Only Equal is joined with " or ". Every other comparison, not just NotEqual, is
            // joined with " and ".
            var clause = string.Join(comparison == WhereOperator.Equal ? " or " : " and ", onMultipleValues.Values.Select(v => $"{columnNamePrefix}{onMultipleValues.Column.ColumnName} {this.WhereOperatorToODataCompOp(comparison)} {formatValue(v.CodeValue)}"));

            // A single value is left unbracketed. An empty list produces an empty string with no
            // brackets.
            if (onMultipleValues.Values.Count() > 1)
                clause = "(" + clause + ")";

            return clause;
        }

        protected virtual string FormatVariant(Variant variant)
        {
            var retVal = string.Empty;

            if (variant.DataType == VariantType.DateTime)
            {
                // DateTimes are written with two fractional-second digits and a trailing Z. Every
                // other type uses the variant's own ToString text.
                retVal = $"{variant.GetValueAsDateTime().ToString("yyyy-MM-ddTHH:mm:ss.ffZ")}";
            }
            else
            {
                retVal = variant.ToString();
            }

            return retVal;
        }

        protected string WhereOperatorToODataCompOp(WhereOperator comparison)
        {
            // Only these six comparisons have OData forms. Any other operator, such as In, throws
            // instead of producing invalid text.
            switch (comparison)
            {
                case WhereOperator.Equal:
                    return "eq";
                case WhereOperator.NotEqual:
                    return "ne";
                case WhereOperator.GreaterThan:
                    return "gt";
                case WhereOperator.GreaterThanOrEqual:
                    return "ge";
                case WhereOperator.LessThan:
                    return "lt";
                case WhereOperator.LessThanOrEqual:
                    return "le";
                default:
                    throw new FeatureNotSupportedInDataSourceException(
                        $"Unsuported odata comparison type: {comparison.GetValueAsText()}",
                        this.gatewayDataSource.Name);
            }
        }

        #endregion
    }
}
