/*
 * Parses a rounding function written as name(number) or name(number, digits). It compiles to an
 * instance call of DslDecimal.Round on the number, with the digit count as its argument.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class RoundTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";
        private const string DigitsParameterName = "digits";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public RoundTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            Expression digits;
            // The next token is peeked, not consumed. If it closes the call, digits default to the
            // constant DslDecimal 0, so Round(x) compiles the same as Round(x, 0). Otherwise a
            // comma and the digits number are consumed.
            if (parser.LookaheadFirst.Token.Equals(closeParenthesisToken))
                digits = Expression.Constant(new DslDecimal(0));
            else
            {
                parser.DiscardCommaToken(commaToken, functionNameToken, NumberParameterName);
                digits = parser.ParseNextTokenToDslDecimal(functionNameToken, DigitsParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return Expression.Call(number, dslDecimalRoundMethod, digits);
        }

        /// <summary>
        /// Declared after Parse, but as a static readonly field it is initialised before Parse
        /// first reads it.
        /// </summary>
        private static readonly MethodInfo dslDecimalRoundMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Round), new Type[] { typeof(DslDecimal) });
    }
}
