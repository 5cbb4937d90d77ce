using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Selections;
using Xunit;

namespace QuasaRia.Tests.Olap
{
    /// <summary>
    /// A filter typed as text becomes selected members: plain codes, bracketed codes holding commas, wildcards, ranges and the negation flag.
    /// </summary>
    public class SelectionExpressionTests
    {
        private static ExpressionParserResult Parse(string expression) =>
            new ExpressionParser(new ExpressionParserConfiguration { RetrieveMembersFromDatabase = false }).ParseExpression(expression, new DataDimension { UniqueName = "[Region]" });

        [Fact]
        public void ExpressionBecomesMembers()
        {
            var result = Parse("North, [A,B], AB*, A:C, <Negate>");

            Assert.Empty(result.ValidationErrors);
            Assert.True(result.Negate);
            Assert.Collection(result.Members,
                m => Assert.Equal("North", m.CodeValue.GetValueAsString()),
                m => Assert.Equal("A,B", m.CodeValue.GetValueAsString()),
                m => Assert.True(Assert.IsType<WildCardMember>(m).Contains(Parse("AB12").Members[0])),
                m => Assert.Equal("C", Assert.IsType<RangeMember>(m).EndMember.CodeValue.GetValueAsString()));
            Assert.Equal("North, [A,B]", ExpressionParser.ToExpression(result.Members.GetRange(0, 2)));
        }

        [Fact]
        public void EmptyExpressionIsRefusedWhenNotAllowed()
        {
            Assert.Equal(new[] { "Expression cannot be empty." }, Parse(" ").ValidationErrors);
        }
    }
}
