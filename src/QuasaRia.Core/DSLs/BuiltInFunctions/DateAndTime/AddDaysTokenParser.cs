/*
 * Builds an expression tree for a two-argument date function. It reads a date, a comma and a
 * number of days from the parser's token stream in that fixed order. It then emits a call to the
 * AddDays instance method on the parsed date, with the number as its single argument.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class AddDaysTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string DateParameterName = "date";
        private const string DaysParameterName = "days";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        /// <summary>
        /// Looked up once per closed generic type. It selects the AddDays overload that takes a
        /// single DslDecimal, which is the type the days argument is parsed to.
        /// </summary>
        private static readonly MethodInfo dslDateTimeAddDaysMethod =
            typeof(DslDateTime).GetMethod(nameof(DslDateTime.AddDays), new[] {typeof(DslDecimal)});

        public AddDaysTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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
            parser.DiscardCommaToken(commaToken, functionNameToken, DateParameterName);
            var years = parser.ParseNextTokenToDslDecimal(functionNameToken, DaysParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            return Expression.Call(dateString, dslDateTimeAddDaysMethod, years);
        }
    }
}
