using System.Xml.Linq;

namespace QuasaRia.Core.Catalog
{
    /// <summary>
    /// Reads the common attributes of catalog elements; an absent attribute gives null.
    /// </summary>
    public static class CatalogElementExtensions
    {
        public static string NameAttributeValue(this XElement element)
        {
            return element.Attribute(CatalogXmlNavigator.AttributeNames.Name)?.Value;
        }

        public static string CaptionAttributeValue(this XElement element)
        {
            return element.Attribute(CatalogXmlNavigator.AttributeNames.Caption)?.Value;
        }

        public static string ModeAttributeValue(this XElement element)
        {
            return element.Attribute(CatalogXmlNavigator.AttributeNames.Mode)?.Value;
        }
    }
}
