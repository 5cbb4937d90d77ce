/*
 * Builds an expression for a function of two dates. The parser consumes the function name, an
 * opening parenthesis, the first date, a comma, the second date and the closing parenthesis. The
 * result is a call to the static DslDateTime.Days method with both dates, which keep their written
 * order as the method's first and second arguments.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class DaysTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string FirstDateParameterName = "firstDate";
        private const string SecondDateParameterName = "secondDate";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        /// <summary>
        /// Restricting the search to public static methods with exactly two DslDateTime parameters
        /// picks a static overload, which the Expression.Call at the end invokes without an
        /// instance.
        /// </summary>
        private static readonly MethodInfo dslDateTimeDaysMethod = typeof(DslDateTime).GetMethod(
            nameof(DslDateTime.Days),
            BindingFlags.Public | BindingFlags.Static,
            null,
            new[] {typeof(DslDateTime), typeof(DslDateTime)},
            null
        );

        public DaysTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var firstDate = parser.ParseNextTokenToDslDateTime(functionNameToken, FirstDateParameterName);
            parser.DiscardCommaToken(commaToken, functionNameToken, FirstDateParameterName);
            var secondDate = parser.ParseNextTokenToDslDateTime(functionNameToken, SecondDateParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            return Expression.Call(dslDateTimeDaysMethod, firstDate, secondDate);
        }
    }
}
