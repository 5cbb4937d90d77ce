#region Using Directives

using System.Linq.Expressions;

#endregion


namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Comparisons
{
    /// <summary>
    /// Describes an infix operator token that when applied will evaluate its arguments and return a boolean Dsl
    /// that is true when left is less than right; i.e. left &lt; right.
    /// </summary>
    public class LessThanTokenParser<T> : ComparisonOperatorTokenParser<T>
        where T : System.Enum
    {
        /// <summary>
        /// Gets the name of the method used to compare two objects.
        /// </summary>
        /// <value>The name of the operator method.</value>
        protected override string OperatorMethodName => "op_LessThan";

        /// <summary>
        /// Initializes a new instance of the <see cref="LessThanTokenParser{T}"/> class.
        /// </summary>
        /// <param name="openParenthesisToken">The open parenthesis token.</param>
        /// <param name="closeParenthesisToken">The close parenthesis token.</param>
        /// <param name="commaToken">The comma token.</param>
        public LessThanTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
            : base(openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        /// <summary>
        /// Creates the expression associated with the comparison.
        /// </summary>
        /// <param name="firstOperand">The first operand expression representing the operand on the left.</param>
        /// <param name="secondOperand">The second operand expression representing the operand on the right.</param>
        /// <param name="operatorToken">The operator token used to create this operator expression.</param>
        /// <returns>The resulting expression.</returns>
        protected override Expression ApplyOperator(Expression firstOperand, Expression secondOperand, DslToken<T> operatorToken)
        {
            // This binds to op_LessThan. For DslString, null sorts before any value, including the
            // empty string.
            return Expression.LessThan(firstOperand, secondOperand);
        }
    }
}
