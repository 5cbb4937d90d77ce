/*
 * Holds three names read from XML attributes: a relationship, a measure group and a foreign
 * measure group. The reset does nothing, so the names stay exactly as read, and nothing in this
 * class checks that they match real objects.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Data;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures
{
    [XmlType(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("RelationshipName = {RelationshipName}")]
    public class MeasureGroupLink : CatalogObject
    {
        [XmlAttribute(AttributeName = "relationship")]
        public string RelationshipName { get; set; }

        [XmlAttribute(AttributeName = "measureGroup")]
        public string MeasureGroupName { get; set; }

        [XmlAttribute(AttributeName = "foreignMeasureGroup")]
        public string ForeignMeasureGroupName { get; set; }

        /// <summary>
        /// The reset leaves all three stored names untouched.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }
    }
}
