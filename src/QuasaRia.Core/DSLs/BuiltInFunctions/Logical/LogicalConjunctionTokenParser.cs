/*
 * Base parser for functions that combine any number of boolean arguments through one static
 * DslBoolean method taking an array. Parse consumes the function name and open parenthesis, then
 * lets the parser read comma-separated DslBoolean arguments up to the close parenthesis. It packs
 * them into a new array expression and calls the method the subclass supplies.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public abstract class LogicalConjunctionTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ExpressionParameterName = "expression";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public LogicalConjunctionTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            Expression expression;
            var previousToken = parser.DiscardToken();
            var previousTokenDisplayName = previousToken.Token.GetDisplayName();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, previousToken);
            var arguments = parser.ParseArgumentsToDslBoolean(previousToken, ExpressionParameterName, commaToken, closeParenthesisToken);
            // An empty argument list is rejected. The position in the message is one-based, so a
            // function name at StartIndex 0 is reported at position 1.
            if (arguments.Any())
            {
                var argumentsNewArray = Expression.NewArrayInit(typeof(DslBoolean), arguments);
                expression = Expression.Call(DslBooleanLogicalConjunctionArrayMethod, argumentsNewArray);
            }
            else
                throw DslParser<T>.NewDslParserException($"The '{previousTokenDisplayName}' function at position {previousToken.StartIndex + 1} requires at least one parameter to be passed to it.", previousToken);

            return expression;
        }

        /// <summary>
        /// Must be static and accept a single DslBoolean[] argument, since it is called with no
        /// instance.
        /// </summary>
        protected abstract MethodInfo DslBooleanLogicalConjunctionArrayMethod { get; }
    }
}
