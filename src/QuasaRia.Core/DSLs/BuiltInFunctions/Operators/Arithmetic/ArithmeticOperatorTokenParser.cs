/*
 * Base parser for prefix arithmetic operators written as an operator token followed by a
 * parenthesised operand list. The form is op(a, b) or, where a subclass allows it, op(a). Parse
 * reads the first operand, then peeks at the next token to decide whether a second operand
 * follows. It hands the operand expressions to the matching ApplyOperator overload of the
 * subclass.
 */
using System;
using System.Linq.Expressions;
using QuasaRia.Core.Extensions;


namespace QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic
{
    public abstract class ArithmeticOperatorTokenParser<T> : ITokenParser<T> where T :Enum
    {
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public ArithmeticOperatorTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            Expression expression;
            var arithmeticOperatorToken = parser.DiscardToken();

            parser.DiscardToken(openParenthesisToken, true);
            var operand1 = parser.ParseNextTokenToDslDecimal(arithmeticOperatorToken, "left operand");

            // A comma selects the binary form. Without one, only subclasses that set SupportsUnary
            // to true get the one-operand form. All others fail with an exception giving the
            // operator's one-based position, so StartIndex 4 is reported as position 5.
            if (parser.LookaheadFirst.Token.Equals(commaToken))
            {
                parser.DiscardToken(commaToken, true);
                var operand2 = parser.ParseNextTokenToDslDecimal(arithmeticOperatorToken, "right operand");
                expression = ApplyOperator(operand1, operand2);
            }
            else if (SupportsUnary)
                expression = ApplyOperator(operand1);
            else
                throw new DslParserException($"Found {arithmeticOperatorToken.Token.GetDisplayName()} operator '{arithmeticOperatorToken.Value}' at position {arithmeticOperatorToken.StartIndex + 1} but only one operand for it instead of two.");

            parser.DiscardToken(closeParenthesisToken, true);

            return expression;
        }

        protected abstract Expression ApplyOperator(Expression left, Expression right);
        protected abstract Expression ApplyOperator(Expression operand);
        protected virtual bool SupportsUnary => false;
    }
}
