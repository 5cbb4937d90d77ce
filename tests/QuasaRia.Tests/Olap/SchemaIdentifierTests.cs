using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Schema;
using Xunit;

namespace QuasaRia.Tests.Olap
{
    public class SchemaIdentifierTests
    {
        [Fact]
        public void CompatibleCatalogsMatchNameWithoutCaseAndVersionExactly()
        {
            var compatibleCatalogs = new UniqueList<SchemaIdentifier> { new SchemaIdentifier { Name = "Sales", Version = 4.1 } };

            // UniqueList.Contains itself (it looks up by hash code), not xunit's item-by-item Equals.
#pragma warning disable xUnit2017
            Assert.True(compatibleCatalogs.Contains(new SchemaIdentifier { Name = "SALES", Version = 4.1 }));
            Assert.False(compatibleCatalogs.Contains(new SchemaIdentifier { Name = "Sales", Version = 4.2 }));
#pragma warning restore xUnit2017
        }
    }
}
