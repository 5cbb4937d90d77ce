/*
 * A SQL Server database connection that also names a planning schema, and inherits every SQL
 * Server setting.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SqlServer;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.Planning
{
    public class PlanningDatabaseConnectionModel : SqlServerDatabaseConnectionModel
    {
        public string PlanningSchemaName { get; set; }
    }
}
