/*
 * Names a hierarchy importer by assembly and type name, stored as plain strings.
 */
using System;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Hierarchies
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class HierarchyImporterSetting : CatalogObject, ICloneable
    {
        [XmlAttribute(AttributeName = "assemblyName")]
        public string AssemblyName { get; set; }

        [XmlAttribute(AttributeName = "typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// Both properties are plain strings, so there is nothing to resolve here.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }

        /// <summary>
        /// A shallow copy is enough for the two string properties declared here.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
