using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api.Epicor;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Settings;
using Xunit;

namespace QuasaRia.Tests.Engine
{
    [Collection("IocContainer")]
    public class QuerySyntaxTests
    {
        [Fact]
        public void MeasureGroupQueryWithWhereClauseSumsTheFilteredRows()
        {
            QuasaRia.Tests.Data.StoredConnectionTests.UseSQLiteContainer();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var connection = new SQLiteDatabaseConnection(file) { Name = "Sales" };
                connection.ExecuteNonSelectQuery("CREATE TABLE Sales (Region TEXT, Amount REAL)", new QueryParameterCollection(connection), CancellationToken.None);
                connection.ExecuteNonSelectQuery("INSERT INTO Sales VALUES ('North', 10), ('North', 20.5), ('South', 7), ('West', 1)", new QueryParameterCollection(connection), CancellationToken.None);
                var sales = connection.GetEntityMetaData(new Table(string.Empty, "Sales"));
                var region = sales.Columns.Single(c => c.ColumnName == "Region");
                var amount = sales.Columns.Single(c => c.ColumnName == "Amount");

                var syntax = connection.QuerySyntax();
                var query = syntax.SelectQuery().From(sales);
                query.Select(region, "Region");
                query.Select(amount, "Amount", SetFunction.Sum);
                query.Where(syntax.Where.OnValue(region, new Variant("West"), WhereOperator.NotEqual)).GroupBy(region).OrderBy(region);
                var parameters = new QueryParameterCollection(connection);
                string sql = query.ToQuery(connection, parameters);
                var rows = connection.ExecuteQuery(sql, parameters).Rows.Cast<System.Data.DataRow>().ToList();

                Assert.Equal("SELECT [Sales].[Region] AS Region, SUM([Sales].[Amount]) AS Amount FROM [Sales] WHERE [Sales].[Region] <> @p0 GROUP BY [Sales].[Region] ORDER BY [Sales].[Region]", sql);
                Assert.Equal(new[] { "North", "South" }, rows.Select(r => (string)r["Region"]));
                Assert.Equal(new[] { 30.5, 7.0 }, rows.Select(r => Convert.ToDouble(r["Amount"])));

                var blanks = syntax.SelectQuery().From(sales);
                blanks.Select(amount, "Amount", SetFunction.Sum);
                blanks.Where(syntax.Where.Blanks.IsNotBlank(region));
                parameters = new QueryParameterCollection(connection);
                Assert.Equal(38.5, Convert.ToDouble(connection.ExecuteQuery(blanks.ToQuery(connection, parameters), parameters).Rows[0]["Amount"]));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(GatewayDataSourceProviderEnum.ODataV2)]
        [InlineData(GatewayDataSourceProviderEnum.ODataV4)]
        public void GatewayODataFilterKeepsEveryBooleanValueAndNamesTheColumn(GatewayDataSourceProviderEnum provider)
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<QuasaRia.Core.Web.IHttpClientFactory, QuasaRia.Web.Core.Http.HttpClientFactory>();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var source = new GatewayDataSource { Name = "Gateway", DataSourceProviderIdentifier = provider };
            var items = new Table(string.Empty, "Items") { Alias = "Items", MainTableInQuery = true };
            var noStock = new Column(items, "NoStock") { DataSourceDataType = typeof(bool) };
            var code = new Column(items, "Code") { DataSourceDataType = typeof(string) };
            var syntax = source.QuerySyntax();
            var query = syntax.SelectQuery().From(items);
            query.Select(code, "Code");
            query.Where(syntax.Where.Conjunctions.Or().Where(syntax.Where.OnMultipleValues(noStock, WhereOperator.In, new Member[] { new AttributeMember { CodeValue = new Variant(true) }, new AttributeMember { CodeValue = new Variant(false) } })));
            query.Where(syntax.Where.Conjunctions.Or().Where(syntax.Where.Wildcards.OnWildcardValue(code, new WildCardMember { CodeValue = new Variant("Ab*") })));

            var command = new GenericJsonSerializer<GatewayQueryCommandModel>().Deserialize(query.ToQuery(source, new QueryParameterCollection(source)), out _);

            Assert.Equal("(NoStock eq true or NoStock eq false) and (startswith(Code,'Ab'))", command.ErpTables.Single().Filter);
        }

        [Theory]
        [InlineData(GatewayDataSourceProviderEnum.ODataV2, "Weight gt 1.5 and (Qty eq 1 or Qty eq 2)")]
        [InlineData(GatewayDataSourceProviderEnum.ODataV4, "Weight gt 1.5 and Qty in (1,2)")]
        public void GatewayODataFilterLeavesNumbersUnquoted(GatewayDataSourceProviderEnum provider, string filter)
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<QuasaRia.Core.Web.IHttpClientFactory, QuasaRia.Web.Core.Http.HttpClientFactory>();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var source = new GatewayDataSource { Name = "Gateway", DataSourceProviderIdentifier = provider };
            var items = new Table(string.Empty, "Items") { Alias = "Items", MainTableInQuery = true };
            var weight = new Column(items, "Weight") { DataSourceDataType = typeof(decimal) };
            var qty = new Column(items, "Qty") { DataSourceDataType = typeof(int) };
            var syntax = source.QuerySyntax();
            var query = syntax.SelectQuery().From(items);
            query.Select(qty, "Qty");
            query.Where(syntax.Where.Conjunctions.Or().Where(syntax.Where.OnValue(weight, new Variant(1.5m), WhereOperator.GreaterThan)));
            query.Where(syntax.Where.Conjunctions.Or().Where(syntax.Where.OnMultipleValues(qty, WhereOperator.In, new Member[] { new AttributeMember { CodeValue = new Variant(1) }, new AttributeMember { CodeValue = new Variant(2) } })));

