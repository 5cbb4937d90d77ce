/*
 * Parses a mid-text function of text, startIndex and an optional length. It returns an instance
 * call on the text of the method given by the virtual DslStringMethod, which SubstringTokenParser
 * overrides. Any override must be an instance method of DslString taking (DslDecimal, DslDecimal),
 * because the call passes the text as the instance and the two numbers as arguments.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class MidTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";
        private const string StartIndexParameterName = "startIndex";
        private const string LengthParameterName = "length";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        /// <summary>
        /// Virtual, so that a subclass can reuse this parsing with another DslString method of the
        /// same signature.
        /// </summary>
        protected virtual MethodInfo DslStringMethod => dslStringMidMethod;

        public MidTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            parser.DiscardCommaToken(commaToken, token, TextParameterName);

            var startIndexExpression = parser.ParseNextTokenToDslDecimal(token, StartIndexParameterName);

            Expression lengthExpression;

            var lookahead = parser.LookaheadFirst.Token;

            // When the closing parenthesis follows startIndex, length becomes the constant
            // DslDecimal.Null. So ("banana", 3) and ("banana", 3, 2) both reach the same method,
            // and the missing-length case is left to it.
            if (lookahead.Equals(closeParenthesisToken))
            {
                lengthExpression = Expression.Constant(DslDecimal.Null);
            }
            else
            {
                // The comma is reported against startIndex, the argument just read.
                parser.DiscardCommaToken(commaToken, token, StartIndexParameterName);
                lengthExpression = parser.ParseNextTokenToDslDecimal(token, LengthParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            return Expression.Call(textExpression, DslStringMethod, startIndexExpression, lengthExpression);
        }

        /// <summary>
        /// Selected by its two DslDecimal parameters; the lookup runs once per closed generic type.
        /// </summary>
        private static readonly MethodInfo dslStringMidMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Mid),
                new Type[]
                {
                    typeof(DslDecimal),
                    typeof(DslDecimal)
                });
    }
}
