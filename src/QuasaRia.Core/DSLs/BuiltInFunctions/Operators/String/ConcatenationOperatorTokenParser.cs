#region Using Directives

using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.Data;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

#endregion


namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.String
{
    /// <summary>
    /// Describes an operator token that will concatenate two operands together producing a resulting Dsl string.
    /// </summary>
    public class ConcatenationOperatorTokenParser<T> : ITokenParser<T>
        where T : System.Enum
    {
        /// <summary>
        /// Represents the Concat method of the DslString type
        /// </summary>
        private static readonly MethodInfo dslStringConcatMethod = typeof(DslString).GetMethod(nameof(DslString.Concat), new[] { typeof(DslString[]) });

        private readonly T openParenthesisToken;

        private readonly T closeParenthesisToken;

        private readonly T commaToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcatenationOperatorTokenParser{T}"/> class.
        /// </summary>
        /// <param name="openParenthesisToken">The open parenthesis token.</param>
        /// <param name="closeParenthesisToken">The close parenthesis token.</param>
        /// <param name="commaToken">The comma token.</param>
        public ConcatenationOperatorTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        /// <summary>
        /// Parses this token and returns the expression.
        /// </summary>
        /// <param name="parser">The parser that is driving the token evaluation.</param>
        /// <returns>
        /// An Expression representing this token.
        /// </returns>
        public Expression Parse(DslParser<T> parser)
        {
            // This consumes the operator token itself, which is kept for error messages about its
            // position.
            DslToken<T> operatorToken = parser.DiscardToken();

            // Make sure the next token is an opening parenthesis token
            parser.DiscardToken(this.openParenthesisToken);

            // Build the Dsl token expression we need to concatenate to
            Expression left = parser.ParseNextTokenToDslString();

            // Make sure the next token is a comma token
            parser.DiscardCommaToken(this.commaToken, operatorToken, "left operand");

            // Build the Dsl token expression we need to concatenate from
            Expression right = parser.ParseNextTokenToDslString();

            // Make sure the next token is a closing parenthesis
            parser.DiscardCloseParenthesisToken(this.closeParenthesisToken, operatorToken);

            // Put the L and the R into an array to match the Concat method's parameter
            NewArrayExpression newArrayExpression = Expression.NewArrayInit(typeof(DslString), left, right);
            return Expression.Call(ConcatenationOperatorTokenParser<T>.dslStringConcatMethod, newArrayExpression);
        }
    }
}
