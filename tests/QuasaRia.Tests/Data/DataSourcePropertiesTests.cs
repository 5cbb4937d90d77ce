using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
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
    }
}
