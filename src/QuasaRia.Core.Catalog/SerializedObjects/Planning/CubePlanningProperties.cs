/*
 * Maps a cube's planning settings from catalog XML. The settings are a support flag, caption and
 * description, an optional header dimension, and five lists that name dimensions, mappings and
 * relationships. Each list defaults to empty, so a missing element reads as an empty list rather
 * than null. HeaderDimension has no default and stays null when its element is absent. The class
 * has no logic of its own; it only carries these values for other code to read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.TypedProviders;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;

namespace QuasaRia.Core.Catalog.SerializedObjects.Planning
{
    [XmlType(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class CubePlanningProperties
    {
        /// <summary>
        /// Plain bool attribute; an absent attribute reads as false.
        /// </summary>
        [XmlAttribute(AttributeName = "cubeSupportsPlanning")]
        public bool CubeSupportsPlanning { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        [XmlElement]
        public PlanningHeaderDimension HeaderDimension { get; set; }

        /// <summary>
        /// Each SubstituteDimensionLink element names a dimension and the dimension that stands in
        /// for it.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "SubstituteDimensionLink", Type = typeof(PlanningSubstituteDimensionLink))]
        public List<PlanningSubstituteDimensionLink> DimensionsToSubstitute { get; set; } = new List<PlanningSubstituteDimensionLink>();

        /// <summary>
        /// Read from DimensionMapping elements.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "DimensionMapping", Type = typeof(DimensionMapping))]
        public List<DimensionMapping> DimensionsToInferMissingMembersFor { get; set; } = new List<DimensionMapping>();

        /// <summary>
        /// Read from Relationship elements.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Relationship", Type = typeof(Relationship))]
        public List<Relationship> RelationshipsToSubstitute { get; set; } = new List<Relationship>();

        /// <summary>
        /// This list and SingleMemberRequired both use Dimension as the item element name, but each
        /// list is read from its own container element.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Dimension", Type = typeof(DimensionReference))]
        public List<DimensionReference> DimensionsToIgnore { get; set; } = new List<DimensionReference>();

        [XmlArray]
        [XmlArrayItem(ElementName = "Dimension", Type = typeof(DimensionReference))]
        public List<DimensionReference> SingleMemberRequired { get; set; } = new List<DimensionReference>();
    }
}
