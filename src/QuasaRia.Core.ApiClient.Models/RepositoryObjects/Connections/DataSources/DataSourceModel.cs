using System;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources
{
    /// <summary>
    /// Base class for any data source object, which are objects used by connections to load data for analysis.
    /// </summary>
    public abstract class DataSourceModel
    {
        /// <summary>
        /// Gets or sets the ID of the data source.
        /// </summary>
        /// <value>
        /// The ID of the data source.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the data source.
        /// </summary>
        /// <value>
        /// The name of the data source.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// If true, then the web server will return
        /// a schema cache that was generated during a schema check, rather than generating a fresh
        /// scheam cache
        /// </summary>
        public bool UseSchemaMetaDataCacheOnServer { get; set; }

    }
}
