/*
 * Accepts both forms: op(a, b) compiles to a - b and op(a) to -a, each using the operand type's
 * operators.
 */
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic
{
    public class SubtractionTokenParser<T> : ArithmeticOperatorTokenParser<T> where T : Enum
    {
        public SubtractionTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) :
           base(openParenthesisToken, closeParenthesisToken, commaToken) { }

        protected override Expression ApplyOperator(Expression left, Expression right)
        {
            return Expression.Subtract(left, right);
        }

        protected override Expression ApplyOperator(Expression operand)
        {
            return Expression.Negate(operand);
        }

        /// <summary>
        /// Setting this to true lets the base call the one-operand ApplyOperator when no comma
        /// follows the first operand.
        /// </summary>
        protected override bool SupportsUnary => true;
    }
}
