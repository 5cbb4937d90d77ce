/*
 * Parses an axis keyword such as Across() into a constant holding the dimensions of the axis
 * supplied at construction. Empty parentheses after the keyword are optional.
 */
using System;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs;

namespace QuasaRia.Core.Olap.Reports.Parsers.Selections
{
    /// <summary>
    /// Parses an Axis expression.
    /// e.g.
    /// Across()
    /// </summary>
    public class AxisTokenParser<T> : ITokenParser<T>
        where T : Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;
        private QuasaRia.Core.Reports.Olap.Axes.Axis axis;

        public AxisTokenParser(T openParenthesisToken, T closeParenthesisToken, QuasaRia.Core.Reports.Olap.Axes.Axis axis)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.axis = axis;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            parser.DiscardToken();

            // When the parentheses are present they must be empty, since the closing token has to
            // come straight after the opening one.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken();
                parser.DiscardToken(closeParenthesisToken);
            }

            // FilterTokenParser accepts this constant when its value is an IEnumerable of
            // Dimension and maps each dimension to its report selection.
            return Expression.Constant(this.axis.Dimensions);
        }
    }
}
