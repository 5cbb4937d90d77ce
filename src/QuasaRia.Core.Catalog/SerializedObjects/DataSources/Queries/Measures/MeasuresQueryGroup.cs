/*
 * Holds the serialized form of a query group that links measure groups and filters the result.
 * XmlSerializer fills MeasureGroupLinks and FilterCriteria from child elements, and each criterion
 * element name selects one LinkCriteria subtype. The inherited MeasureGroups element supplies
 * references that QueryGroup.ResetNonPersistables later turns into MeasureGroup objects. There is
 * no override here, so loading needs the state to be a MeasureGroupResetNonPersistablesArgs and
 * throws on the first unknown group name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Measures
{
    /// <summary>
    /// Combines measure groups through MeasureGroupLinks and applies filters. The base class
    /// resolves the measure group references.
    /// </summary>
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class MeasuresQueryGroup : QueryGroup
    {
        /// <summary>
        /// Starts as an empty list, so a document with no MeasureGroupLinks element yields an empty
        /// list rather than null. XmlSerializer appends each child to this list in document order.
        /// The inherited reset walks only MeasureGroupReferences, so these entries keep just what
        /// the XML set.
        /// </summary>
        [XmlArray]
        public List<MeasureGroupLink> MeasureGroupLinks { get; set; } = new List<MeasureGroupLink>();

        /// <summary>
        /// These element names match UnionQuery.FilterCriteria, including BetweenForeignColumns
        /// mapping to BetweenColumns. Keep both lists in step so the same XML parses in either
        /// place.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "ColumnsEqual", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsEqual))]
        [XmlArrayItem(ElementName = "ColumnsNotEqual", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsNotEqual))]
        [XmlArrayItem(ElementName = "ColumnValue", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValue))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualTo", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValueNotEqualTo))]
        [XmlArrayItem(ElementName = "ColumnValueEqualToParameter", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValueEqualToParameter))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualToParameter", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValueNotEqualToParameter))]
        [XmlArrayItem(ElementName = "BetweenForeignColumns", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns))]
        [XmlArrayItem(ElementName = "IsNull", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNull))]
        [XmlArrayItem(ElementName = "IsNotNull", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNotNull))]
        [XmlArrayItem(ElementName = "IsBlank", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsBlank))]
        [XmlArrayItem(ElementName = "IsNotBlank", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsNotBlank))]
        public List<QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.LinkCriteria> FilterCriteria { get; set; } = new List<QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.LinkCriteria>();
    }
}
