using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Entities;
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

        /// <summary>
        /// Orders with a wildcard and an exact type mapping for Amount; Store links to Region directly and through City.
        /// </summary>
        private const string PlanningCatalog = @"<Catalog xmlns=""http://www.quasaria.uk/Catalog"" name=""Plan"" version=""1"">
  <PhysicalSchema>
    <Tables><Table name=""Orders"" table=""Orders"" /><Table name=""Stores"" table=""Stores"" /><Table name=""Cities"" table=""Cities"" /><Table name=""Regions"" table=""Regions"" /></Tables>
    <Relationships>
      <Relationship name=""Store_Region"" table=""Stores"" foreignTable=""Regions"" joinType=""Left""><LinkCriteria><ColumnsEqual leftColumn=""RegionId"" rightColumn=""Id"" /></LinkCriteria></Relationship>
      <Relationship name=""Store_City"" table=""Stores"" foreignTable=""Cities"" joinType=""Left""><LinkCriteria><ColumnsEqual leftColumn=""CityId"" rightColumn=""Id"" /></LinkCriteria></Relationship>
      <Relationship name=""City_Region"" table=""Cities"" foreignTable=""Regions"" joinType=""Left""><LinkCriteria><ColumnsEqual leftColumn=""RegionId"" rightColumn=""Id"" /></LinkCriteria></Relationship>
    </Relationships>
    <DataTypeMappings>
      <DataTypeMapping column=""Amount"" dataType=""Double"" planningType=""float"" />
      <DataTypeMapping table=""Orders"" column=""Amount"" dataType=""Decimal"" planningType=""decimal(18,2)"" />
    </DataTypeMappings>
  </PhysicalSchema>
  <Dimensions>
    <DataDimension name=""Store"" table=""Stores""><MemberCaption codeColumn=""Id"" captionColumn=""Name"" />
      <DimensionLinks><DimensionLink dimension=""Region"" relationship=""Store_Region"" /><DimensionLink dimension=""City"" relationship=""Store_City"" /></DimensionLinks>
    </DataDimension>
    <DataDimension name=""City"" table=""Cities""><MemberCaption codeColumn=""Id"" captionColumn=""Name"" />
      <DimensionLinks><DimensionLink dimension=""Region"" relationship=""City_Region"" /></DimensionLinks>
    </DataDimension>
    <DataDimension name=""Region"" table=""Regions""><MemberCaption codeColumn=""Id"" captionColumn=""Name"" /></DataDimension>
  </Dimensions>
</Catalog>";

        private static void InitializeContainer()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging();
            services.AddSingleton(new MappingsBuilder().AddProfile<QuasaRia.Core.Engine.ClassMappings>().Build());
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        private static CatalogProvider Provider(string dimensionTable, string catalog = Catalog)
        {
            InitializeContainer();
            var dataSource = new SQLiteDatabaseConnection(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db")) { Name = "Shop" };
            return new CatalogProvider(dataSource, new CatalogXmlNavigator(string.Format(catalog, dimensionTable), true), null);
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
        public void ModuleWithoutColorsLoadsWithTheDefaultColors()
        {
            var provider = Provider("Regions", Catalog.Replace(@" backgroundColorHexCode=""#60f"" textColorHexCode=""#fff""", ""));

            Assert.Equal(("#6600ff", "#ffffff"), (provider.AllModules().Single().BackgroundColorHexCode, provider.AllModules().Single().TextColorHexCode));
        }

        [Fact]
        public void PlanningProviderPrefersExactTypeMappingsAndFindsEachLinkPath()
        {
            InitializeContainer();
            var provider = new PlanningCatalogProvider(new PlanningDatabaseConnection { Name = "Planning", PlanningSchemaName = "plan" }, new CatalogXmlNavigator(PlanningCatalog, true), null);

            var amount = new Column(new Table("plan", "Orders"), "Amount");
            Assert.Equal("decimal(18,2)", provider.MappedPlanningDataTypeSpecification(amount));
            Assert.Equal(typeof(decimal), provider.MappedDataSourceDataType(amount));
            var paths = provider.FindAllLinksToDimension(new[] { new DimensionLink { TargetDimensionName = "Store" } }, "Region");
            Assert.Equal(new[] { "Store>Region", "Store>City>Region" }, paths.Select(p => string.Join(">", p.Select(l => l.TargetDimensionName))));
        }

        [Fact]
        public void ResetClonedDimensionOwnsItsAttributes()
        {
            var provider = Provider("Regions");
            var dimension = (DataDimension)provider.Dimension("Region");
            dimension.Attributes.Add(new QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.Attribute { Dimension = dimension });
            var clone = (DataDimension)dimension.Clone();

            clone.ResetNonPersistables(provider, null);

            Assert.Same(clone, clone.Attributes.Single().Dimension);
        }

        [Fact]
        public void CatalogWithAnUnknownTableIsRefusedWithItsMessage()
        {
            var exception = Assert.Throws<CatalogValidationException>(() => Provider("Invoices"));

            Assert.Contains("The DataDimension named 'Region' has a table named 'Invoices' which does not exist in the list of tables in the PhysicalSchema.", exception.ValidationErrors);
        }
    }
}
