/*
 * Describes a module read from XML, with a name, short code, caption and two colour strings. A
 * cube resolves each of its module references against a cache keyed by name and keeps the matching
 * Module objects.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Modules
{
    [XmlRoot(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, ShortCode = {ShortCode}, Caption = {Caption}")]
    public class Module
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "shortCode")]
        public string ShortCode { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// Not read from XML, so it stays zero unless code elsewhere sets it.
        /// </summary>
        [XmlIgnore]
        public int Ordinal { get; set; }

        /// <summary>
        /// Both colours fall back to these hex strings when their attribute is missing. With no
        /// DefaultValue attribute, the serializer writes them out even when they hold the fallback.
        /// </summary>
        [XmlAttribute(AttributeName = "backgroundColorHexCode")]
        public string BackgroundColorHexCode { get; set; } = "#6600ff";

        [XmlAttribute(AttributeName = "textColorHexCode")]
        public string TextColorHexCode { get; set; } = "#ffffff";
    }


}
