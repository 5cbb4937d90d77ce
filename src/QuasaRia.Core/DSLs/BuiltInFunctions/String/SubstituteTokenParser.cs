/*
 * Parses a substitute function of text, oldText, newText and an optional instance number. It
 * returns a static call of DslString.Substitute with those four values. The three text arguments
 * are required and coerced to DslString; instance is coerced to DslDecimal when present.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class SubstituteTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";
        private const string OldTextParameterName = "oldText";
        private const string NewTextParameterName = "newText";
        private const string InstanceParameterName = "instance";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public SubstituteTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            var oldTextExpression = parser.ParseNextTokenToDslString(token, OldTextParameterName);

            // The comma is reported against oldText, the argument just read.
            parser.DiscardCommaToken(commaToken, token, OldTextParameterName);

            var newTextExpression = parser.ParseNextTokenToDslString(token, NewTextParameterName);

            Expression instanceExpression;

            var lookahead = parser.LookaheadFirst.Token;

            // Peeking at the next token decides whether instance was given. If the parenthesis
            // follows newText, as in ("a-b-c", "-", "+"), instance becomes DslDecimal.Null and
            // Substitute receives that value.
            if (lookahead.Equals(closeParenthesisToken))
            {
                instanceExpression = Expression.Constant(DslDecimal.Null);
            }
            else
            {
                // The comma is reported against newText, the last required argument.
                parser.DiscardCommaToken(commaToken, token, NewTextParameterName);
                instanceExpression = parser.ParseNextTokenToDslDecimal(token, InstanceParameterName);
            }

            // Consumed once here on both paths, since the lookahead above only peeked.
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            return Expression.Call(dslStringSubstituteMethod, textExpression, oldTextExpression, newTextExpression,
                    instanceExpression);
        }

        /// <summary>
        /// Resolved once by exact parameter types, so the four-argument static overload is used.
        /// </summary>
        private static readonly MethodInfo dslStringSubstituteMethod = typeof(DslString).GetMethod(nameof(
            DslString.Substitute), new Type[] { typeof(DslString), typeof(DslString), typeof(DslString), typeof(DslDecimal) });
    }
}
