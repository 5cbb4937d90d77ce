/*
 * Subclass of DataDimension that adds no members.
 */
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Planning
{
    public class PlanningScenarioDimension : Dimensions.DataDimension
    {
    }
}
