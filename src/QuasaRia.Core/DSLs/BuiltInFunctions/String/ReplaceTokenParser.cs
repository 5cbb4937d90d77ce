/*
 * Parses a four-argument replace function and returns a static call of DslString.Replace. The
 * arguments are read strictly in the order oldText, startIndex, length, newText, with a comma
 * required between each pair and none optional. The expression's argument order must therefore
 * match the (DslString, DslDecimal, DslDecimal, DslString) overload resolved below.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class ReplaceTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string OldTextParameterName = "oldText";
        private const string StartIndexParameterName = "startIndex";
        private const string LengthParameterName = "length";
        private const string NewTextParameterName = "newText";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public ReplaceTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var token = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var oldTextExpression = parser.ParseNextTokenToDslString(token, OldTextParameterName);

            // Each comma discard names the argument just read, so a missing comma after startIndex
            // is reported against startIndex.
            parser.DiscardCommaToken(commaToken, token, OldTextParameterName);

            var startIndexExpression = parser.ParseNextTokenToDslDecimal(token, StartIndexParameterName);

            parser.DiscardCommaToken(commaToken, token, StartIndexParameterName);

            var lengthExpression = parser.ParseNextTokenToDslDecimal(token, LengthParameterName);

            parser.DiscardCommaToken(commaToken, token, LengthParameterName);

            var newTextExpression = parser.ParseNextTokenToDslString(token, NewTextParameterName);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            // For source text such as ("abcdef", 2, 3, "X"), the call receives the four parsed
            // expressions in exactly that order. What the replacement produces is decided by
            // DslString.Replace at evaluation time.
            return Expression.Call(dslStringReplaceMethod,
                oldTextExpression,
                startIndexExpression,
                lengthExpression,
                newTextExpression);
        }

        /// <summary>
        /// Looked up by exact parameter types. If they stopped matching the signature, GetMethod
        /// would return null and building the call would fail.
        /// </summary>
        private static readonly MethodInfo dslStringReplaceMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Replace),
                new Type[]
                {
                    typeof(DslString),
                    typeof(DslDecimal),
                    typeof(DslDecimal),
                    typeof(DslString)
                });
    }
}
