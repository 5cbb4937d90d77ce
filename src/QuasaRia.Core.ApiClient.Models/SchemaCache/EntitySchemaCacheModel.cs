using System;
using QuasaRia.Core.Repository.SchemaCache;

namespace QuasaRia.Core.ApiClient.Models.SchemaCache
{
    /// <summary>
    /// Encapsulates information on an entity's schemacache for downloading and uploading using the repository API.
    /// </summary>
    public class EntitySchemaCacheModel
    {
        /// <summary>
        /// Gets or sets the connection identifier.
        /// </summary>
        /// <value>
        /// The connection identifier.
        /// </value>
        public Guid ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the schema.
        /// </summary>
        /// <value>
        /// The name of the schema.
        /// </value>
        public string SchemaName { get; set; }

        /// <summary>
        /// Gets or sets the name of the entity.
        /// </summary>
        /// <value>
        /// The name of the entity.
        /// </value>
        public string EntityName { get; set; }

        /// <summary>
        /// Gets or sets the cache.
        /// </summary>
        /// <value>
        /// The cache.
        /// </value>
        public EntitySchemaCache Cache { get; set; }
    }
}
