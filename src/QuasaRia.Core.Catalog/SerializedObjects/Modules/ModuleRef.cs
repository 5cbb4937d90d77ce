/*
 * Names a module a cube uses; Cube looks each name up in its module cache and drops unknown names.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Modules
{
    [XmlRoot(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}")]
    public class ModuleRef
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }
}
