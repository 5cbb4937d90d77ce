/*
 * Carries the values returned by PlanningDatabaseSchema.RetrieveProperties; the planning
 * connection test compares SchemaVersion with the current schema version.
 */
using System;

namespace QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning
{
    public class PlanningDatabaseProperties
    {
        public int SchemaVersion { get; set; }
        public Guid ErpDataSourceId { get; set; }
        public string ErpDataSourceName { get; set; }

        public override string ToString()
        {
            return $"SchemaVersion = {SchemaVersion}, ErpDataSourceId = {ErpDataSourceId}, ErpDataSourceName = {ErpDataSourceName}";
        }
    }
}
