/*
 * Holds an assembly name and a type name, read as XML attributes, that together name a provider
 * type.
 */
using QuasaRia.Core.Utilities;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.TypedProviders
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("{GetType().FullName,nq}")]
    public class TypedProvider
    {
        [XmlAttribute(AttributeName = "assemblyName")]
        public string AssemblyName { get; set; }

        [XmlAttribute(AttributeName = "typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// True when either name is null, empty or whitespace. For example, an assembly name with a
        /// blank type name still counts as empty.
        /// </summary>
        [XmlIgnore]
        public bool IsEmpty => string.IsNullOrWhiteSpace(AssemblyName) || string.IsNullOrWhiteSpace(TypeName);
    }
}
