using Newtonsoft.Json;
using System.Collections.Generic;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// A model used to initialise a remote gateway with the MasterView and connection details. Starts with the credential
    /// of the gateway
    /// </summary>
    [JsonObject]
    public class GatewayInitialisationCommandModel : GatewayCommandModel
    {
        /// <summary>
        /// Starts empty rather than null, so a serialised command always carries the list.
        /// </summary>
        public List<string> CatalogXml { get; set; } = new List<string>();
    }
}
