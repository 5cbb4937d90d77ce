/*
 * Describes a SQL Server or Azure SQL database connection and builds SqlClient connection settings
 * from it with one of three authentication modes. The password is kept only in encrypted form. The
 * instance key in important is derived at construction, and the static Important key, chained from
 * SQLiteDatabaseConnection.Important, is the key that encryptionVersion 0 data used. After
 * deserialization, OnDeserialized re-encrypts a version 0 password under the instance key and
 * marks it version 1, so ConnectionStringSettings and DecryptPassword can use important. For Azure
 * AD integrated security, PrepareConnection attaches an access token that is cached in the token
 * field until it is close to expiry.
 */
using Azure.Identity;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("SQL Server")]
    public class SqlServerDatabaseConnection : DatabaseConnection
    {
        public const string ProviderName = "System.Data.SqlClient";

        public static string Important = "important";

        /// <summary>
        /// The instance key has no JsonProperty, and the constructor overwrites this initial value.
        /// </summary>
        private string important = "important";

        /// <summary>
        /// Defaults to 5 seconds; a value present in JSON overrides it.
        /// </summary>
        [JsonProperty]
        private int connectTimeout = 5;

        [JsonProperty]
        public string Username
        {
            get;
            set;
        }

        [JsonProperty]
        public string EncryptedPassword
        {
            get;
            set;
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public SecurityMode AuthenticationType
        {
            get;
            set;
        }

        [JsonProperty]
        public string DatabaseName
        {
            get;
            set;
        }

        [JsonProperty]
        public string DataSource
        {
            get;
            set;
        }

        [JsonProperty]
        public bool SSLEncryptConnection
        {
            get;
            set;
        }

        [JsonProperty]
        public bool TrustSSLServerCertificate
        {
            get;
            set;
        }

        /// <summary>
        /// With IgnoreAndPopulate, JSON that lacks this field populates 0, which marks older data
        /// whose password used the static key. A value of 0 is also left out when writing.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(0)]
        private int encryptionVersion;

        public override string LicenceId
        {
            get
            {
                // For DataSource "sqlhost" and DatabaseName "Sales", the id is
                // "sqlhost_FCLic_Sales".
                return ReplaceLocalHostIdentifier(DataSource) + "_FCLic_" + DatabaseName;
            }
        }

        public int ConnectTimeout
        {
            get { return connectTimeout; }
            set
            {
                // Zero is allowed; SqlClient treats a connect timeout of 0 as waiting
                // indefinitely.
                Contract.RequiresNonNegative(value, "value");
                connectTimeout = value;
            }
        }

        public override SqlDialect SqlDialect
        {
            get
            {
                return SqlDialect.TSql;
            }
        }
        public override bool CanStripTimeValuesInQuery
        {
            get
            {
                return true;
            }
        }

        static SqlServerDatabaseConnection()
        {
            // The key is chained from SQLiteDatabaseConnection.Important, so that type's static
            // constructor runs before this one completes.
            Important = Contract.Important("KEY_PLACEHOLDER_SQLSERVER_LEGACY|" + SQLiteDatabaseConnection.Important);
        }

        public SqlServerDatabaseConnection()
        {
            encryptionVersion = 1;

            DataSourceProperties = new SqlServerDatabaseProperties();

            important = Contract.Important("KEY_PLACEHOLDER_CONNECTION_PASSWORD" + DatabaseService.Important());
        }

        public SqlServerDatabaseConnection(ConnectionStringSettings settings)
            : this()
        {
            var builder = new SqlConnectionStringBuilder(settings.ConnectionString);

            DataSource = builder.DataSource;
            DatabaseName = builder.InitialCatalog;
            // The field is set directly, bypassing the ConnectTimeout setter's check.
            connectTimeout = builder.ConnectTimeout;

            //infer authentication type
            if (builder.DataSource.ToLower().EndsWith(".database.windows.net") && string.IsNullOrEmpty(builder.Password))
            {
                // An Azure SQL host such as "x.database.windows.net" with no password is taken as
                // Azure AD. This check comes first, so an Integrated Security flag on such a
                // string is ignored.
                AuthenticationType = SecurityMode.AzureADIntegratedSecurity;
            }
            else if (builder.IntegratedSecurity)
            {
                AuthenticationType = SecurityMode.IntegratedSecurity;
            }
            else
            {
                // Any string that is neither Azure-without-password nor integrated is treated as
                // username and password. The plain password is encrypted at once with the instance
                // key.
                AuthenticationType = SecurityMode.SpecificUsernameAndPassword;
                Username = builder.UserID;
                EncryptedPassword = builder.Password.Encrypt(important);
            }
        }

        public string EncryptPassword(string password)
        {
            // Version 0 selects the static key. The constructor sets version 1, so only an
            // instance still marked 0 uses Important.
            string key = encryptionVersion == 0 ? Important : important;
            string encrypted = null;
            if (password != null)
                encrypted = password.Encrypt(key);
            return encrypted;
        }

        public string DecryptPassword(string password)
        {
            return password.Decrypt(important);
        }

        public override ConnectionStringSettings ConnectionStringSettings()
        {
            Contract.RequiresNotNullOrEmpty<InvalidOperationException>(DataSource, "Data Source is required.");
            Contract.RequiresNotNullOrEmpty<InvalidOperationException>(DatabaseName, "Database Name is required.");

            var builder = new SqlConnectionStringBuilder();
            // This flag is true only for Windows integrated mode. Azure AD mode sets neither this
            // flag nor credentials, because its token is attached later in PrepareConnection.
            builder.IntegratedSecurity = AuthenticationType == SecurityMode.IntegratedSecurity;
            if (AuthenticationType == SecurityMode.SpecificUsernameAndPassword)
            {
                Contract.RequiresNotNullOrEmpty<InvalidOperationException>(Username, "Username is required.");
                Contract.RequiresNotNullOrEmpty<InvalidOperationException>(EncryptedPassword, "Password is required.");
                builder.UserID = Username;
                builder.Password = EncryptedPassword.Decrypt(important);
                // PersistSecurityInfo keeps the password in the connection's ConnectionString
                // after the connection opens.
                builder.PersistSecurityInfo = true;
            }
            builder.DataSource = DataSource;
            builder.InitialCatalog = DatabaseName;
            builder.ConnectTimeout = connectTimeout;
            // Encrypt and TrustServerCertificate are copied directly from the two SSL flags.
            builder.Encrypt = SSLEncryptConnection;
            builder.TrustServerCertificate = TrustSSLServerCertificate;

            return new ConnectionStringSettings(Name, builder.ConnectionString, ProviderName);
        }


        public void ResetNonPersistables()
        {
        }

        public override DataSourceException CreateDatabaseConnectionException(string message, System.Exception innerException = null)
        {
            if (innerException == null)
                return new SqlServerDatabaseConnectionException(message, Name, this);
            else
                return new SqlServerDatabaseConnectionException(message, Name, this, innerException);
        }

        public override void ThrowDatabaseExceptionIfPossible(Exception ex)
        {
            SqlException sqlException = ex as SqlException;
            if (sqlException != null)
            {
                // Matched as substrings of the message. The first match throws, and an exception
                // matching none returns without throwing.
                string[] connectionErrors = new[] { "The server was not found or was not accessible", "The operating system returned error 21" };

                //throw a nicer message using the QuasaRia exception  
                foreach (var connectionError in connectionErrors)
                {
                    if (sqlException.Message.Contains(connectionError))
                    {
                        throw CreateDatabaseConnectionException("The database is not accessible at this time.", ex);
                    }
                }
            }
        }

        protected override void PrepareConnection(DbConnection connection)
        {
            // Base preparation runs before the token is attached.
            base.PrepareConnection(connection);

            if (AuthenticationType == SecurityMode.AzureADIntegratedSecurity)
            {
                // The cast requires the connection to be a SqlClient SqlConnection.
                SqlConnection sqlConnection = (SqlConnection)connection;
                // The default AccessToken has the earliest ExpiresOn, so the first call always
                // fetches a token. Later calls reuse it until it is within 30 seconds of expiry.
                if (token.ExpiresOn <= DateTimeOffset.Now.AddSeconds(30))
                {
                    // Interactive credentials are excluded, so no sign-in prompt appears. The
                    // token is requested for the Azure SQL default scope.
                    var credential = new DefaultAzureCredential(includeInteractiveCredentials: false);
                    token = credential.GetToken(new Azure.Core.TokenRequestContext(new[] { "https://database.windows.net/.default" }));
                }
                sqlConnection.AccessToken = token.Token;
            }
        }

        /// <summary>
        /// The token is cached per instance and is not serialized.
        /// </summary>
        private Azure.Core.AccessToken token;

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Only version 0 data is rewritten: the password is decrypted with the static key and
            // re-encrypted with the instance key. An empty password just gets the version set to
            // 1.
            if (encryptionVersion == 0)
            {
                if (!string.IsNullOrWhiteSpace(EncryptedPassword))
                {
                    EncryptedPassword = EncryptedPassword.Decrypt(Important).Encrypt(important);
                }
                encryptionVersion = 1;
            }
        }
    }
}
