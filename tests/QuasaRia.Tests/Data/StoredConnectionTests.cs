using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Settings;
using Xunit;

namespace QuasaRia.Tests.Data
{
    /// <summary>
    /// Connections as the repository stores them (JSON with their type), over a SQLite file the test makes.
    /// </summary>
    [Collection("IocContainer")]
    public class StoredConnectionTests
    {
        /// <summary>
        /// The static container with the SQLite provider and empty settings, as a program that stores SQLite connections has it.
        /// </summary>
        internal static void UseSQLiteContainer()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            DbProviderFactoryCollection.RegisterInIoC(services);
            DbProviderFactoryCollection.UseSQLite();
            services.AddSingleton<IAppSettings>(new AppSettings(new ConfigurationBuilder().Build())).AddLogging();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        private static T StoreAndRead<T>(DataSource dataSource) where T : DataSource
        {
            var serializer = new GenericJsonSerializer<DataSource>();
            return (T)serializer.Deserialize(serializer.Serialize(dataSource), out _);
        }

        [Fact]
        public void StoredSqliteConnectionConnectsQueriesAndReadsEntityMetadata()
        {
            UseSQLiteContainer();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var connection = StoreAndRead<SQLiteDatabaseConnection>(new SQLiteDatabaseConnection(file) { Name = "Sales" });
                Assert.Equal(DataSourceStatus.OK, connection.TestDataSource().Status);
                connection.ExecuteNonSelectQuery("CREATE TABLE Sales (Id INTEGER PRIMARY KEY, Region TEXT, Amount REAL)", new QueryParameterCollection(connection), CancellationToken.None);
                connection.ExecuteNonSelectQuery("INSERT INTO Sales (Region, Amount) VALUES ('North', 10), ('North', 20.5), ('South', 7)", new QueryParameterCollection(connection), CancellationToken.None);

                var parameters = new QueryParameterCollection(connection);
                string region = parameters.AddParameter(new Variant("North"), typeof(string));
                var result = connection.ExecuteQuery($"SELECT SUM(Amount) AS Total FROM Sales WHERE Region = {region}", parameters);
                var entity = connection.GetEntityMetaData(new Table(string.Empty, "Sales"));

                Assert.Equal(30.5, Convert.ToDouble(result.Rows[0]["Total"]));
                string quoted = connection.DataSourceProperties.QuoteValue(typeof(string), new Variant("O'Neil"));
                Assert.Equal("O'Neil", connection.ExecuteQuery($"SELECT {quoted} AS Name", new QueryParameterCollection(connection)).Rows[0]["Name"]);
                Assert.Equal(new[] { "Amount", "Id", "Region" }, entity.Columns.Select(c => c.ColumnName).OrderBy(n => n));
                Assert.Equal(VariantType.String, entity.Columns.Single(c => c.ColumnName == "Region").VariantType);
                Assert.Equal("Id", entity.UniqueKeys.Single().KeyColumnNames.Single());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PasswordIsStoredEncryptedAndDecryptedForTheConnectionString()
        {
            var connection = new SqlServerDatabaseConnection { Name = "Ledger", DataSource = "localhost", DatabaseName = "Ledger", AuthenticationType = SecurityMode.SpecificUsernameAndPassword, Username = "reader" };
            connection.EncryptedPassword = connection.EncryptPassword("Pa55-word!");

            var stored = StoreAndRead<SqlServerDatabaseConnection>(connection);

            Assert.NotEqual("Pa55-word!", stored.EncryptedPassword);
            Assert.Equal("Pa55-word!", stored.DecryptPassword(stored.EncryptedPassword));
            Assert.Equal("Pa55-word!", new SqlConnectionStringBuilder(stored.ConnectionStringSettings().ConnectionString).Password);
        }

        [Fact]
        public void AVersionZeroPasswordIsMovedToTheCurrentKeyWhenRead()
        {
            var connection = new SqlServerDatabaseConnection { Name = "Ledger", DataSource = "localhost", DatabaseName = "Ledger", AuthenticationType = SecurityMode.SpecificUsernameAndPassword, Username = "reader" };
            connection.EncryptedPassword = "Pa55-word!".Encrypt(SqlServerDatabaseConnection.Important);
            var serializer = new GenericJsonSerializer<DataSource>();
            var json = Newtonsoft.Json.Linq.JObject.Parse(serializer.Serialize(connection));
            json.Remove("encryptionVersion");

            var stored = (SqlServerDatabaseConnection)serializer.Deserialize(json.ToString(), out _);

            Assert.Equal("Pa55-word!", stored.DecryptPassword(stored.EncryptedPassword));
        }

        [Fact]
        public void ASapBusinessOneLoginPasswordIsStoredEncryptedAndAPlainOneStoredBeforeIsStillRead()
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<QuasaRia.Core.Web.IHttpClientFactory, QuasaRia.Web.Core.Http.HttpClientFactory>();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var serializer = new GenericJsonSerializer<DataSource>();
            var json = Newtonsoft.Json.Linq.JObject.Parse(serializer.Serialize(new SapB1ServiceLayerDataSource { Name = "B1", TemporaryUsername = "manager", TemporaryPassword = "Pa55-word!" }));

            Assert.DoesNotContain("Pa55-word!", json.ToString());
            Assert.Equal("Pa55-word!", ((SapB1ServiceLayerDataSource)serializer.Deserialize(json.ToString(), out _)).TemporaryPassword);
            json.Remove("encryptedTemporaryPassword");
            json["TemporaryPassword"] = "Pa55-word!";
            Assert.Equal("Pa55-word!", ((SapB1ServiceLayerDataSource)serializer.Deserialize(json.ToString(), out _)).TemporaryPassword);
        }

        [Fact]
        public void AnUnknownProviderIsRefused()
        {
            var settings = new ConnectionStringSettings("Other", "Data Source=x", "Oracle.DataAccess.Client");

            Assert.Throws<NotImplementedException>(() => DatabaseConnection.ThrowDatabaseExceptionIfPossible(new Exception(), settings));
            Assert.Throws<NotImplementedException>(() => IocContainerHasNoFactory(settings.ProviderName));
        }

        private static void IocContainerHasNoFactory(string providerName)
        {
            var services = new ServiceCollection();
            DbProviderFactoryCollection.RegisterInIoC(services);
            services.BuildServiceProvider().GetRequiredService<DbProviderFactoryCollection>().GetFactory(providerName);
        }
    }
}
