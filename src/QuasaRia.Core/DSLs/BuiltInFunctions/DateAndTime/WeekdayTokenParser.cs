/*
 * Turns name(date) or name(date, mode) into an expression tree that calls DayOfWeek on the parsed
 * date with a decimal mode. Parse reads tokens in order through the shared DslParser and peeks at
 * the one token after the date to choose between the default mode and an explicit one. The call is
 * only built here, and the weekday is computed when the returned expression runs.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    /// <summary>
    /// Parses a date and an optional decimal mode, calling the date's instance DayOfWeek.
    /// </summary>
    public class WeekdayTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string DateParameterName = "date";
        private const string ModeParameterName = "mode";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        private static readonly MethodInfo dslDateTimeWeekdayMethod = typeof(DslDateTime).GetMethod(
            nameof(DslDateTime.DayOfWeek),
            new[] {typeof(DslDecimal)}
        );

        public WeekdayTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            Expression mode;
            // With no second argument the mode defaults to one; any other next token must be a
            // comma.
            if (parser.LookaheadFirst.Token.Equals(closeParenthesisToken))
            {
                mode = Expression.Constant(DslDecimal.One);
            }
            else
            {
                // The comma error names the date parameter, the one the comma follows, so for
                // name(d, 2) the mode expression is the parsed 2.
                parser.DiscardCommaToken(commaToken, functionNameToken, DateParameterName);
                mode = parser.ParseNextTokenToDslDecimal(functionNameToken, ModeParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            // DayOfWeek is called as an instance method on the date expression, so the mode is its
            // only argument.
            return Expression.Call(dateString, dslDateTimeWeekdayMethod, mode);
        }
    }
}
