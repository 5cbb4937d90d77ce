using System;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    /// <summary>
    /// Parses a current date-and-time function whose parentheses may be left off.
    /// </summary>
    public class NowTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;

        public NowTokenParser(T openParenthesisToken, T closeParenthesisToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            parser.DiscardToken();

            // If an opening parenthesis follows, the matching close must come straight after; no
            // arguments are accepted.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken(openParenthesisToken);
                parser.DiscardToken(closeParenthesisToken);
            }

            // The "G" string is fixed when the formula is parsed, not each time it is evaluated.
            return Expression.Constant(DateTime.Now.ToString("G"));
        }
    }
}
