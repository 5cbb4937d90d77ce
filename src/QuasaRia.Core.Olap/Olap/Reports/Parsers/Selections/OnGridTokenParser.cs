/*
 * Parses an on-grid keyword into a constant holding the dimensions of the down and across axes.
 * Empty parentheses after the keyword are optional.
 */
using System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Olap.Reports.Parsers.Selections
{
    public class OnGridTokenParser<T> : ITokenParser<T>
        where T : System.Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;
        private OlapReport report;

        public OnGridTokenParser(T openParenthesisToken, T closeParenthesisToken, OlapReport report)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.report = report;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            parser.DiscardToken();

            // When the parentheses are present they must be empty, because the closing token has
            // to follow the opening token directly.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken();
                parser.DiscardToken(closeParenthesisToken);
            }

            // Union lists down-axis dimensions before across-axis ones and drops duplicates. It is
            // deferred, so both collections are enumerated only when the constant's value is
            // consumed.
            return Expression.Constant(this.report.DownAxis.Dimensions.Union(this.report.AcrossAxis.Dimensions));
        }
    }
}
