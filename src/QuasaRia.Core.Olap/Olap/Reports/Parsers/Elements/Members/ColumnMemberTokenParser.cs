/*
 * Parses a function-style reference that names one dimension in parentheses, and yields the member
 * that a fixed tuple holds for that dimension. The tuple and report come from the constructor, so
 * each parser instance resolves names against one tuple and one report schema. Parse consumes the
 * leading token, the open parenthesis, a single argument and the close parenthesis in that order
 * before any lookup. Only then does it resolve the dimension in the report's cube and wrap the
 * tuple's member in a constant expression.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Members
{
    public class ColumnMemberTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private OlapTuple tuple;
        private T openParenthesisToken;
        private T closeParenthesisToken;
        private T commaToken;
        private OlapReport report;

        public ColumnMemberTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken, OlapTuple tuple, OlapReport report)
        {
            Contract.RequiresNotNull(tuple, nameof(tuple));
            Contract.RequiresNotNull(report, nameof(report));

            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
            this.tuple = tuple;
            this.report = report;
        }

        public Expression Parse(DslParser<T> parser)
        {
            // Stays null when the tuple has no member on the resolved dimension, so that case
            // yields a null expression rather than an error.
            Expression ret = null;

            parser.DiscardToken();

            parser.DiscardToken(openParenthesisToken);

            string dimensionUniqueName = null;

            var exp = parser.ParseNextToken();
            // Only a constant argument supplies a name; any other expression leaves the name null
            // and ends in the exception below.
            if (exp is ConstantExpression constDimExp)
            {
                dimensionUniqueName = constDimExp.Value?.ToString();
            }

            parser.DiscardToken(closeParenthesisToken);

            Dimension dimension = null;

            if (!string.IsNullOrWhiteSpace(dimensionUniqueName))
            {
                dimension = report.Schema.GetDimension(report.CubeUniqueName, dimensionUniqueName);
            }

            if (dimension == null)
            {
                throw new DslParserException("Cannot determine field for tuple item.");
            }
            else
            {
                var member = tuple.Member(dimension);

                if (member != null)
                {
                    ret = Expression.Constant(member);
                }

                return ret;
            }
        }
    }
}
