using QuasaRia.Core.Helpers;
using Xunit;

namespace QuasaRia.Tests.Olap
{
    public class WildCardHelperTests
    {
        [Theory]
        [InlineData("AB100", "AB*", true)]
        [InlineData("ab100", "AB*", true)]
        [InlineData("AB100", "AB1?0", true)]
        [InlineData("XAB100", "AB*", false)]
        [InlineData("AB1.0", "AB1?", false)]
        [InlineData("A+B", "A+?", true)]
        public void WildcardMemberMatchesTheWholeCode(string code, string expression, bool expected)
        {
            Assert.True(WildCardHelper.HasWildcards(expression));
            Assert.Equal(expected, WildCardHelper.IsMatch(code, expression));
        }

        [Fact]
        public void PlainTextHasNoWildcards()
        {
            Assert.False(WildCardHelper.HasWildcards("AB100"));
        }
    }
}
