/*
 * XML-serialized entry that ties a measure group, held in its measureGroup attribute, to its
 * curated measures, held as the element's text content. The reset hook leaves both values as
 * loaded.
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
    [DebuggerDisplay("CuratedMeasureGroup = {MeasureGroupName}")]
    public class CuratedMeasureGroupMeasureList : CatalogObject
    {
        /// <summary>
        /// Defaults to empty so the measureGroup attribute is still written when no group name is
        /// set.
        /// </summary>
        [XmlAttribute("measureGroup")]
        public string MeasureGroupName { get; set; } = string.Empty;

        [XmlText]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Measures { get; set; } = string.Empty; // default value, because it's optional and we don't want it to be null when written

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }
    }
}
