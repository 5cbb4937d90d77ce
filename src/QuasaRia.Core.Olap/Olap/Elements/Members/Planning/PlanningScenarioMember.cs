/*
 * Dimension member subclass that adds no members of its own, with opt-in JSON serialization.
 */
using QuasaRia.Core.Olap.Elements.Members.Data;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Planning
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class PlanningScenarioMember : DimensionMember
    {
    }
}
