using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using QuasaRia.Core.Applications;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.Logging;
using Xunit;

namespace QuasaRia.Tests.Engine
{
    /// <summary>
    /// The planning data provider the factory builds is active only for cubes with a planning scenario.
    /// The planning schema's own SQL is SQL Server's (T-SQL, table types, MERGE), so nothing here opens the database.
    /// </summary>
    [Collection("IocContainer")]
    public class PlanningProviderTests
    {
        private class Scenarios : IPlanningSettingsProvider
        {
            public IEnumerable<PlanningScenario> RetrievePlanningScenarios() => new[] { new PlanningScenario { Code = "BUD", Caption = "Budget", CubeName = "Sales" } };
            public void SavePlanningScenario(PlanningScenario scenario, string comments = null) { }
            public bool DeletePlanningScenario(PlanningScenario scenario) => false;
        }

        [Fact]
        public void PlanningProviderIsActiveForCubesWithScenarios()
        {
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.WorkerService, "Worker Service", "Worker Service", false, "", null));
            var services = new ServiceCollection().AddLogging().AddCoreLoggingServices(new ConfigurationBuilder().Build());
            services.AddSingleton(new MappingsBuilder().AddProfile<QuasaRia.Core.Engine.ClassMappings>().Build());
            new IocLoader(services).RegisterServicesFromIocModules(new QuasaRiaIocModule[] { new QuasaRia.Core.Olap.IocModule(), new QuasaRia.Core.Engine.IocModule() });
            IocContainerFactory.InitializeStaticIocContainer(services);
            var provider = services.BuildServiceProvider();
            IocContainer.Instance.InjectRootServiceProvider(provider);
            var source = new PlanningDatabaseConnection { Name = "Planning", PlanningSchemaName = "plan" };
            var catalog = new PlanningCatalogProvider(source, new CatalogXmlNavigator("<Catalog name=\"Plan\" xmlns=\"http://www.quasaria.uk/Catalog\" />"), null);
            var factory = new DataProviderFactory(new Scenarios(), provider, NullLogger<DataProviderFactory>.Instance);

            var planning = factory.CreateDataProvider(source, new ConnectionMember(), "Planning", catalog, null);

            Assert.True(planning.IsActive(new OlapReportSpec { CubeUniqueName = "Sales" }));
            Assert.False(planning.IsActive(new OlapReportSpec { CubeUniqueName = "Stock" }));
        }
    }
}
