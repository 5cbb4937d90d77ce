/*
 * Parses a one-argument text-to-number function. After the name token and the opening parenthesis
 * it reads one argument coerced to DslString and consumes the closing parenthesis. It then returns
 * an instance call of DslString.ToDslDecimal on that argument.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Conversion
{
    public class TextToNumberTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        public TextToNumberTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var token = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var textExpression = parser.ParseNextTokenToDslString(token, TextParameterName);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            // The conversion itself happens when the built expression is evaluated, not while
            // parsing.
            return Expression.Call(textExpression, dslStringToNumberMethod);
        }

        /// <summary>
        /// Type.EmptyTypes selects the parameterless ToDslDecimal overload. The lookup runs once
        /// per closed generic type.
        /// </summary>
        private static readonly MethodInfo dslStringToNumberMethod = typeof(DslString)
            .GetMethod(nameof(DslString.ToDslDecimal), Type.EmptyTypes);
    }
}
