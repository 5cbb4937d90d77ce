using System.Collections.Generic;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections
{
    /// <summary>
    /// This model class contains all the information needed by the client to load and show connections.
    /// </summary>
    public class ConnectionsModel
    {
        /// <summary>
        /// Connections refer to catalogs and data sources by Id, which are resolved against the
        /// lists in this same model.
        /// </summary>
        public List<ConnectionModel> Connections { get; set; }
        public List<CatalogModel> Catalogs { get; set; }
        public List<DataSourceModel> DataSources { get; set; }
        public bool RepositoryHasConnections { get; set; }


        public bool GroupDatabaseSchemaBySchemaIdentifier { get; set; }
   }

}
