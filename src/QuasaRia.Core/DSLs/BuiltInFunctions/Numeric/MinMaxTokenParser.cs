/*
 * Base parser for functions that reduce one or more numeric arguments to a single DslDecimal
 * through a static array method named by the subclass. Parse consumes the function name and open
 * parenthesis, then reads comma-separated DslDecimal arguments up to the close parenthesis. It
 * wraps them in a new array passed to that method.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public abstract class MinMaxTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public MinMaxTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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
            // Parsed with the last flag set to false and left unfiltered, unlike the averaging
            // parsers, so every parsed argument goes into the array.
            var arguments = parser.ParseArgumentsToDslDecimal(previousToken, NumberParameterName, commaToken, closeParenthesisToken, false);

            // An empty list raises a parser exception naming the function.
            if (arguments.Any())
            {
                var argumentsNewArray = Expression.NewArrayInit(typeof(DslDecimal), arguments);
                expression = Expression.Call(DslDecimalArrayMethod, argumentsNewArray);
            }
            else
                throw DslParser<T>.NewDslParserException($"The '{previousTokenDisplayName}' function requires at least one argument to be passed to it.", previousToken);

            return expression;
        }

        protected abstract MethodInfo DslDecimalArrayMethod { get; }
    }
}
