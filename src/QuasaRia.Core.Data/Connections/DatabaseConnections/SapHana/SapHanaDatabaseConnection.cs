/*
 * Describes a SAP HANA server connection and turns its fields into provider connection settings
 * through an ISapHanaConnectionStringSettingsBuilder resolved from the IoC container. The
 * parameterless constructor runs first on every path. It sets the encryption version, installs
 * SapHanaDatabaseProperties and derives the instance key in important, which EncryptPassword and
 * ConnectionStringSettings use for the stored password. ThrowDatabaseExceptionIfPossible turns a
 * few recognizable provider errors into SapHanaDatabaseConnectionException, which also carries the
 * server, port and schema.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data.Common;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("SAP HANA")]
    public class SapHanaDatabaseConnection : DatabaseConnection
    {
        public const string ProviderName = "Sap.Data.Hana";
        public const int DefaultPortNumber = 30015;

        [JsonProperty]
        private string server;

        [JsonProperty]
        private string username;

        [JsonProperty]
        private string encryptedPassword;

        [JsonProperty]
        private string databaseName;

        [JsonProperty]
        private string instance;

        /// <summary>
        /// Starts at 30015. JSON deserialization writes this field directly and so does not go
        /// through the Port setter's check.
        /// </summary>
        [JsonProperty]
        private int port = DefaultPortNumber;

        /// <summary>
        /// This key has no JsonProperty, so it is never serialized and is recomputed by every
        /// constructor.
        /// </summary>
        private string important;

        /// <summary>
        /// The constructor sets this to 1, but a value present in JSON overwrites it.
        /// </summary>
        [JsonProperty]
        private int encryptionVersion;

        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        public int Port
        {
            get { return port; }
            set
            {
                // Zero and negative ports are rejected, so GetServerAndPort sees 0 only if
                // deserialization stored it.
                Contract.Requires<ArgumentException>(value > 0, "Port must be greater than zero.");
                port = value;
            }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string EncryptedPassword
        {
            get { return encryptedPassword; }
            set { encryptedPassword = value; }
        }

        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public override string LicenceId
        {
            // ReplaceLocalHostIdentifier is applied to the server first. For Server "db01" and
            // Port 30015, the id is "db01_FCLic_30015".
            get { return $"{ReplaceLocalHostIdentifier(Server)}_FCLic_{Port}"; }
        }

        public override SqlDialect SqlDialect
        {
            get { return SqlDialect.Hana; }
        }

        // SAP HANA treating everything as a timestamp
        public override bool CanStripTimeValuesInQuery
        {
            // Because of this, callers do not depend on stripping time in SQL, and
            // SapHanaDatabaseProperties maps StripTime to the bare column.
            get { return false; }
        }

        public SapHanaDatabaseConnection()
        {
            encryptionVersion = 1;

            DataSourceProperties = new SapHanaDatabaseProperties();

            important = Contract.Important("KEY_PLACEHOLDER_CONNECTION_PASSWORD" + DatabaseService.Important());
        }

        public SapHanaDatabaseConnection(ConnectionStringSettings settings) : this()
        {
            // After this() sets the defaults, parsing is delegated to the builder, which writes
            // the parsed values back into this instance.
            IocContainer.Instance.Get<ISapHanaConnectionStringSettingsBuilder>().Parse(settings, this);
        }

        /// <summary>
        /// Use this method to build the connection string from the properties of this database connection.
        /// </summary>
        public override ConnectionStringSettings ConnectionStringSettings()
        {
            // The password is decrypted with the instance key only here, when the settings are
            // built. Server and port are passed as one string, such as "db01:30015".
            return IocContainer.Instance.Get<ISapHanaConnectionStringSettingsBuilder>().Build(Name, GetServerAndPort(), instance,
                username, EncryptedPassword.Decrypt(important), ProviderName );
        }

        public override DataSourceException CreateDatabaseConnectionException(string message, Exception innerException = null)
        {
            if (innerException == null)
                return new SapHanaDatabaseConnectionException(message, Name, this);
            else
                return new SapHanaDatabaseConnectionException(message, Name, this, innerException);
        }

        public override void ThrowDatabaseExceptionIfPossible(Exception ex)
        {
            var dbException = ex as DbException;
            // Exceptions that are not DbException, and DbExceptions matching none of the checks
            // below, return without throwing, so the caller keeps handling the original.
            if (dbException != null)
            {
                // The message is lowercased, so the match ignores case. The configured
                // DatabaseName is added to the message so the two schema names can be compared.
                if (ex.Message.ToLowerInvariant().Contains("invalid schema name:"))
                {
                    throw CreateDatabaseConnectionException("Error " + ex.Message + ". Error in the schema name requested in the query. Default connection configured value: '" + DatabaseName + "'.", ex);
                }

                // This check is case-sensitive and looks for the bracketed error code anywhere in
                // the message.
                if (ex.Message.Contains("[89006]"))
                {
                    throw CreateDatabaseConnectionException("The SAP HANA database is not accessible at this time.", ex);
                }

                if (
                    ex.Message.Contains(
                        "The type initializer for 'Sap.Data.Hana.HanaConnection' threw an exception. ---> System.Exception: The specified module could not be found"))
                {
                    throw
                        CreateDatabaseConnectionException(
                            "The managed SAP HANA dll cannot find the unmanaged dll with the same version.  Restart the application and turn logging mode to Debug for more information.",
                            ex);
                }
            }
        }

        public string EncryptPassword(string password)
        {
            string key = important;
            string encrypted = null;

            // Returns null when the password is null or encryptionVersion is anything other than
            // 1.
            if (encryptionVersion == 1 && password != null)
            {
                encrypted = password.Encrypt(key);
            }

            return encrypted;
        }
        
        // We build the server and port string as server:port
        private string GetServerAndPort()
        {
            string serverAndPort = server;
            // Port 0 gives the bare server, such as "db01"; otherwise the result is "db01:30015".
            if (port != 0)
            {
                serverAndPort = $"{server}:{port}";
            }
            return serverAndPort;
        }
    }
}
