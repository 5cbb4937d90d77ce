/*
 * Attribute dimension adding nothing to the base; it carries no JSON opt-in attribute.
 */
namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    public class LookupAttributeDimension : AttributeDimension
    {
    }
}
