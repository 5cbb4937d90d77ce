using Newtonsoft.Json;
using System.Collections.Generic;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// Represents an entity for which there is filtering and join logic in the catalog
    /// </summary>
    [JsonObject]
    public class GatewayEntityModel
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Holds the filtering logic for the entity named by Name.
        /// </summary>
        public string Expression { get; set; } = string.Empty;
    }

    /// <summary>
    /// A model for supplying filtering logic for a list of entity names from the master catalog
    /// </summary>
    [JsonObject]
    public class GatewayEntityInfoCommandModel : GatewayCommandModel
    {

        /// <summary>
        /// Starts empty, so a command with no entities serialises as an empty array rather than
        /// null.
        /// </summary>
        public List<GatewayEntityModel> Entities { get; set; } = new List<GatewayEntityModel>();

    }



}
