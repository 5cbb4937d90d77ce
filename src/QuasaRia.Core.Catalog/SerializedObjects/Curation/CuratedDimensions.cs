/*
 * XML-serialized curation settings made of a dimension list stored as one string plus one
 * CuratedDimensionAttributeList per curated dimension. Each list is written as a
 * DimensionAttributeList element. The reset hook does nothing, so the nested lists are not reset
 * through this object.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.GenericClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.Curation
{
    [XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("CuratedDimensionAttributes for {Dimension}")]
    public class CuratedDimensions : CatalogObject
    {
        [XmlText]
        [XmlElement(ElementName = "DimensionList")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Dimensions { get; set; } = string.Empty; // default value, because it's optional and we don't want it to be null when written

        /// <summary>
        /// Starts empty, so a document with no entries yields an empty list rather than null.
        /// </summary>
        [XmlElement(ElementName = "DimensionAttributeList", Type = typeof(CuratedDimensionAttributeList))]
        public List<CuratedDimensionAttributeList> CuratedDimensionAttributeList { get; set; } = new List<CuratedDimensionAttributeList>();

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }
    }
}
