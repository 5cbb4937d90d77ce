/*
 * Parses a function that takes no arguments and requires empty parentheses, returning an
 * expression that wraps the current local date in a DslDateTime.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class TodayTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        /// <summary>
        /// Selects the DslDateTime constructor taking one DateTime, which Expression.New uses
        /// below.
        /// </summary>
        private static readonly ConstructorInfo dslDateTimeDateTimeConstructor =
            typeof(DslDateTime).GetConstructor(new[] {typeof(DateTime)});

        public TodayTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            // DateTime.Today is read when the compiled expression runs, not while parsing, so each
            // evaluation gets that day's date with a midnight time.
            var todayProperty = Expression.Property(null, typeof(DateTime), nameof(DateTime.Today));
            return Expression.New(dslDateTimeDateTimeConstructor, todayProperty);
        }
    }
}
