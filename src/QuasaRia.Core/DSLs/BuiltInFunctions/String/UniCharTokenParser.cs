/*
 * Parses a one-argument function that takes a code point. The argument is coerced to DslDecimal
 * and passed to the static DslString.UniChar overload taking a single DslDecimal.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class UniCharTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string CodePointParameterName = "codePoint";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        public UniCharTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var token = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            // Coerced to DslDecimal so that it matches the single parameter of UniChar.
            var codePointExpression = parser.ParseNextTokenToDslDecimal(token, CodePointParameterName);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            // A static call, so no text instance is involved. The conversion runs when the
            // expression is evaluated.
            return Expression.Call(dslStringUniCharMethod, codePointExpression);
        }

        /// <summary>
        /// Resolved once per closed generic type by its one-parameter signature.
        /// </summary>
        private static readonly MethodInfo dslStringUniCharMethod = typeof(DslString)
            .GetMethod(nameof(DslString.UniChar),
                new Type[]
                {
                    typeof(DslDecimal)
                });
    }
}
