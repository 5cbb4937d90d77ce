using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.Defaults
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DefaultColumnHeaderFormat : DefaultFormat
    {
    }
}
