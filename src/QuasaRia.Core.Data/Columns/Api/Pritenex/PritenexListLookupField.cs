/*
 * Describes a list-lookup field; IsMultiValueColumn returns true only when IsMultiSelectListLookup
 * is set.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns.Api.Pritenex
{
    [JsonObject(MemberSerialization.Fields)]
    public class PritenexListLookupField : ApiEntityField
    {
        [JsonProperty] public string ListLookupName { get; set; }
        [JsonProperty] public bool IsMultiSelectListLookup { get; set; }
    }
}
