using System;
using System.IO;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.Applications;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.Helpers.Formatting;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Logging;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Currencies;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Database;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Threading;
using QuasaRia.SharedClientServices.Logging;
using Xunit;

namespace QuasaRia.Tests.Engine
{
    /// <summary>
    /// Reports run through OlapReportRunner and the engine over a SQLite database, with the container set up as the programs do.
    /// </summary>
    [Collection("IocContainer")]
    public class ReportRunTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLiteDatabaseConnection database;

        public ReportRunTests() : this(null)
        {
        }

        /// <summary>
        /// With further services, as a program adds its own to the engine's (the WorkerService its scheduler's).
        /// </summary>
        internal ReportRunTests(Action<IServiceCollection> moreServices)
        {
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.WorkerService, "Worker Service", "Worker Service", false, "", null));
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            var configuration = new ConfigurationBuilder().Build();
            services.AddLogging().AddCoreLoggingServices(configuration).AddSingleton<IAppSettings>(new AppSettings(configuration));
            DbProviderFactoryCollection.RegisterInIoC(services);
            DbProviderFactoryCollection.UseSQLite();
            services.AddSingleton(new MappingsBuilder().AddProfile<QuasaRia.Core.Engine.ClassMappings>().Build());
            new IocLoader(services).RegisterServicesFromIocModules(new QuasaRiaIocModule[] { new QuasaRia.Core.Olap.IocModule(), new QuasaRia.Core.Engine.IocModule() });
            // The programs take planning settings, data providers and the repository from the server API (007); no planning here, and the rest over SQLite.
            services.AddTransient<IPlanningSettingsProvider>(_ => null);
            services.AddColumnProvider(true);
            services.AddSingleton<IDataProviderCollection>(_ => new ShopDataProviders(this.database));
            services.AddSingleton<IQuasaRiaRepository>(_ => new DatabaseRepository(this.database));
            this.database = new SQLiteDatabaseConnection(this.file) { Name = "Repository" };
            moreServices?.Invoke(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            ((DatabaseRepository)IocContainer.Instance.Get<IQuasaRiaRepository>()).Upgrade();
            StaticLoggerFactory.SetLoggerFactory(IocContainer.Instance.Get<ILoggerFactory>());
        }

        public void Dispose() => File.Delete(this.file);

        /// <summary>
        /// The connections, catalog and data source a server would hand out, loaded as the collection loads them
        /// (the shop catalog unless another is given).
        /// </summary>
        internal class ShopDataProviders : DataProviderCollection
        {
            private readonly DataSource dataSource;
            private readonly string catalogXml;

            public ShopDataProviders(DataSource dataSource, string catalogXml = null) : base(IocContainer.Instance.Get<ColumnProvider>(), IocContainer.Instance.Get<IDataProviderFactory>(), null, NullLogger.Instance)
            {
                this.dataSource = dataSource;
                this.catalogXml = catalogXml ?? string.Format(QuasaRia.Tests.Catalog.CatalogProviderTests.Catalog, "Regions");
            }

            public override RefreshDataProvidersResult Refresh()
            {
                var catalog = new QuasaRia.Core.Data.Connections.Catalogs.Catalog { Name = "Shop", FilePath = "Shop.xml", CatalogXml = this.catalogXml };
                this.LoadDataProviders(new[] { new Connection { Name = "Shop", CatalogId = catalog.Id, DataSourceId = this.dataSource.Id } }, new[] { catalog }, new[] { this.dataSource });
                return new RefreshDataProvidersResult { Loaded = true };
            }
        }

        internal OlapReport SalesReport(bool withRows)
        {
            Sql("CREATE TABLE Regions (Id TEXT, Name TEXT); CREATE TABLE Orders (RegionId TEXT, Amount REAL)");
            Sql("INSERT INTO Regions VALUES ('N', 'North'), ('S', 'South'); INSERT INTO Orders VALUES ('N', 10), ('N', 20.5), ('S', 7)");
            var dataProviders = IocContainer.Instance.Get<IDataProviderCollection>();
            dataProviders.Refresh();
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, Guid.NewGuid().ToString()), new Claim(ClaimTypes.Name, "ann") }, "Test"));
            var report = new OlapReport("Sales", "Sales", new[] { new SchemaIdentifier { Name = "Shop", Version = 1 } }, dataProviders, new SecurityInfoStub(user));
            report.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(report, new SecurityInfoStub(user)));
            var measures = report.Schema.GetMeasuresDimension("Sales");
            var down = withRows ? new[] { report.Schema.GetDimension("Sales", "[Region]") } : new Dimension[0];
            report.Pivot(new Dimension[] { measures }, down, Enumerable.Empty<Dimension>(), new CompoundSelection());
            report.Selections.SetDefaultSelections(down.Append(measures));
            return report;
        }

        [Fact]
        public void SalesReportSumsAmountsByRegion()
        {
            var report = SalesReport(true);
            var hierarchies = report.PluginManager.Get<HierarchiesPlugin>();
            hierarchies.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.Subtotals;
            hierarchies.SetSubtotalHierarchy(new SubtotalHierarchy());
            var measures = report.Schema.GetMeasuresDimension("Sales");
            var doubled = new CalculatedMember { Dimension = measures, UniqueName = measures.CreateChildUniqueName("Doubled"), CodeValue = new Variant("Doubled"), Caption = "Doubled", DefaultExpression = new ConditionalExpression { Expression = "[Measures].[Amount] * 2" } };
            report.PluginManager.Get<CalculationPlugin>().SetCalculatedMembers(new[] { doubled });
            report.Selections.SetDefaultSelections(new[] { measures });
            var runner = IocContainer.Instance.Get<OlapReportRunner>();
            var result = runner.RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            var table = result.ResultsView.ToDataTable();
            var sql = runner.GenerateDebugSql(report);
            Assert.Equal(new[] { "North|30.5|61.0", "South|7|14", "Grand Total|37.5|75.0" }, table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
            Assert.Equal("SELECT SUM([OrderFacts].[Amount]) AS v0, [Region].[Id] AS c0, [Region].[Name] AS c1 FROM [Orders] [OrderFacts] LEFT JOIN [Regions] [Region] ON  [OrderFacts].[RegionId] = [Region].[Id] GROUP BY [Region].[Id], [Region].[Name]", sql["Shop"].Single().Query.Trim());
        }

        [Fact]
        public void TotalColumnIsLeftToTheColumnPassOnTheGrandTotalRow()
        {
            var report = SalesReport(true);
            Sql("UPDATE Orders SET Amount = -30.5 WHERE RegionId = 'S'");
            var hierarchies = report.PluginManager.Get<HierarchiesPlugin>();
            hierarchies.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.Subtotals;
            var subtotals = new SubtotalHierarchy();
            subtotals.AcrossAxisAllMember.Visible = true;
            hierarchies.SetSubtotalHierarchy(subtotals);
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            // The column pass leaves a zero total blank; the row pass writes no cell of the total column.
            Assert.Equal(new[] { "North|30.5|30.5", "South|-30.5|-30.5", "Grand Total|0.0|" }, result.ResultsView.ToDataTable().Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void AndFilterWithAMeasuresPartStillFiltersTheRows()
        {
            var report = SalesReport(true);
            var measures = report.Schema.GetMeasuresDimension("Sales");
            var regionId = measures.Attribute("OrderFacts", "RegionId");
            var amount = new SingleDimensionSelection(measures);
            amount.Add(report.Schema.GetMember("Sales", "[Measures].[Amount]", false));
            var north = new SingleDimensionSelection(regionId);
            north.Add(report.Schema.GetMember("Sales", regionId.UniqueName + ".[N]", false));
            var filter = new CompoundSelection { Operation = SqlOperation.AND };
            filter.AddSelection(amount);
            filter.AddSelection(north);
            report.Selections.SetSelection(filter);
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            Assert.Equal(new[] { "North|30.5" }, result.ResultsView.ToDataTable().Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void JsonExportKeepsABackslashInAName()
        {
            var report = SalesReport(true);
            report.Name = "Sales";
            Sql("UPDATE Regions SET Name = 'North\\East' WHERE Id = 'N'");
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            var file = ReportResultToFileHelper.CreateFile(new ReportResults(report, result), GenerationFileType.Json);

            var rows = JObject.Parse(Encoding.UTF8.GetString(file.FileData))["Reports"][0]["Rows"];
            Assert.Equal("North\\East", (string)rows[0]["Region"]);
        }

        [Fact]
        public void CurrencySymbolWithADotIsShownAsWritten()
        {
            var report = SalesReport(true);
            report.Formatting.UpdateDefaultFormat(DefaultFormatType.ValueColumn, new FormatStyle { DataFormat = new CurrencyDataFormat { CurrencySymbol = "kr." } });
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            Assert.Equal("kr.30.50", CellFormatter.FormatCellValue(result.ResultsView.First().Last(), report.Formatting.ZeroHandling));
        }

        [Fact]
        public void CalculationWithAnUnknownMemberOrNoExpressionIsRefused()
        {
            var report = SalesReport(true);
            var measures = report.Schema.GetMeasuresDimension("Sales");
            var validator = new CalculatedMemberValidator(report, new CalculatedMember[0]);
            CalculatedMember Calc(string expression) => new CalculatedMember { Dimension = measures, UniqueName = measures.CreateChildUniqueName("Margin"), CodeValue = new Variant("Margin"), Caption = "Margin", DefaultExpression = new ConditionalExpression { Expression = expression } };

            Assert.Equal(new[] { "Member not found: '[Measures].[Cost]'." }, validator.Validate(Calc("[Measures].[Amount] - [Measures].[Cost]")).Select(m => m.Message));
            Assert.Equal(new[] { "A calculation must have at least one non-empty expression." }, validator.Validate(Calc(" ")).Select(m => m.Message));
            Assert.Equal(new[] { "The parentheses at position 1 contain more than one result, and it is not clear how to combine them. Are you missing a 'plus' sign?" }, validator.Validate(Calc("([Measures].[Amount] 2)")).Select(m => m.Message));
        }

        [Fact]
        public void CalculationReadsADotAsTheDecimalPointUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var evaluator = new CalculationEvaluator(new OlapReport());
                evaluator.Compile("1.5 * 2");

                Assert.Equal(3m, evaluator.Evaluate(null).GetValueAsDecimal());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PlanningCheckOfAReportWithoutPlanningListsWhatIsMissing()
        {
            var messages = PlanningValidityHelper.CheckReportForPlanningValidity(SalesReport(true)).ToList();

            Assert.Contains("None of the selected members in the Connections dimension are configured for planning.", messages);
        }

        [Fact]
        public void ReportWithSubtotalsKeepsItsTotalAfterSaveAndReadBack()
        {
            var report = SalesReport(true);
            report.Name = "Sales";
            var hierarchies = report.PluginManager.Get<HierarchiesPlugin>();
            hierarchies.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.Subtotals;
            hierarchies.SetSubtotalHierarchy(new SubtotalHierarchy());
            var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
            repository.RepositoryObjects.Save(repository.Folders.GetSpecialFolder(FolderType.Reports).Id.ToString(), report, new SystemUser());
            var saved = repository.RepositoryObjects.GetRepositoryObjectDescriptor(report.Id.ToString(), true);

            var loaded = SerializedObject.Deserialize(saved.Id.ToString(), saved.Name, saved.SerializedObject, new OlapReportSerializer(), report.SecurityInfo, out _);
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(loaded, new NullNotifyProgress(), new ThreadCancellationToken());

            Assert.Equal(new[] { "North", "South", "Grand Total" }, result.ResultsView.ToDataTable().Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public async Task ReportWithoutRowsIsRefusedBeforeAnyQuery()
        {
            var report = SalesReport(false);

            await Assert.ThrowsAsync<NoDownAxisDimensionsException>(() => IocContainer.Instance.Get<OlapReportRunner>().RunAsync(report, new NullNotifyProgress(), new ThreadCancellationToken()));
        }

        /// <summary>
        /// Orders measured with their stores and regions; the region table, reached through the store table, is listed first.
        /// </summary>
        private const string ChainedCatalog = @"<Catalog xmlns=""http://www.quasaria.uk/Catalog"" name=""Shop"" version=""1"">
  <Modules><Module name=""Sales"" caption=""Sales"" shortCode=""SA"" backgroundColorHexCode=""#60f"" textColorHexCode=""#fff"" /></Modules>
  <PhysicalSchema>
    <Tables><Table name=""Orders"" table=""Orders"" /><Table name=""Stores"" table=""Stores"" /><Table name=""Regions"" table=""Regions"" /></Tables>
    <Relationships>
      <Relationship name=""Order_Store"" table=""Orders"" foreignTable=""Stores"" joinType=""Left""><LinkCriteria><ColumnsEqual leftColumn=""StoreId"" rightColumn=""Id"" /></LinkCriteria></Relationship>
      <Relationship name=""Store_Region"" table=""Stores"" foreignTable=""Regions"" joinType=""Left""><LinkCriteria><ColumnsEqual leftColumn=""RegionId"" rightColumn=""Id"" /></LinkCriteria></Relationship>
    </Relationships>
  </PhysicalSchema>
  <MeasureGroups>
    <MultipleTableMeasureGroup name=""OrderFacts"" table=""Orders"">
      <Measures><Measure name=""Amount"" column=""Amount"" aggregator=""Sum"" /></Measures>
      <RelatedTables><RelatedTable relatedTable=""Regions"" relationship=""Store_Region"" /><RelatedTable relatedTable=""Stores"" relationship=""Order_Store"" /></RelatedTables>
    </MultipleTableMeasureGroup>
  </MeasureGroups>
  <Cubes>
    <Cube name=""Sales"" caption=""Sales"">
      <Modules><Module name=""Sales"" /></Modules>
      <MeasuresDimensionProperties dimensionName=""Measures"" />
      <Queries><MeasuresQueryGroup><MeasureGroups><MeasureGroup name=""OrderFacts"" /></MeasureGroups></MeasuresQueryGroup></Queries>
    </Cube>
  </Cubes>
</Catalog>";

        [Fact]
        public void MeasureGroupJoinsAChainedTableThroughTheTableListedAfterIt()
        {
            Sql("CREATE TABLE Regions (Id TEXT, Name TEXT); CREATE TABLE Stores (Id TEXT, RegionId TEXT); CREATE TABLE Orders (StoreId TEXT, Amount REAL)");
            Sql("INSERT INTO Regions VALUES ('N', 'North'), ('S', 'South'); INSERT INTO Stores VALUES ('A', 'N'), ('B', 'S'), ('C', 'N'); INSERT INTO Orders VALUES ('A', 10), ('B', 7), ('C', 5)");
            var dataProviders = new ShopDataProviders(this.database, ChainedCatalog);
            dataProviders.Refresh();
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, Guid.NewGuid().ToString()), new Claim(ClaimTypes.Name, "ann") }, "Test"));
            var report = new OlapReport("Sales", "Sales", new[] { new SchemaIdentifier { Name = "Shop", Version = 1 } }, dataProviders, new SecurityInfoStub(user));
            report.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(report, new SecurityInfoStub(user)));
            var measures = report.Schema.GetMeasuresDimension("Sales");
            var regionName = measures.Attribute("OrderFacts", "Name");
            report.Pivot(new Dimension[] { measures }, new[] { regionName }, Enumerable.Empty<Dimension>(), new CompoundSelection());
            report.Selections.SetDefaultSelections(new Dimension[] { regionName, measures });
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            Assert.Equal(new[] { "North|15", "South|7" }, result.ResultsView.ToDataTable().Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        private class CustomerImporter : QuasaRia.Core.ERP.Epicor.Hierarchies.EpicorCustomerHierarchyImporter
        {
            protected override string Schema => "main";
        }

        private static string Tree(ParentChildNode node) => node.Member.CodeValue + (node.HasChildren ? "(" + string.Join(",", node.Children.Select(Tree)) + ")" : "");

        [Fact]
        public void CustomerHierarchyNestsAChildCustomerThatHasChildren()
        {
            var region = SalesReport(true).Schema.GetDimension("Sales", "[Region]");
            Sql("CREATE TABLE Customer (Company TEXT, CustID TEXT, CustNum INT, Name TEXT); CREATE TABLE RlsParent (Company TEXT, TopCustNum INT, ParentCustNum INT, CustNum INT)");
            Sql("INSERT INTO Customer VALUES ('c', 'A', 1, 'Top'), ('c', 'B', 2, 'Mid'), ('c', 'C', 3, 'Low'); INSERT INTO RlsParent VALUES ('c', 1, 1, 2), ('c', 1, 2, 3)");

            var hierarchy = (ParentChildHierarchy)new CustomerImporter().Import(region, IocContainer.Instance.Get<IDataProviderCollection>().GetAll().Single(), null).Single();

            Assert.Equal("ANatAcct(A,BNatAcct(B,C))", Tree(hierarchy.RootNodes.Single().Children.Single()));
        }

        private class OneLevelCodaImporter : QuasaRia.Core.ERP.Coda.Hierarchies.CodaChartOfAccountsHierarchyImporter
        {
            protected override int NumLevels => 1;
        }

        [Fact]
        public void CodaHierarchyWithPaddedLevelNamesKeepsOneLevelWithAllItsAccounts()
        {
            var region = SalesReport(true).Schema.GetDimension("Sales", "[Region]");
            Sql("CREATE TABLE oas_him (Code TEXT, Name TEXT, deldate TEXT); CREATE TABLE oas_himlist (Code TEXT, l1name TEXT, l1hdrtxt TEXT, l1order SMALLINT, leafname TEXT, leafhdrtxt TEXT, leaforder SMALLINT, lstseqno INT); CREATE TABLE oas_himint (hierarchy TEXT, l1name TEXT, leafname TEXT, cmpcode TEXT, acccode TEXT)");
            Sql("INSERT INTO oas_him VALUES ('H', 'Main', NULL); INSERT INTO oas_himlist VALUES ('H', 'Sales ', 'Sales', 1, 'UK ', 'UK', 1, 1), ('H', 'Sales ', 'Sales', 1, 'US ', 'US', 2, 2); INSERT INTO oas_himint VALUES ('H', 'Sales ', 'UK ', 'c', '4000'), ('H', 'Sales ', 'US ', 'c', '4100')");

            var hierarchy = (ParentChildHierarchy)new OneLevelCodaImporter().Import(region, IocContainer.Instance.Get<IDataProviderCollection>().GetAll().Single(), null).Single();

            Assert.Equal("Sales (4000,4100)", Tree(hierarchy.RootNodes.Single().Children.Single()));
        }

        private void Sql(string sql) => this.database.ExecuteNonSelectQuery(sql, new QueryParameterCollection(this.database), CancellationToken.None);

        [Fact]
        public void EventLogReportListsTodaysEntries()
        {
            Sql("CREATE TABLE LogView (Id INTEGER, Level TEXT, Date DATETIME, User TEXT, Application TEXT, MachineName TEXT, BuildNumber TEXT, ReportName TEXT, ReportFolder TEXT, Message TEXT, Exception TEXT, Logger TEXT)");
            Sql($"INSERT INTO LogView VALUES (1, 'Info', '{DateTime.Today.AddDays(-1):s}', 'ann', 'Web', 'm', '1', 'R', 'F', 'old', NULL, 'L'), (2, 'Error', '{DateTime.Today.AddHours(1):s}', 'bob', 'Web', 'm', '1', 'R', 'F', 'new', 'boom', 'L')");

            var report = LoggingReport.Get(this.database, new SecurityInfoStub());
            var result = IocContainer.Instance.Get<OlapReportRunner>().RunSync(report, new NullNotifyProgress(), new ThreadCancellationToken());

            Assert.Equal(new[] { "new" }, result.ResultsView.ToDataTable().Rows.Cast<DataRow>().Select(r => r["9 - Message"]));
        }

        [Fact]
        public void DeserializedShopCatalogResetsItsMeasureGroupsAndItsCubeWithItsModules()
        {
            Sql("CREATE TABLE Regions (Id TEXT, Name TEXT); CREATE TABLE Orders (RegionId TEXT, Amount REAL)");
            var xml = string.Format(QuasaRia.Tests.Catalog.CatalogProviderTests.Catalog, "Regions");
            var catalog = (QuasaRia.Core.Catalog.SerializedObjects.Catalog)new System.Xml.Serialization.XmlSerializer(typeof(QuasaRia.Core.Catalog.SerializedObjects.Catalog)).Deserialize(new StringReader(xml));

            catalog.ResetNonPersistables(new CatalogProvider(this.database, new CatalogXmlNavigator(xml, true), null), null);

            Assert.Equal("Sales", catalog.Cubes.Single().Modules.Single().Name);
        }
    }
}
