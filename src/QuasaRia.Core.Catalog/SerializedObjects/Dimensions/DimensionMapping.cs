/*
 * Pairs key dimensions with value dimensions. Both are serialized lists that start empty, and name
 * projections are exposed over them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class DimensionMapping
    {
        [XmlArray]
        [XmlArrayItem(ElementName = "Dimension", Type = typeof(DimensionReference))]
        public List<DimensionReference> KeyDimensions { get; set; } = new List<DimensionReference>();

        /// <summary>
        /// Lazy: reflects the list's contents when enumerated, not when the property is read.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> KeyDimensionNames => KeyDimensions.Select(d => d.DimensionName);



        [XmlArray]
        [XmlArrayItem(ElementName = "Dimension", Type = typeof(ValueDimensionReference))]
        public List<ValueDimensionReference> ValueDimensions { get; set; } = new List<ValueDimensionReference>();

        [XmlIgnore]
        public IEnumerable<string> ValueDimensionNames => ValueDimensions.Select(d => d.DimensionName);


        /// <summary>
        /// Skips references whose Target is null or empty, but a whitespace-only Target is still
        /// returned. For example, targets null, "" and " " yield just " ".
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> TargetDimensionNames => ValueDimensions.Where(d => string.IsNullOrEmpty(d.Target) == false).Select(d => d.Target);
    }
}
