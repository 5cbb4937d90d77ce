#region Using Directives

using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

#endregion


namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Comparisons
{
    /// <summary>
    /// Describes an infix operator token that when applied will evaluate its arguments and return a boolean Dsl
    /// basis on some criteria.
    /// </summary>
    public abstract class ComparisonOperatorTokenParser<T> : ITokenParser<T>
        where T : System.Enum
    {
        /// <summary>
        /// Represents the DslBoolean bool constructor
        /// </summary>
        private static readonly ConstructorInfo dslBooleanBoolConstructor = typeof(DslBoolean).GetConstructor(new[] { typeof(bool) });

        private readonly T openParenthesisToken;

        private readonly T closeParenthesisToken;

        private readonly T commaToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonOperatorTokenParser{T}"/> class.
        /// </summary>
        /// <param name="openParenthesisToken">The open parenthesis token.</param>
        /// <param name="closeParenthesisToken">The close parenthesis token.</param>
        /// <param name="commaToken">The comma token.</param>
        public ComparisonOperatorTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        /// <summary>
        /// Gets the name of the method used to compare two objects.
        /// </summary>
        /// <value>The name of the operator method.</value>
        protected abstract string OperatorMethodName { get; }

        /// <summary>
        /// Parses this token and returns the expression.
        /// </summary>
        /// <param name="parser">The parser that is driving the token evaluation.</param>
        /// <returns>
        /// An Expression representing this token.
        /// </returns>
        public Expression Parse(DslParser<T> parser)
        {
            // The operator token is consumed first; it is kept only to report errors.
            DslToken<T> operatorToken = parser.DiscardToken();

            // Make sure the next token is an opening parenthesis
            parser.DiscardToken(this.openParenthesisToken);

            // Build the first argument expression - the left side of the comparison
            Expression firstOperand = parser.ParseNextToken();
            Contract.RequiresNotNull(firstOperand, nameof(firstOperand));

            // Make sure the next token is a comma token
            parser.DiscardCommaToken(this.commaToken, operatorToken, "left operand");

            // Build the second argument expression - the right side of the comparison
            Expression secondOperand = parser.ParseNextToken();
            Contract.RequiresNotNull(secondOperand, nameof(secondOperand));

            // Make sure the next token is a closing parenthesis
            parser.DiscardCloseParenthesisToken(this.closeParenthesisToken, operatorToken);

            // No implicit conversion is attempted, so mixing types is a parse error rather than a
            // runtime one.
            if (firstOperand.Type != secondOperand.Type)
            {
                string typeAName = firstOperand.Type.DisplayName();
                string typeBName = secondOperand.Type.DisplayName();
                throw DslParser<T>.NewDslParserException(
                    $"The {operatorToken.Token.GetDisplayName()} comparison operator '{operatorToken.Value}' at position {operatorToken.StartIndex + 1} requires its operands to be of the same type, but one is '{typeAName}', the other is '{typeBName}'.",
                    operatorToken);
            }

            // This checks for a user-defined operator by its CLR name, so primitive operand types
            // such as bool, which have no op_ method, are rejected here too.
            if (firstOperand.Type.GetMethod(this.OperatorMethodName, BindingFlags.Public | BindingFlags.Static) == null)
            {
                throw DslParser<T>.NewDslParserException(
                    $"The {operatorToken.Token.GetDisplayName()} comparison operator '{operatorToken.Value}' at position {operatorToken.StartIndex + 1} cannot compare the type '{firstOperand.Type.Name}'.",
                    operatorToken);
            }

            // A DslString operator already returns DslBoolean, so only results of another type are
            // wrapped.
            Expression result = this.ApplyOperator(firstOperand, secondOperand, operatorToken);
            if (result.Type != typeof(DslBoolean))
            {
                // This assumes the result is a plain bool, the only argument type the wrapped
                // constructor accepts.
                return Expression.New(ComparisonOperatorTokenParser<T>.dslBooleanBoolConstructor, result);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Creates the expression associated with the comparison.
        /// </summary>
        /// <param name="firstOperand">The first operand expression representing the operand on the left.</param>
        /// <param name="secondOperand">The second operand expression representing the operand on the right.</param>
        /// <param name="operatorToken">The operator token used to create this operator expression.</param>
        /// <returns>The resulting expression.</returns>
        protected abstract Expression ApplyOperator(Expression firstOperand, Expression secondOperand, DslToken<T> operatorToken);
    }
}
