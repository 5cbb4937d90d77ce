/*
 * Deserialization target for one field entry in the describe response. Each property maps to the
 * JSON key of the same name and stays null when that key is missing. ColumnParser requires
 * DataItemName and ShortLabel and picks the column shape from DataItemType and ListLookupName.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models
{
    using Newtonsoft.Json;

    public class PritenexDescribeField
    {
        [JsonProperty("DataItemName")]
        public string? DataItemName { get; set; }

        [JsonProperty("Label")]
        public string? Label { get; set; }

        [JsonProperty("ShortLabel")]
        public string? ShortLabel { get; set; }

        [JsonProperty("DataItemType")]
        public string? DataItemType { get; set; }

        [JsonProperty("TableName")]
        public string? TableName { get; set; }

        [JsonProperty("ListLookupName")]
        public string? ListLookupName { get; set; }

        [JsonProperty("ListLookupType")]
        public string? ListLookupType { get; set; }
    }
}
