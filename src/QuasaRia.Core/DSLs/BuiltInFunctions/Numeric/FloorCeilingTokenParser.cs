/*
 * Base parser for rounding functions written as name(number) or name(number, significance). It
 * compiles to an instance call, on the number, of a DslDecimal method the subclass supplies, with
 * the significance as its argument.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public abstract class FloorCeilingTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";
        private const string SignificanceParameterName = "significance";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public FloorCeilingTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var number = parser.ParseNextTokenToDslDecimal(functionNameToken, NumberParameterName);

            Expression significanceExpression;
            // The next token is peeked, not consumed. If it already closes the call, the
            // significance defaults to the constant one, so Floor(x) compiles the same as Floor(x,
            // 1). Otherwise a comma and a second number must follow, and a missing comma is
            // reported against the number parameter.
            if (parser.LookaheadFirst.Token.Equals(closeParenthesisToken))
                significanceExpression = Expression.Constant(DslDecimal.One);
            else
            {
                parser.DiscardCommaToken(commaToken, functionNameToken, NumberParameterName);
                significanceExpression = parser.ParseNextTokenToDslDecimal(functionNameToken, SignificanceParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return Expression.Call(number, DslDecimalMethod, significanceExpression);
        }

        protected abstract MethodInfo DslDecimalMethod { get; }
    }
}
