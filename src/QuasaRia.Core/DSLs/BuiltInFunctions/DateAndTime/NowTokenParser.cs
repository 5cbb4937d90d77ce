/*
 * Parses a function with no arguments, whose empty parentheses are optional, and returns an
 * expression producing the current local date and time as a string.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class NowTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;

        private static readonly MethodInfo dateTimeToStringMethod =
            typeof(DateTime).GetMethod(nameof(DateTime.ToString), new[] {typeof(string)});

        public NowTokenParser(T openParenthesisToken, T closeParenthesisToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            parser.DiscardToken();

            // Only an opening parenthesis right after the name enters this branch; the bare name
            // is also accepted, and then no further tokens are consumed.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken(openParenthesisToken);
                parser.DiscardToken(closeParenthesisToken);
            }

            // The current date and time is read each time the formula is evaluated, and formatted
            // as text there, as the title's text functions take it.
            var nowProperty = Expression.Property(null, typeof(DateTime), nameof(DateTime.Now));
            // The standard "G" format gives the general date with long time in the current
            // culture, so the text follows the thread culture at evaluation.
            return Expression.Call(nowProperty, dateTimeToStringMethod, Expression.Constant("G"));
        }
    }
}
