/*
 * Builds an expression for a date function whose addMonths argument is optional. After the date
 * argument it peeks at the next token, and a closing parenthesis there means the offset was left
 * out. The parsed or defaulted offset is passed to the EDate instance method called on the date.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class EDateTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string DateParameterName = "date";
        private const string AddMonthsParameterName = "addMonths";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        private static readonly MethodInfo dslDateTimeEDateMethod =
            typeof(DslDateTime).GetMethod(nameof(DslDateTime.EDate), new[] {typeof(DslDecimal)});

        public EDateTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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
            // Peeking leaves the token in place, so the shared close-parenthesis step below
            // consumes it on both paths. For example, a call with only a date gets an offset of
            // DslDecimal.Zero.
            if (parser.LookaheadFirst.Token.Equals(closeParenthesisToken))
            {
                months = Expression.Constant(DslDecimal.Zero);
            }
            else
            {
                // A missing comma is reported against the date parameter, the last argument read.
                parser.DiscardCommaToken(commaToken, functionNameToken, DateParameterName);
                months = parser.ParseNextTokenToDslDecimal(functionNameToken, AddMonthsParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return Expression.Call(dateString, dslDateTimeEDateMethod, months);
        }
    }
}
