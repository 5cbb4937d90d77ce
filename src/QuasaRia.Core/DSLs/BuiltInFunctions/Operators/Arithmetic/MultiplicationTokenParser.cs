/*
 * Builds a binary multiplication of the two operands; Expression.Multiply looks up the
 * multiplication operator of the operand type.
 */
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic
{
    public class MultiplicationTokenParser<T> : ArithmeticOperatorTokenParser<T> where T : Enum
    {
        public MultiplicationTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) :
            base(openParenthesisToken, closeParenthesisToken, commaToken) { }

        protected override Expression ApplyOperator(Expression left, Expression right)
        {
            return Expression.Multiply(left, right);
        }

        /// <summary>
        /// The base leaves SupportsUnary false, so a lone operand fails in Parse before this is
        /// reached; this method throws as well.
        /// </summary>
        protected override Expression ApplyOperator(Expression operand)
        {
            throw new DslParserException("Found a multiplication operator '*' but only one operand for it instead of two.");
        }
    }
}
