using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer;
using Xunit;

namespace QuasaRia.Tests.Data
{
    public class DataSourcePropertiesTests
    {
        [Fact]
        public void SqlServerStoresDoublesAsFloatAndSinglesAsReal()
        {
            var properties = new SqlServerDatabaseProperties();

            Assert.Equal("float NOT NULL", properties.DataTypeSpecification(new Column { DataSourceDataType = typeof(double) }));
            Assert.Equal("real NOT NULL", properties.DataTypeSpecification(new Column { DataSourceDataType = typeof(float) }));
        }

        [Fact]
        public void SqlServerStoresBinaryValuesLongerThanOneByte()
        {
            Assert.Equal("varbinary(max) NOT NULL", new SqlServerDatabaseProperties().DataTypeSpecification(new Column { DataSourceDataType = typeof(byte[]) }));
        }

        [Fact]
        public void SapB1ServiceLayerTakesTheMaximum()
        {
            Assert.Equal("MAX({0})", new SapB1ServiceLayerDataSourceProperties().Template(SetFunction.Max));
        }
    }
}
