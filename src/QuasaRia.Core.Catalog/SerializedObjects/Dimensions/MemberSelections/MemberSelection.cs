/*
 * Gathers filters for choosing dimension members: dimensions to filter by, column-value criteria
 * and an optional active attribute. Both lists start empty, so code can add to them without null
 * checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.MemberSelections
{
	[XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class MemberSelection
    {
        [XmlArray]
        [XmlArrayItem(ElementName = "Dimension", Type = typeof(DimensionReference))]
        public List<DimensionReference> FilterDimensions { get; set; } = new List<DimensionReference>();

        /// <summary>
        /// No XmlArrayItem is given, so items serialize under the default element name for
        /// ColumnValue.
        /// </summary>
        [XmlArray]
        public List<ColumnValue> FilterAttributes { get; set; } = new List<ColumnValue>();

        [XmlElement(ElementName = "ActiveAttribute", IsNullable = true)]
        public ActiveAttribute ActiveAttribute { get; set; }
    }
}