            var command = new GenericJsonSerializer<GatewayQueryCommandModel>().Deserialize(query.ToQuery(source, new QueryParameterCollection(source)), out _);

            Assert.Equal(filter, command.ErpTables.Single().Filter);
        }

        [Fact]
        public void GatewayODataV2DateFilterKeepsItsColonsUnderACultureWithAnotherTimeSeparator()
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<QuasaRia.Core.Web.IHttpClientFactory, QuasaRia.Web.Core.Http.HttpClientFactory>();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var source = new GatewayDataSource { Name = "Gateway", DataSourceProviderIdentifier = GatewayDataSourceProviderEnum.ODataV2 };
            var items = new Table(string.Empty, "Items") { Alias = "Items", MainTableInQuery = true };
            var shipped = new Column(items, "Shipped") { DataSourceDataType = typeof(DateTime) };
            var syntax = source.QuerySyntax();
            var query = syntax.SelectQuery().From(items);
            query.Select(shipped, "Shipped");
            query.Where(syntax.Where.Conjunctions.Or().Where(syntax.Where.OnValue(shipped, new Variant(new DateTime(2020, 1, 31, 14, 5, 0)), WhereOperator.GreaterThan)));
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                var command = new GenericJsonSerializer<GatewayQueryCommandModel>().Deserialize(query.ToQuery(source, new QueryParameterCollection(source)), out _);

                Assert.Equal("Shipped gt datetime'2020-01-31T14:05:00'", command.ErpTables.Single().Filter);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EpicorFilterOnUnselectedUserDefinedFieldJoinsItsCompanionTable()
        {
            var source = NewEpicorSource();
            var orders = new Table("Erp", "OrderHed") { Alias = "OrderHed" };
            var orderNum = new EpicorColumn(orders, "OrderNum") { DataSourceDataType = typeof(int), VariantType = VariantType.Integer };
            var shipVia = new EpicorColumn(orders, "ShipVia_c") { DataSourceDataType = typeof(string), VariantType = VariantType.String, IsUserDefined = true };
            source.InjectCachedColumns(orders, new[] { orderNum, shipVia });
            var syntax = source.QuerySyntax();
            var query = syntax.SelectQuery().From(orders);
            query.Select(orderNum, "OrderNum");
            query.Where(syntax.Where.OnValue(shipVia, new Variant("UPS"), WhereOperator.Equal));

            var baq = JObject.Parse(query.ToQuery(source, new QueryParameterCollection(source)));

            Assert.Contains(baq["TableList"], t => (string)t["TableID"] == "OrderHed_ud" && (string)t["DBTableName"] == "OrderHed_UD");
            Assert.Contains(baq["RelationList"], r => (string)r["ParentTableID"] == "OrderHed" && (string)r["ChildTableID"] == "OrderHed_ud");
            Assert.Equal("OrderHed_ud", (string)baq["WhereClauseList"].Single(w => (string)w["FieldName"] == "ShipVia_c")["TableID"]);
        }

        [Fact]
        public void EpicorViewWithTwoStarsSelectsEachTablesOwnColumns()
        {
            var source = NewEpicorSource();
            var orders = new Table("Erp", "OrderHed");
            var customers = new Table("Erp", "Customer");
            var view = new View { Name = "OrderCustomers" };
            source.InjectCachedColumns(orders, new[] { "OrderNum", "CustNum" }.Select(c => new EpicorColumn(orders, c) { DataSourceDataType = typeof(string), VariantType = VariantType.String }));
            source.InjectCachedColumns(customers, new[] { "CustNum", "Name" }.Select(c => new EpicorColumn(customers, c) { DataSourceDataType = typeof(string), VariantType = VariantType.String }));
            source.InjectCachedColumns(view, new[] { "OrderNum", "CustNum", "Name" }.Select(c => new EpicorColumn(view, c) { DataSourceDataType = typeof(string), VariantType = VariantType.String }));

            var builder = source.SQLToBAQ("select o.*, c.* from Erp.OrderHed o inner join Erp.Customer c on o.CustNum = c.CustNum", view, out _);

            Assert.Equal(new[] { "o.OrderNum", "o.CustNum", "c.Name" }, builder.Baq.ColumnList.Select(c => c.TableID + "." + c.FieldName));
        }

        private static EpicorServiceLayerDataSource NewEpicorSource()
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<IAppSettings>(new AppSettings(new ConfigurationBuilder().Build())).AddSingleton<QuasaRia.Core.Web.IHttpClientFactory, QuasaRia.Web.Core.Http.HttpClientFactory>();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            QuasaRia.Core.Logging.StaticLoggerFactory.SetLoggerFactory(IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILoggerFactory>());
            return new EpicorServiceLayerDataSource { Name = "Epicor", DefaultCompany = "EPIC06" };
        }

        [Fact]
        public void ApiResultReadsNumericTimesAsMilliseconds()
        {
            var services = new ServiceCollection().AddLogging().AddTransient<QuasaRia.Core.Logging.IOldLogger, QuasaRia.Core.Logging.QuasaRiaLoggerToMicrosoftLogging>();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var duration = new Column { ColumnName = "Duration", VariantType = VariantType.Timespan, DataSourceDataType = typeof(TimeSpan) };

            var table = new QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SapBusinessOneServiceLayer.SapB1ServiceLayerQueryResultParser().ParseResult(new[] { duration }, "{\"value\":[{\"Duration\":1500},{\"Duration\":2.5}]}").Table;

            Assert.Equal(new[] { TimeSpan.FromMilliseconds(1500), TimeSpan.FromMilliseconds(2.5) }, table.Rows.Cast<System.Data.DataRow>().Select(r => (TimeSpan)r["Duration"]));
        }
    }
}
