#region Using Directives

using System.Linq.Expressions;

#endregion

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic
{
    /// <summary>
    /// Describes an operator token that will add one operand to another, or produce a unary positive operand, and
    /// produce a resulting Dsl type.
    /// </summary>
    public class AdditionTokenParser<T> : ArithmeticOperatorTokenParser<T>
        where T : System.Enum
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdditionTokenParser{T}"/> class.
        /// </summary>
        /// <param name="openParenthesisToken">The open parenthesis token.</param>
        /// <param name="closeParenthesisToken">The close parenthesis token.</param>
        /// <param name="commaToken">The comma token.</param>
        public AdditionTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
            : base(openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        /// <summary>
        /// Creates the expression associated with the arithmetic operator.
        /// </summary>
        /// <param name="left">The first operand expression representing the operand on the left.</param>
        /// <param name="right">The second operand expression representing the operand on the right.</param>
        /// <returns>
        /// The resulting expression.
        /// </returns>
        protected override Expression ApplyOperator(Expression left, Expression right)
        {
            // Expression.Add throws at parse time if the operand types define no addition operator
            // for this pair.
            return Expression.Add(left, right);
        }

        /// <summary>
        /// Creates the expression associated with a unary application of the arithmetic operator.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <returns>
        /// The resulting expression.
        /// </returns>
        protected override Expression ApplyOperator(Expression operand)
        {
            // Unary plus is the identity, so the operand expression is returned untouched and
            // keeps its type.
            return operand;
        }

        /// <summary>
        /// Gets a value indicating whether this operator parser supports unary application.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the operator supports unary application; otherwise, <c>false</c>.
        /// </value>
        protected override bool SupportsUnary => true;
    }
}
