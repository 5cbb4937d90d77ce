using System;
using System.Linq.Expressions;
using System.Reflection;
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

        private static readonly MethodInfo dateTimeToStringMethod =
            typeof(DateTime).GetMethod(nameof(DateTime.ToString), new[] {typeof(string)});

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

            // The date is read when the expression is evaluated, so it holds the date at evaluation.
            // It is formatted as text there, as the title's text functions take it.
            var todayProperty = Expression.Property(null, typeof(DateTime), nameof(DateTime.Today));
            return Expression.Call(todayProperty, dateTimeToStringMethod, Expression.Constant("d"));
        }
    }
}
