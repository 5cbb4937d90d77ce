using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Logging;
using QuasaRia.Core.Olap.Schema;
using Xunit;

namespace QuasaRia.Tests.Olap
{
    /// <summary>
    /// The event log report's embedded catalog, loaded and validated as LoggingReport.Get loads it.
    /// </summary>
    [Collection("IocContainer")]
    public class LoggingCatalogTests
    {
        [Fact]
        public void LogCatalogIsValidAndHoldsTheLogCubeOverTheLogView()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddTransient<ISchemaIdentifier, SchemaIdentifier>().AddLogging();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var repository = new SQLiteDatabaseConnection(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db")) { Name = "Repository" };

            string catalogXml = typeof(LoggingReport).Assembly.EmbeddedResourceAsString("QuasaRia.Core.Olap.Logging.LoggingCatalog.xml");
            var provider = new CatalogProvider(repository, new CatalogXmlNavigator(catalogXml, true), null);

            Assert.Equal(("QuasaRia Log", 1d), (provider.SchemaIdentifier().Name, provider.SchemaIdentifier().Version));
            Assert.Equal(new[] { "QuasaRia Log" }, provider.GetCubeUniqueNames());
            Assert.Equal("Log", provider.AllModules().Single().Name);
            Assert.Equal("LogView", Assert.IsType<SingleTableMeasureGroup>(provider.MeasureGroup("QuasaRiaLog")).TableName);
        }
    }
}
