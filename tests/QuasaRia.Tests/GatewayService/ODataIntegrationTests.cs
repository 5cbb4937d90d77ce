using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Integrations.Acumatica;
using QuasaRia.Core.IoC;
using Xunit;
using Table = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Table;
using TableEndpoint = QuasaRia.Core.Data.Entities.TableEndpoint;

namespace QuasaRia.Tests.GatewayService
{
    /// <summary>
    /// The gateway's Acumatica (OData v4) integration against a small OData service on a free localhost port.
    /// </summary>
    [Collection("IocContainer")]
    public class ODataIntegrationTests
    {
        private const string Metadata =
            "<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\"><edmx:DataServices>" +
            "<Schema Namespace=\"Test\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">" +
            "<EntityType Name=\"Item\"><Key><PropertyRef Name=\"ItemID\" /></Key><Property Name=\"ItemID\" Type=\"Edm.String\" />" +
            "<Property Name=\"Weight\" Type=\"Edm.Double\" /><NavigationProperty Name=\"Warehouse\" Type=\"Test.Warehouse\" /></EntityType>" +
            "<EntityContainer Name=\"Default\"><EntitySet Name=\"Items\" EntityType=\"Test.Item\" /></EntityContainer>" +
            "</Schema></edmx:DataServices></edmx:Edmx>";

        private const string Rows =
            "{\"value\":[{\"ItemID\":\"A1\",\"Weight\":2.5,\"Warehouse\":{\"WarehouseID\":\"Main\"}},{\"ItemID\":\"B2\",\"Weight\":1,\"Warehouse\":null}]}";

        [Fact]
        public async Task ReadsASchemaWithADoubleAndRunsAReportOfSeveralTables()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());

            var app = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            string expand = null;
            app.Run(context =>
            {
                if (context.Request.Path.Value.EndsWith("$metadata"))
                {
                    return context.Response.WriteAsync(Metadata);
                }
                expand = context.Request.Query["$expand"];
                return context.Response.WriteAsync(Rows);
            });
            await app.StartAsync();
            try
            {
                var integration = new AcumaticaIntegration(new GatewayCommandModel { EndpointUrl = app.Urls.First() + "/" });
                await integration.InitializeAsync(new GatewayInitialisationCommandModel(), "$metadata");
                Assert.Equal("System.Decimal", integration.ReadTableSchema(new Table { Endpoint = "Items" })["Weight"]);

                var model = new GatewayQueryCommandModel();
                model.ErpTables.Add(new GatewayErpTable { TableName = "Items", ColumnTypes = new Dictionary<string, string> { ["ItemID"] = "System.String", ["Weight"] = "System.Decimal" },
                    Endpoints = { new TableEndpoint { TableName = "Items", Endpoint = "ODatav4/Default/Items" } } });
                model.ErpTables.Add(new GatewayErpTable { TableName = "Warehouses", Navigation = "Warehouse", ColumnTypes = new Dictionary<string, string> { ["WarehouseID"] = "System.String" } });
                model.ErpTables.Add(new GatewayErpTable { TableName = "Sites", ColumnTypes = new Dictionary<string, string> { ["SiteID"] = "System.String" } });
                var tables = await integration.RunReport(model, null);

                Assert.Equal("Warehouse", expand);
                Assert.Equal((2, 1), (tables["Items"].Rows.Count, tables["Warehouses"].Rows.Count));
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}
