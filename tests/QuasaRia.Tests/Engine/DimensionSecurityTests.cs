using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.Schema.Lookups;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Security.SecurityInfo;
using Xunit;

namespace QuasaRia.Tests.Engine
{
    [Collection("IocContainer")]
    public class DimensionSecurityTests
    {
        private const string Catalog = @"<Catalog xmlns=""http://www.quasaria.uk/Catalog"" name=""Shop"" version=""1"">
  <Modules><Module name=""Sales"" caption=""Sales"" shortCode=""SA"" backgroundColorHexCode=""#60f"" textColorHexCode=""#fff"" /></Modules>
  <PhysicalSchema>
    <Tables><Table name=""Orders"" table=""Orders"" /><Table name=""Regions"" table=""Regions"" /></Tables>
    <Relationships>
      <Relationship name=""Orders_Region"" table=""Orders"" foreignTable=""Regions"" joinType=""Left"">
        <LinkCriteria><ColumnsEqual leftColumn=""RegionId"" rightColumn=""Id"" /></LinkCriteria>
      </Relationship>
    </Relationships>
  </PhysicalSchema>
  <Dimensions>
    <DataDimension name=""Region"" table=""Regions""><MemberCaption codeColumn=""Id"" captionColumn=""Name"" />
      <Members><FilterDimensions><Dimension name=""Channel"" /><Dimension name=""Country"" /></FilterDimensions></Members></DataDimension>
    <DataDimension name=""Country"" table=""Regions""><MemberCaption codeColumn=""Country"" captionColumn=""Country"" /></DataDimension>
    <DataDimension name=""Channel"" table=""Regions""><MemberCaption codeColumn=""Channel"" captionColumn=""Channel"" /></DataDimension>
  </Dimensions>
  <MeasureGroups>
    <SingleTableMeasureGroup name=""OrderFacts"" table=""Orders"">
      <Measures><Measure name=""Amount"" column=""Amount"" aggregator=""Sum"" /></Measures>
      <DimensionLinks><DimensionLink dimension=""Region"" relationship=""Orders_Region"" /><DimensionLink dimension=""Country"" relationship=""Orders_Region"" /><DimensionLink dimension=""Channel"" relationship=""Orders_Region"" /></DimensionLinks>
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
        /// A rule on two dimensions reaches the member list of a dimension they both filter, in whatever order the rule lists them.
        /// </summary>
        [Fact]
        public void RuleOnSeveralFilterDimensionsIsAppliedToTheMemberList()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            var data = new SQLiteDatabaseConnection(file) { Name = "Shop" };
            using var run = new ReportRunTests(services => services.AddSingleton<IDataProviderCollection>(_ => new ReportRunTests.ShopDataProviders(data, Catalog)));
            try
            {
                data.ExecuteNonSelectQuery("CREATE TABLE Regions (Id TEXT, Name TEXT, Country TEXT, Channel TEXT); CREATE TABLE Orders (RegionId TEXT, Amount REAL); INSERT INTO Regions VALUES ('N', 'North', 'UK', 'Web'), ('P', 'Paris', 'FR', 'Shop')", new QueryParameterCollection(data), CancellationToken.None);
                var dataProviders = IocContainer.Instance.Get<IDataProviderCollection>();
                dataProviders.Refresh();
                var schema = new OlapReport("Sales", "Sales", new[] { new SchemaIdentifier { Name = "Shop", Version = 1 } }, dataProviders, new SecurityInfoStub()).Schema;
                // The rule lists Country before Channel; the catalog lists Region's filter dimensions the other way round.
                var rule = new CompoundSelection();
                foreach (var (dimension, code) in new[] { ("[Country]", "UK"), ("[Channel]", "Web") })
                {
                    var selection = new SingleDimensionSelection(schema.GetDimension("Sales", dimension));
                    selection.Add(schema.GetMember("Sales", dimension + ".[" + code + "]", false));
                    rule.AddSelection(selection);
                }
                var user = new User { Name = "ann" };
                user.AddDimensionSecurityItem(new DimensionSecurityItem { Name = "UK web", Selection = rule });
                var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                repository.RepositoryObjects.Save(repository.Folders.GetSpecialFolder(FolderType.SecurityUsers).Id.ToString(), user, new SystemUser());
                var securityInfo = new SecurityInfoStub(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()), new Claim(ClaimTypes.Name, "ann") }, "Test")));
                var report = new OlapReport("Sales", "Sales", new[] { new SchemaIdentifier { Name = "Shop", Version = 1 } }, dataProviders, securityInfo);
                report.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(report, securityInfo));

                var args = new GetMembersArgs("Sales", report.Schema.GetDimension("Sales", "[Region]"), Enumerable.Empty<ISelection>());
                report.Schema.GetMembers(args);

                Assert.Equal(new[] { "[Country]", "[Channel]" }, args.DimensionSecuritySelections.Single().Dimensions.Select(d => d.UniqueName));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A security rule on a lookup dimension still narrows its member list when a report selection also picks its members.
        /// </summary>
        [Fact]
        public void EverySelectionOnALookupDimensionRestrictsItsMembers()
        {
            var address = new LookupDimension { UniqueName = "[Address]" };
            address.CodeAttributeDimension = address.CaptionAttributeDimension = new LookupAttributeDimension { UniqueName = "[Address].[Code]", ParentDimension = address };
            address.SetMembers(new[] { "A", "B", "C" }.Select(c => (DimensionMember)address.CreateNonDatabaseMember(new Variant(c), new Variant(c))).ToList());
            var report = new SingleDimensionSelection(address);
            var rule = new SingleDimensionSelection(address);
            report.AddRange(address.Members.Where(m => m.UniqueName != "[Address].[C]"));
            rule.AddRange(address.Members.Where(m => m.UniqueName != "[Address].[A]"));

            var members = new LookupDimensionHelper(address, new ISelection[] { report, rule }).GetFilteredMembers(address);

            Assert.Equal(new[] { "[Address].[B]" }, members.Select(m => m.UniqueName));
        }
    }
}
