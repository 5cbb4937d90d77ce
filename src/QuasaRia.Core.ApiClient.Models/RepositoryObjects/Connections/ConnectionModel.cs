using System;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections
{
    public class ConnectionModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public Guid CatalogId { get; set; }

        public Guid DataSourceId { get; set; }

        public Guid PlanningDataSourceId { get; set; }
        /// <summary>
        /// If not empty, then this connection is unavailable because the connection references a data source
        /// that doesn't exist
        /// </summary>
        public string UnavailableDataSourceName { get; set; }

    }
}
