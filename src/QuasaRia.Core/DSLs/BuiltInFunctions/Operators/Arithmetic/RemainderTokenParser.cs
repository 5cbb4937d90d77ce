/*
 * Builds a binary remainder with Expression.Modulo, which uses the % operator of the operand type.
 */
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic
{
    public class RemainderTokenParser<T> : ArithmeticOperatorTokenParser<T> where T : Enum
    {
        public RemainderTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) :
            base(openParenthesisToken, closeParenthesisToken, commaToken) { }

        protected override Expression ApplyOperator(Expression left, Expression right)
        {
            return Expression.Modulo(left, right);
        }

        /// <summary>
        /// With SupportsUnary false, the base reports the missing operand before calling this;
        /// calling it throws too.
        /// </summary>
        protected override Expression ApplyOperator(Expression operand)
        {
            throw new DslParserException("Found a remainder operator '%' but only one operand for it instead of two.");
        }
    }
}
