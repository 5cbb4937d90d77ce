/*
 * Attribute dimension adding nothing to the base beyond opt-in JSON serialization.
 */
#region

using Newtonsoft.Json;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class InjectedAttributeDimension : AttributeDimension
    {
    }
}
