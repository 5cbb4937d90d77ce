using System;
using System.Collections.Generic;
using QuasaRia.Core.Data.Connections;

namespace QuasaRia.Core.Olap.DataProviders
{
    public class RefreshDataProvidersResult
    {
        /// <summary>
        /// Set by Refresh implementations when the providers were loaded.
        /// </summary>
        public bool Loaded { get; set; }

        // Repository Connectivity Problems

        public bool NoPermissionsToRepositoryConnections { get; set; }

        public bool RepositoryHasConnections { get; set; }

        public string UnavailableDataSourcesMessage { get; set; }

        // if we have a mix of successful providers and some that are in error, the successful providers are 
        // loaded, and the key-value pairs of errors are represented here
        public Dictionary<Connection, Exception> CatalogValidationExceptions { get; set; } = new Dictionary<Connection, Exception>();

    }
}
