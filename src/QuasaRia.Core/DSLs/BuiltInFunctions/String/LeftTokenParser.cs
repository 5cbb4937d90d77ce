/*
 * Parses a two-argument left-of-text function, text then length. It returns an instance call of
 * DslString.Left on the text, with the length as its single DslDecimal argument. Both arguments
 * are required, and no default is supplied for length.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class LeftTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";
        private const string LengthParameterName = "length";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public LeftTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var token = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var textExpression = parser.ParseNextTokenToDslString(token, TextParameterName);

            // The comma is reported against the text parameter, the one just parsed.
            parser.DiscardCommaToken(commaToken, token, TextParameterName);

            var lengthExpression = parser.ParseNextTokenToDslDecimal(token, LengthParameterName);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            // The text is the call's instance, so the method below must be an instance method.
            return Expression.Call(textExpression, dslStringLeftMethod, lengthExpression);
        }

        /// <summary>
        /// Matching a single DslDecimal parameter selects the overload used as text.Left(length).
        /// </summary>
        private static readonly MethodInfo dslStringLeftMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Left),
                new Type[]
                {
                    typeof(DslDecimal)
                });
    }
}
