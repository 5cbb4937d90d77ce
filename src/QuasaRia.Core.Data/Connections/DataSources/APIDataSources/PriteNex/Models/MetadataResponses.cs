/*
 * Data shapes for Pritenex metadata calls. A MetadataRequest is serialized with the names
 * metadataType and metadataKeys. A response comes back wrapped in RootMetadataResponse under
 * "Data". MetadataResponse itself is filled by MetadataResponseJsonConverter rather than by
 * attribute mapping, and each MetadataRecord carries its list of Lookup entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models.JsonConverters;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models
{
    public class MetadataRequest
    {
        [JsonProperty("metadataType")]
        public string MetadataType { get; set; }

        [JsonProperty("metadataKeys")]
        public IEnumerable<string> MetadataKeys { get; set; }
    }
    
    public class RootMetadataResponse
    {
        [JsonProperty("Data")]
        public MetadataResponse Data { get; set; }
    }
    
    /// <summary>
    /// Every deserialization of MetadataResponse goes through the converter's ReadJson, including
    /// the one nested in RootMetadataResponse.Data. This is why its properties have no JsonProperty
    /// names.
    /// </summary>
    [JsonConverter(typeof(MetadataResponseJsonConverter))]
    public class MetadataResponse
    {
        public string MetadataType { get; set; }
        
        /// <summary>
        /// Keyed by record key. If several records share a key, the converter keeps only the first.
        /// </summary>
        public Dictionary<string, MetadataRecord> Records { get; set; }
        
        public List<string> MissingKeys { get; set; }
    }

    public class MetadataRecord
    {
        [JsonProperty("LookupName")]
        public string LookupName { get; set; }
        
        [JsonProperty("LookupKeys")]
        public List<Lookup> LookupKeys { get; set; }
        
        [JsonProperty("LookupDisplay")]
        public string LookupDisplay { get; set; }
    }

    public class Lookup
    {
        [JsonProperty("LookupName")]
        public string LookupName { get; set; }
 
        [JsonProperty("LookupValue")]
        public string LookupValue { get; set; }
 
        [JsonProperty("LookupDescription")]
        public string LookupDescription { get; set; }
 
        [JsonProperty("LookupValueDisabled")]
        public bool LookupValueDisabled { get; set; }

        /// <summary>
        /// Nullable, so a missing Deprecate value stays null instead of becoming false.
        /// </summary>
        [JsonProperty("Deprecate")]
        public bool? Deprecate { get; set; }
    }
}
