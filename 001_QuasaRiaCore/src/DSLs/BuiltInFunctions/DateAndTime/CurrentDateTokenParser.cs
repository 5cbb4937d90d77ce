using System;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    /// <summary>
    /// Parses a current-date function whose parentheses may be left off entirely.
    /// </summary>
    public class CurrentDateTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;

        public CurrentDateTokenParser(T openParenthesisToken, T closeParenthesisToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            parser.DiscardToken();

            // Parentheses are optional here; if an opening one follows, it must be closed at once,
            // with no arguments between.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken();
                parser.DiscardToken(closeParenthesisToken);
            }

            // The date is formatted at parse time, so the expression holds that string, not the
            // date at evaluation.
            return Expression.Constant(DateTime.Now.ToString("d"));
        }
    }
}
