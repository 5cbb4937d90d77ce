/*
 * Parses a parenthesised, comma-separated list of members, such as (A.[x], B.[y]), into a tuple
 * and turns it into a value expression through the calculation parser. Each element is parsed with
 * the parser's normal token dispatch and must come back as a constant holding a Member.
 * Dimensions, repeated dimensions and constant variable members are rejected with messages tied to
 * the opening token. It works only with a CalculationParser, because the final step calls that
 * parser's ValueExpressionForOlapMemberTuple.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Members
{
    public class CrossDimensionalTokenParser : ITokenParser<CalculationToken>
    {
        CalculationToken openParenthesisToken;
        CalculationToken closeParenthesisToken;
        CalculationToken commaToken;

        public CrossDimensionalTokenParser(
            CalculationToken openParenthesisToken, CalculationToken closeParenthesisToken,
            CalculationToken commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<CalculationToken> parser)
        {
            // A parser of any other type makes the cast null, which the contract check then
            // rejects.
            var calcParser = parser as CalculationParser;
            Contract.RequiresNotNull(calcParser, nameof(calcParser));
            // The opening token is kept so that every element-level error points at the start of
            // the reference.
            var startToken = calcParser.DiscardToken();
            calcParser.DiscardToken(openParenthesisToken);

            TypedOlapTuple<Member> typedTuple = new TypedOlapTuple<Member>();

            // The body runs before the close-parenthesis test, so at least one element is always
            // parsed after the open parenthesis.
            do
            {
                var memberExp = calcParser.ParseNextToken();
                if (!(memberExp is ConstantExpression constExp))
                {
                    throw DslParser<CalculationToken>.NewDslParserException(
                        $"Expected a constant member expression in the cross-dimensional reference but got an expression " +
                        $"of type '{memberExp.Type.Name}' instead.", startToken);
                }
                else if (constExp.Value is Dimension dim)
                {
                    throw DslParser<CalculationToken>.NewDslParserException(
                        $"Found a dimension '{dim.UniqueName}' without a member in a cross-dimensional reference. " +
                        $"Are you missing a 'dot'?", startToken);
                }
                else if (!(constExp.Value is Member member))
                {
                    throw DslParser<CalculationToken>.NewDslParserException(
                        $"Expected a constant expression with member as value in the cross-dimensional reference, " +
                        $"but got a value of type '{constExp.Value.GetType().Name}' instead.", startToken);
                }
                else if (typedTuple.Any(m => m.Dimension == member.Dimension))
                {
                    throw DslParser<CalculationToken>.NewDslParserException(
                        $"A cross-dimensional reference cannot include two members from the same dimension " +
                        $"('{member.Dimension.Caption}').",
                        startToken);
                }
                else if (member is ConstantVariableMember)
                {
                    throw DslParser<CalculationToken>.NewDslParserException(
                        $"A cross-dimensional reference cannot include constant variable members " +
                        $"('{member.UniqueName}'). Are you missing an arithmetic operator such as '*' or '/'?",
                        startToken);
                }
                else
                {
                    typedTuple.Add(member);
                    // After each member the next token must be a comma, which is consumed, or the
                    // close parenthesis, which is left for the loop condition and the discard
                    // after the loop.
                    var nextToken = calcParser.LookaheadFirst;
                    if (nextToken.Token == commaToken)
                    {
                        calcParser.DiscardToken(commaToken);
                    }
                    else if (nextToken.Token != closeParenthesisToken)
                    {
                        throw DslParser<CalculationToken>.NewDslParserException(
                            $"Expected either a comma or a close parenthesis within the cross-dimensional reference, " +
                            $"but found token '{nextToken.Token}' instead.",
                            nextToken);
                    }
                }
            }
            while (calcParser.LookaheadFirst.Token != closeParenthesisToken);
            calcParser.DiscardToken(closeParenthesisToken);
            return calcParser.ValueExpressionForOlapMemberTuple(Expression.Constant(typedTuple));
        }
    }
}
