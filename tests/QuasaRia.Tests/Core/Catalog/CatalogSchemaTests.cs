using QuasaRia.Core.Catalog;
using Xunit;

namespace QuasaRia.Tests.Core.Catalog
{
    public class CatalogSchemaTests
    {
        private const string Start = "<Catalog xmlns=\"http://www.quasaria.uk/Catalog\" name=\"Sales\" version=\"2.5\">";

        [Fact]
        public void CatalogWithItsSectionsIsValid()
        {
            var navigator = new CatalogXmlNavigator(Start + "<Cubes><Cube name=\"c\"/></Cubes><PhysicalSchema><Tables/></PhysicalSchema></Catalog>", true);

            Assert.Equal("Sales", navigator.CatalogName);
        }

        [Fact]
        public void UnknownSectionIsRefused()
        {
            Assert.Throws<CatalogValidationException>(() => CatalogXmlNavigator.ValidateCatalogAgainstSchema(Start + "<Unknown/></Catalog>"));
        }
    }
}
