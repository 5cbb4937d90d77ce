/*
 * Shared parsing for functions that take one date and return one of its properties. It consumes
 * the name, the parentheses and a single date argument, then reads the property that a subclass
 * names through DslDateProperty, as the day, month and year parsers do.
 */
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public abstract class DslDateTimePropertyTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string DateParameterName = "date";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        /// <summary>
        /// Must be a property declared on DslDateTime, since Expression.Property is applied to the
        /// parsed date expression.
        /// </summary>
        protected abstract System.Reflection.PropertyInfo DslDateProperty { get; }

        public DslDateTimePropertyTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var dateString = parser.ParseNextTokenToDslDateTime(functionNameToken, DateParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            return Expression.Property(dateString, DslDateProperty);
        }
    }
}
