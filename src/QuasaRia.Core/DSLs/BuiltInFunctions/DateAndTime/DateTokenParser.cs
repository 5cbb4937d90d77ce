/*
 * Turns a call written as name(year, month, day) into an expression tree that calls the static
 * DslDateTime.TryCreateDateTime on three parsed decimal expressions. Parse consumes tokens
 * strictly left to right through the shared DslParser: the name, the open parenthesis, each
 * argument with its separating comma, then the close parenthesis. Nothing is evaluated here, and
 * the date is built only when the returned expression runs.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    /// <summary>
    /// Parses a date-building function from three decimal arguments: year, month, day.
    /// </summary>
    public class DateTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string YearParameterName = "year";
        private const string MonthParameterName = "month";
        private const string DayParameterName = "day";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        /// <summary>
        /// Static TryCreateDateTime with three DslDecimal parameters; the lookup fails to null if
        /// that signature changes.
        /// </summary>
        private static readonly MethodInfo dslDateTimeTryCreateDateTimeMethod = typeof(DslDateTime).GetMethod(
            nameof(DslDateTime.TryCreateDateTime),
            BindingFlags.Public | BindingFlags.Static,
            null,
            new[] {typeof(DslDecimal), typeof(DslDecimal), typeof(DslDecimal)},
            null
        );

        public DateTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            // The function-name token is kept and passed to every later parser call, so any error
            // can point back at this function.
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);

            // Arguments are read in fixed order year, month, day, each comma error naming the
            // parameter before it.
            var yearExpression = parser.ParseNextTokenToDslDecimal(functionNameToken, YearParameterName);
            parser.DiscardCommaToken(commaToken, functionNameToken, YearParameterName);
            var monthExpression = parser.ParseNextTokenToDslDecimal(functionNameToken, MonthParameterName);
            parser.DiscardCommaToken(commaToken, functionNameToken, MonthParameterName);
            var dayExpression = parser.ParseNextTokenToDslDecimal(functionNameToken, DayParameterName);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            // Being a static call, no instance expression is passed, and the arguments bind by
            // position: the first to year, the second to month, the third to day.
            var createDateTimeExpression =
                Expression.Call(dslDateTimeTryCreateDateTimeMethod, yearExpression, monthExpression, dayExpression);

            return createDateTimeExpression;
        }
    }
}
