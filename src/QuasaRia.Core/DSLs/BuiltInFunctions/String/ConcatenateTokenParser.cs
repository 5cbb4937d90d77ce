/*
 * Parses a text function with a variable number of arguments. After the name and opening
 * parenthesis, it hands argument parsing to ParseArgumentsToDslString with the comma and closing
 * tokens. It packs the results into a DslString array and calls the static DslString.Concat on it.
 * An empty argument list is rejected with a parser exception instead.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class ConcatenateTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        private static readonly MethodInfo dslStringConcatArrayMethod = typeof(DslString).GetMethod(
            nameof(DslString.Concat),
            new[] {typeof(DslString[])}
        );

        public ConcatenateTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            Expression dslString;
            var functionNameToken = parser.DiscardToken();
            // The display name is taken up front and is used only in the error message below.
            var functionName = functionNameToken.Token.GetDisplayName();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);

            var arguments =
                parser.ParseArgumentsToDslString(functionNameToken, TextParameterName, commaToken, closeParenthesisToken);

            if (arguments.Any())
            {
                // For three arguments this builds new DslString[] { a, b, c }, which matches the
                // single array parameter of the Concat overload looked up above.
                var argumentsArray = Expression.NewArrayInit(typeof(DslString), arguments);
                dslString = Expression.Call(dslStringConcatArrayMethod, argumentsArray);
            }
            else
            {
                throw DslParser<T>.NewDslParserException("The '" + functionName +
                                                         "' function requires at least one argument to be passed to it.",
                    functionNameToken);
            }

            return dslString;
        }
    }
}
