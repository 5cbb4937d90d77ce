using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.IoC;
using Xunit;

namespace QuasaRia.Tests.Catalog
{
    /// <summary>
    /// A catalog loaded as the data provider collection loads it: a navigator validated against the schema, then a provider over a SQLite source.
    /// </summary>
    [Collection("IocContainer")]
    public class CatalogProviderTests
    {
        /// <summary>
        /// The shop catalog the catalog and report-run tests share; {0} is the Region dimension's table.
        /// </summary>
        internal const string Catalog = @"<Catalog xmlns=""http://www.quasaria.uk/Catalog"" name=""Shop"" version=""1"">
  <Modules><Module name=""Sales"" caption=""Sales"" shortCode=""SA"" backgroundColorHexCode=""#60f"" textColorHexCode=""#fff"" /></Modules>
  <PhysicalSchema>
    <Tables><Table name=""Orders"" table=""Orders"" /><Table name=""Regions"" table=""Regions"" /></Tables>
    <Relationships>
      <Relationship name=""Orders_Region"" table=""Orders"" foreignTable=""Regions"" joinType=""Left"">
        <LinkCriteria><ColumnsEqual leftColumn=""RegionId"" rightColumn=""Id"" /></LinkCriteria>
      </Relationship>
    </Relationships>
  </PhysicalSchema>
  <Dimensions><DataDimension name=""Region"" table=""{0}""><MemberCaption codeColumn=""Id"" captionColumn=""Name"" /></DataDimension></Dimensions>
  <MeasureGroups>
    <SingleTableMeasureGroup name=""OrderFacts"" table=""Orders"">
      <Measures><Measure name=""Amount"" column=""Amount"" aggregator=""Sum"" /></Measures>
      <DimensionLinks><DimensionLink dimension=""Region"" relationship=""Orders_Region"" /></DimensionLinks>
    </SingleTableMeasureGroup>
  </MeasureGroups>
  <Cubes>
    <Cube name=""Sales"" caption=""Sales"">
      <Modules><Module name=""Sales"" /></Modules>
      <MeasuresDimensionProperties dimensionName=""Measures"" />
      <Queries><MeasuresQueryGroup><MeasureGroups><MeasureGroup name=""OrderFacts"" /></MeasureGroups></MeasuresQueryGroup></Queries>
    </Cube>
  </Cubes>
</Catalog>";

        private static CatalogProvider Provider(string dimensionTable)
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var dataSource = new SQLiteDatabaseConnection(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db")) { Name = "Shop" };
            return new CatalogProvider(dataSource, new CatalogXmlNavigator(string.Format(Catalog, dimensionTable), true), null);
        }

        [Fact]
        public void ProviderLooksUpCubesMeasureGroupsAndRelationships()
        {
            var provider = Provider("Regions");

            Assert.Equal(new[] { "Sales" }, provider.GetCubeUniqueNames());
            Assert.True(provider.HasCube("sales"));
            Assert.Equal("Sales", provider.AllModules().Single().Caption);
            var measureGroup = Assert.IsType<SingleTableMeasureGroup>(provider.MeasureGroup("OrderFacts"));
            Assert.Equal("Orders", measureGroup.TableName);
            Assert.Equal("Amount", measureGroup.Measures.Single().ColumnName);
            Assert.Equal("Region", measureGroup.DimensionLinks.Single().TargetDimensionName);
            var criteria = Assert.IsType<ColumnsEqual>(provider.Relationship("Orders_Region").LinkCriteria.Single());
            Assert.Equal(("Orders", "Regions"), (criteria.LeftTableName, criteria.RightTableName));
            Assert.Null(provider.Dimension("Unknown"));
            Assert.Null(provider.Relationship("Unknown"));
        }

        [Fact]
        public void CatalogWithAnUnknownTableIsRefusedWithItsMessage()
        {
            var exception = Assert.Throws<CatalogValidationException>(() => Provider("Invoices"));

            Assert.Contains("The DataDimension named 'Region' has a table named 'Invoices' which does not exist in the list of tables in the PhysicalSchema.", exception.ValidationErrors);
        }
    }
}
