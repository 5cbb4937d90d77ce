/*
 * Shared parser for three-argument find and search functions. It reads findText and withinText as
 * DslString and an optional startIndex as DslDecimal. It then emits a static call to whichever
 * method the subclass returns from DslStringMethod. That method must be static and accept
 * (DslString, DslString, DslDecimal) in that order.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public abstract class FindSearchTokenParser<T> : ITokenParser<T> where T : Enum
    {
        protected abstract MethodInfo DslStringMethod { get; }

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        private const string FindTextParameterName = "findText";
        private const string WithinTextParameterName = "withinText";
        private const string StartIndexParameterName = "startIndex";

        public FindSearchTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var token = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var findTextExpression = parser.ParseNextTokenToDslString(token, FindTextParameterName);

            // Each comma discard is given the name of the argument just read, not the one about to
            // be read.
            parser.DiscardCommaToken(commaToken, token, FindTextParameterName);

            var withinTextExpression = parser.ParseNextTokenToDslString(token, WithinTextParameterName);

            Expression startIndexExpression;

            var lookahead = parser.LookaheadFirst.Token;

            // The next token is only peeked, so the closing parenthesis is consumed once below on
            // both paths. With two arguments, as in ("a", "banana"), startIndex becomes the
            // constant DslDecimal.One.
            if (lookahead.Equals(closeParenthesisToken))
            {
                startIndexExpression = Expression.Constant(DslDecimal.One);
            }
            else
            {
                parser.DiscardCommaToken(commaToken, token, WithinTextParameterName);
                // A third argument is coerced to DslDecimal, matching the last parameter of the
                // subclass's method.
                startIndexExpression = parser.ParseNextTokenToDslDecimal(token, StartIndexParameterName);
            }

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            return Expression.Call(DslStringMethod, findTextExpression, withinTextExpression, startIndexExpression);
        }
    }
}
