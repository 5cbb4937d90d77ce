/*
 * XML-serialized entry that names a dimension in its dimension attribute and carries that
 * dimension's curated attributes as the element's text content. Its reset hook leaves both values
 * as they were loaded.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.GenericClasses;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.Curation
{
    [XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("CuratedDimensionAttributes for {DimensionName}")]
    public class CuratedDimensionAttributeList : CatalogObject
    {
        /// <summary>
        /// Defaults to empty so that the dimension attribute is still written, because
        /// XmlSerializer omits null attributes.
        /// </summary>
        [XmlAttribute("dimension")]
        public string DimensionName { get; set; } = string.Empty;

        [XmlText]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Attributes { get; set; } = string.Empty; // default value, because it's optional and we don't want it to be null when written

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }
    }
}
