/*
 * Parses a one-argument length function. It returns a read of the DslString.Length property on the
 * argument, coerced to DslString, rather than a method call.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class LengthTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        public LengthTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            // The property's own type becomes the result type of the expression; nothing is
            // converted here.
            return Expression.Property(textExpression, dslStringLengthProperty);
        }

        /// <summary>
        /// Looked up by name once per closed generic type and reused on every parse.
        /// </summary>
        private static readonly PropertyInfo dslStringLengthProperty = typeof(DslString)
            .GetProperty(nameof(DslString.Length));
    }
}
