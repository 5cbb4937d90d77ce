/*
 * Parses Value(Dimension) into a call that, when the built expression runs, picks from the
 * drill-through tuple the member belonging to that dimension. Parse checks that the argument
 * resolves to a Dimension constant; the lookup itself happens later, in
 * FindMemberOfDimensionInTuple.
 */
#region

using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    /// <summary>
    /// </summary>
    public class DrillToUrlTupleValueTokenParser : ITokenParser<DrillThroughToUrlToken>
    {
        private readonly DrillThroughToUrlToken openParenthesisToken;
        private readonly DrillThroughToUrlToken closeParenthesisToken;

        /// <summary>
        /// Found by name with Public | Static, so the method it targets must stay public and
        /// static.
        /// </summary>
        private static readonly MethodInfo FindMemberOfDimensionInTupleMethod =
                typeof(DrillToUrlTupleValueTokenParser).GetMethod("FindMemberOfDimensionInTuple",
                                                                  BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// </summary>
        public DrillToUrlTupleValueTokenParser(DrillThroughToUrlToken openParenthesisToken,
                                               DrillThroughToUrlToken closeParenthesisToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        /// <summary>
        /// </summary>
        /// <param name="parser"></param>
        /// <returns></returns>
        public virtual Expression Parse(DslParser<DrillThroughToUrlToken> parser)
        {
            parser.DiscardToken();
            parser.DiscardToken(openParenthesisToken, false);

            // Read before parsing, so the error message can quote the token as written.
            var lookahead = parser.LookaheadFirst;
            var elementExpr = parser.ParseNextToken() as ConstantExpression;
            Expression result;
            // Only a constant Dimension is accepted; a member, text or nested function fails here.
            if (elementExpr != null && typeof(Dimension).IsAssignableFrom(elementExpr.Type))
            {
                // parser.InputParameter supplies the tuple when the compiled expression is
                // invoked.
                result = System.Linq.Expressions.Expression.Call(FindMemberOfDimensionInTupleMethod,
                                                                 parser.InputParameter, elementExpr);
            }
            else
            {
                throw new DslParserException(
                        "Expected a dimension name to follow 'Value(' but found '" +
                        lookahead.Value +
                        "'.");
            }

            parser.DiscardToken(closeParenthesisToken, false);
            return result;
        }

        /// <summary>
        /// Dimensions are matched by UniqueName, not by reference: for a tuple holding
        /// [Region].[West] and [Product].[Bikes], Value([Product]) returns [Product].[Bikes].
        /// Elements that are not members are skipped, and only the first match is used.
        /// </summary>
        public static Member FindMemberOfDimensionInTuple(OlapTuple tuple, Dimension dimension)
        {
            var memberToReturn =
                    tuple.Elements.OfType<Member>().FirstOrDefault(member => member.Dimension.UniqueName == dimension.UniqueName);

            // No member of the requested dimension throws at evaluation time rather than at parse
            // time.
            if (memberToReturn == null)
            {
                throw new DslParserException("Unable to find a value at the drill through intersection for the requested dimension '" + dimension.UniqueName + "'.");
            }
            return memberToReturn;
        }
    }
}
