/*
 * Marker subclass: IsMultiValueColumn returns true for every instance, so these fields may expand
 * into several rows.
 */
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns.Api
{
    [JsonObject(MemberSerialization.Fields)]
    public class ApiEntityMultiValueField : ApiEntityField
    {
    }
}
