/*
 * Parses a text-join function: a delimiter, a skipEmpty flag, then one or more text arguments. It
 * returns a static call of DslString.TextJoin with the texts gathered into a DslString array. The
 * first two arguments are read with explicit comma discards. The variable tail goes to the
 * parser's ParseArgumentsToDslString, which receives the comma and closing-parenthesis tokens, so
 * no separate closing-parenthesis discard follows here.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class TextJoinTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string DelimiterParameterName = "delimiter";
        private const string SkipEmptyParameterName = "skipEmpty";
        private const string TextParameterName = "text";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public TextJoinTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            Expression result;

            var token = parser.DiscardToken();

            // Used only in the error message below.
            var functionName = token.Token.GetDisplayName();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var delimiterExpression = parser.ParseNextTokenToDslString(token, DelimiterParameterName);

            parser.DiscardCommaToken(commaToken, token, DelimiterParameterName);

            // skipEmpty is coerced to DslBoolean, matching the second parameter of the TextJoin
            // overload.
            var skipEmptyExpression = parser.ParseNextTokenToDslBoolean(token, SkipEmptyParameterName);

            // A comma is required after skipEmpty, because the text arguments always follow it.
            parser.DiscardCommaToken(commaToken, token, SkipEmptyParameterName);

            var textExpressions = parser.ParseArgumentsToDslString(token, TextParameterName, commaToken,
                closeParenthesisToken);

            // An empty tail is rejected at parse time, so TextJoin is never called with zero
            // texts.
            if (textExpressions.Any())
            {
                // NewArrayInit packs the parsed text expressions into one DslString array, so they
                // fit the single array parameter.
                var textExpressionsArray = Expression.NewArrayInit(typeof(DslString), textExpressions);

                result = Expression.Call(dslStringTextJoinMethod,
                    delimiterExpression,
                    skipEmptyExpression,
                    textExpressionsArray);
            }
            else
            {
                throw DslParser<T>.NewDslParserException(
                    $"The '{functionName}' function requires at least one argument to be passed to it.", token);
            }

            return result;
        }

        /// <summary>
        /// The DslString[] parameter type selects the overload that takes the texts as one array.
        /// </summary>
        private static readonly MethodInfo dslStringTextJoinMethod = typeof(DslString)
            .GetMethod(nameof(DslString.TextJoin),
                new Type[]
                {
                    typeof(DslString),
                    typeof(DslBoolean),
                    typeof(DslString[])
                });
    }
}
