/*
 * Parses an averaging function over comma-separated numeric arguments. It compiles to the static
 * DslDecimal array Average method, called on the non-null arguments only. Null entries are dropped
 * before the array is built.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class AverageTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";
        /// <summary>
        /// Resolved as the public static overload taking DslDecimal[].
        /// </summary>
        private static readonly MethodInfo dslDecimalAverageArrayMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Average), BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(DslDecimal[]) }, null);

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public AverageTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            var arguments = parser.ParseArgumentsToDslDecimal(previousToken, NumberParameterName, commaToken, closeParenthesisToken, true);
            var notNullArguments = arguments.Where(_ => _ != null).ToList();
            // There are three outcomes. Any non-null argument gives an Average call; for arguments
            // 2, null and 4 the array holds only 2 and 4. Arguments that are all null give the
            // constant zero. No arguments at all give a parser exception.
            if (notNullArguments.Any())
            {
                var argumentsNewArray = Expression.NewArrayInit(typeof(DslDecimal), notNullArguments);
                expression = Expression.Call(dslDecimalAverageArrayMethod, argumentsNewArray);
            }
            else if (arguments.Any())
                expression = Expression.Constant(DslDecimal.Zero);
            else
                throw DslParser<T>.NewDslParserException($"The '{previousTokenDisplayName}' function requires at least one argument to be passed to it.", previousToken);

            return expression;
        }
    }
}
