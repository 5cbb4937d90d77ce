/*
 * Parses an averaging function over comma-separated numeric arguments. It compiles to the
 * DslDecimal sum of the non-null arguments divided by the count of all arguments. Arguments are
 * parsed with the last flag set to true and then filtered. Null entries therefore add nothing to
 * the sum but still count toward the divisor.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class AverageATokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";
        private static readonly MethodInfo dslDecimalSumArrayMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Sum), BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(DslDecimal[]) }, null);

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public AverageATokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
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

            // A parser exception is thrown when there are no arguments or every argument is null.
            if (notNullArguments.Any())
            {
                var argumentsNewArray = Expression.NewArrayInit(typeof(DslDecimal), notNullArguments);
                var sumMethod = Expression.Call(dslDecimalSumArrayMethod, argumentsNewArray);

                // The divisor includes null entries: for three arguments where one is null and the
                // other two sum to 9, the result is 9 / 3 = 3. Expression.Divide needs a division
                // operator defined on DslDecimal to build this.
                var numberOfItemsConstantDecimal = Expression.Constant(new DslDecimal(arguments.Count()));
                expression = Expression.Divide(sumMethod, numberOfItemsConstantDecimal);
            }
            else
                throw DslParser<T>.NewDslParserException($"The '{previousTokenDisplayName}' function requires at least one '{NumberParameterName}' parameter to be passed to it.", previousToken);

            return expression;
        }
    }
}
