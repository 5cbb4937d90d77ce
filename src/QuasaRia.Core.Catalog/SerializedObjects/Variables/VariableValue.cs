/*
 * One selectable value of a variable, with a name, a caption and a flag marking the default value.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Variables
{
    [XmlRoot(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class VariableValue
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// An absent isDefault attribute reads as false.
        /// </summary>
        [XmlAttribute(AttributeName = "isDefault")]
        public bool IsDefault { get; set; }
    }
}
