/*
 * Holds the configuration file a gateway reads to set itself up: its address, SQL Server
 * connection details and log level. Opt-in serialization means only members marked JsonProperty
 * are read or written, and explicit names keep the file format stable. After deserialization, a
 * text level found under loggingLevel is converted into LogLevel. ToSQLServerModel hands the
 * database settings to the model used for connection strings.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Security;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// Represents the contents of the configuration file used by the gateway to self-configure
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class GatewayServiceConfiguration : IRepositoryObject, IHasId, INameable
    {
        /// <summary>
        /// This private field is serialised under its own name. It only carries the raw text level
        /// from the file until OnDeserialized converts it.
        /// </summary>
        [JsonProperty]
        private string loggingLevel;

        // Naming the properties for serialisation specifically. If we decide to re-name any it doesn't break backwards compatibility
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("gatewayServiceAddressUrl")]
        public string GatewayServiceAddressUrl { get; set; }

        // Database connection details
        [JsonProperty("authenticationType")]
        public SecurityMode AuthenticationType { get; set; }

        [JsonProperty("dataSource")]
        public string DataSource { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Copied into EncryptedPassword by ToSQLServerModel, so it is later run through
        /// DecryptPassword when a connection string is built.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("connectTimeout")]
        public int ConnectTimeout { get; set; }

        [JsonProperty("sslEncryptConnection")]
        public bool SSLEncryptConnection { get; set; }

        [JsonProperty("trustSSLServerCertificate")]
        public bool TrustSSLServerCertificate { get; set; }

        /// <summary>
        /// Serialised under its member name "LogLevel", unlike the other properties, which use
        /// explicit lowercase names.
        /// </summary>
        [JsonProperty]
        public LogLevel LogLevel { get; set; }

        public GatewayDataSourceSQLServerModel ToSQLServerModel()
        {
            // Id, Name, GatewayServiceAddressUrl and LogLevel are not carried into the SQL Server
            // model.
            return new GatewayDataSourceSQLServerModel() {
                AuthenticationType = AuthenticationType,
                DataSource = DataSource,
                Username = Username,
                EncryptedPassword = Password,
                ConnectTimeout = ConnectTimeout,
                SSLEncryptConnection = SSLEncryptConnection,
                TrustSSLServerCertificate = TrustSSLServerCertificate,
            };
        }

        /// <summary>
        /// Json.NET calls this after all members are populated, so a converted loggingLevel
        /// overrides any LogLevel read directly.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // When loggingLevel is missing or empty, LogLevel keeps its deserialised value, or
            // Trace (enum value 0) if none was given.
            if (!string.IsNullOrEmpty(loggingLevel))
            {
                // Information is passed as the fallback argument to the conversion.
                LogLevel = loggingLevel.ToMicrosoftLoggingLevelFromQuasaRia(LogLevel.Information);
                // Cleared once converted, so the raw text is not kept alongside LogLevel.
                loggingLevel = null;
            }
        }
    }
}
