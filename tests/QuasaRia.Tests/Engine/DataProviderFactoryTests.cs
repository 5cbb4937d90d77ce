using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using Xunit;

namespace QuasaRia.Tests.Engine
{
    [Collection("IocContainer")]
    public class DataProviderFactoryTests
    {
        private class OtherDataSource : DataSource
        {
            public override bool CanDiscoverIndividualEntities => false;
            public override bool CanStripTimeValuesInQuery => false;
            public override string ViewExpression(View view) => null;
            public override string CalculatedColumnExpression(CalculatedColumn calculatedColumn) => null;
            public override string AggregateColumn(SetFunction function, Column column, string alias) => null;
            public override DataSourceTestResult TestDataSource() => null;
        }

        [Fact]
        public void UnknownDataSourceTypeIsRefused()
        {
            var services = new ServiceCollection().AddLogging();
            IocContainerFactory.InitializeStaticIocContainer(services);
            var provider = services.BuildServiceProvider();
            IocContainer.Instance.InjectRootServiceProvider(provider);
            var source = new OtherDataSource { Name = "Other" };
            var catalog = new CatalogProvider(source, new CatalogXmlNavigator("<Catalog name=\"Empty\" xmlns=\"http://www.quasaria.uk/Catalog\" />"), null);
            var factory = new DataProviderFactory(null, provider, NullLogger<DataProviderFactory>.Instance);

            var error = Assert.Throws<NotImplementedException>(() => factory.CreateDataProvider(source, new ConnectionMember(), "Other", catalog, null));
            Assert.Equal("Unknown data source: " + typeof(OtherDataSource).FullName, error.Message);
        }
    }
}
