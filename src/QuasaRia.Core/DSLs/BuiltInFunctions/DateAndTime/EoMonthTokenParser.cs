/*
 * Builds an expression for a date function whose second argument, addMonths, is optional. The date
 * is parsed first, then one token of lookahead decides whether an offset follows. The result calls
 * the DslDateTime EoMonth instance method on the date with that offset.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class EoMonthTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string DateParameterName = "date";
        private const string AddMonthsParameterName = "addMonths";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        private static readonly MethodInfo dslDateTimeEoMonthMethod =
            typeof(DslDateTime).GetMethod(nameof(DslDateTime.EoMonth), new[] {typeof(DslDecimal)});

        public EoMonthTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var dateString = parser.ParseNextTokenToDslDateTime(functionNameToken, DateParameterName);

            Expression months;
            // When the closing parenthesis follows the date directly, the offset defaults to
            // DslDecimal.Zero. The token is left for the discard step after the branch, so it is
            // consumed exactly once either way.
            if (parser.LookaheadFirst.Token.Equals(closeParenthesisToken))
            {
                months = Expression.Constant(DslDecimal.Zero);
            }
            else
            {
                // Otherwise a comma must come next; its error names the date parameter, which
                // precedes it.
                parser.DiscardCommaToken(commaToken, functionNameToken, DateParameterName);
                months = parser.ParseNextTokenToDslDecimal(functionNameToken, AddMonthsParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return Expression.Call(dateString, dslDateTimeEoMonthMethod, months);
        }
    }
}
