/*
 * Checks a planning database in stages: the inherited SQL Server connection test, then whether the
 * planning tables exist, then whether the properties can be read, then how the stored schema
 * version compares with PlanningDatabaseSchema.PlanningSchemaCurrentVersion. Each failing stage
 * logs, sets a status on the shared result and returns at once, so a later stage runs only after
 * the earlier ones pass. Exceptions from the schema queries are caught and kept on the result
 * instead of propagating to the caller.
 */
using System;
using System.ComponentModel;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;
using NewtonsoftJson = Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning
{
    [NewtonsoftJson.JsonObject(NewtonsoftJson.MemberSerialization.OptIn)]
    [Description("Planning")]
    public class PlanningDatabaseConnection : Connections.DatabaseConnections.SqlServer.SqlServerDatabaseConnection
    {
        #region Fields

        /// <summary>
        /// With OptIn serialization only members marked JsonProperty are written, so this field is
        /// the persisted form of PlanningSchemaName.
        /// </summary>
        [NewtonsoftJson.JsonProperty]
        private string planningSchemaName;

        #endregion

        #region Properties

        public string PlanningSchemaName
        {
            get
            {
                return planningSchemaName;
            }

            set
            {
                planningSchemaName = value;
            }
        }

        #endregion

        #region Internal Properties

        internal Table PropertiesTableDefinition { get; set; }
        internal Table ScenariosTableDefinition { get; set; }
        internal Table CubeTablesTableDefinition { get; set; }

        #endregion

        #region Object Seam Methods

        public override DataSourceTestResult TestDataSource()
        {
            var logger = IocContainer.Instance.Get<ILogger<PlanningDatabaseConnection>>();

            logger.LogDebug("Checking status of planning data source with name '{Name}'.", Name);

            // The base result object is reused and returned; its OK status survives to the end
            // when the stored schema version equals the current one.
            var result = base.TestDataSource();
            if (result.Status != DataSourceStatus.OK)
            {
                // Check to see if we can log in.
                logger.LogDebug(result.Exception, "Could not connect to planning data source with name '{Name}'.", Name);
                return result;
            }

            // Check if the tables exist.

            bool tableExists = false;

            try
            {
                tableExists = PlanningDatabaseSchema.PlanningTablesExist(this);
            }
            catch (Exception e)
            {
                // An exception here leaves tableExists false, so it is reported as NotInitialized
                // rather than as a query failure.
                result.Exception = e;
            }

            if (!tableExists)
            {
                logger.LogDebug(result.Exception, "Could not find property table within planning data source with name '{Name}'.", Name);
                result.Status = DataSourceStatus.NotInitialized;
                return result;
            }

            // Check Version
            PlanningDatabaseProperties properties = null;

            try
            {
                properties = PlanningDatabaseSchema.RetrieveProperties(this);
            }
            catch (Exception e)
            {
                // A throw and a null return both end in CouldNotQuery; only the throw leaves an
                // exception on the result.
                result.Exception = e;
            }

            if (properties == null)
            {
                logger.LogDebug(result.Exception, "Could not query properties table of planning data source with name '{Name}'.", Name);
                result.Status = DataSourceStatus.CouldNotQuery;
                return result;
            }

            logger.LogDebug("Planning data source with name '{Name}' has version {SchemaVersion}. Current version is {PlanningSchemaCurrentVersion}.", Name, properties.SchemaVersion, Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseSchema.PlanningSchemaCurrentVersion);

            // Older stored versions need an upgrade and newer ones are unsupported: stored 3
            // against current 4 gives NeedsUpgrade, stored 5 gives UnsupportedVersion.
            if (properties.SchemaVersion < Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseSchema.PlanningSchemaCurrentVersion)
            {
                result.Status = DataSourceStatus.NeedsUpgrade;
            }
            else if (properties.SchemaVersion > Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseSchema.PlanningSchemaCurrentVersion)
            {
                result.Status = DataSourceStatus.UnsupportedVersion;
            }

            return result;
        }
        #endregion
    }
}
