using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks
{
    /// <summary>
    /// Links a target dimension into a model, with optional name, caption, hint and prerequisite
    /// overrides.
    /// </summary>
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("Dimension = {DimensionName}")]
    public class DimensionLink : CatalogObject
    {
        /// <summary>
        /// The TargetDimension.
        /// </summary>
        [XmlAttribute(AttributeName = "dimension")]
        public string TargetDimensionName { get; set; }

        /// <summary>
        /// Optional.
        /// The TargetDimension.UniqueName by which this LinkedDimension is to be known.
        /// Available where the TargetDimension might be linked more than once or must be known by a different sense.
        /// </summary>
        [XmlAttribute(AttributeName = "dimensionUniqueNameOverride")]
        public string DimensionUniqueNameOverride { get; set; }

        /// <summary>
        /// This is the name the link is known by: the override when it is not blank, otherwise the
        /// target's name.
        /// </summary>
        [XmlIgnore]
        public string DimensionName => this.HasUniqueNameOverride ? this.DimensionUniqueNameOverride : this.TargetDimensionName;

        [XmlIgnore]
        public bool HasUniqueNameOverride => string.IsNullOrWhiteSpace(this.DimensionUniqueNameOverride) == false;

        /// <summary>
        /// Optional.
        /// A Text String to be used to describe this LinkedDimension in certain Dimension Selection Widget display contexts.
        /// </summary>
        [XmlAttribute(AttributeName = "dimensionCaptionOverride")]
        public string DimensionCaptionOverride { get; set; }

        [XmlIgnore]
        public bool HasCaptionOverride => string.IsNullOrWhiteSpace(this.DimensionCaptionOverride) == false;

        /// <summary>
        /// Optional.
        /// The name of the Relationship by which this dimension is linked.
        /// </summary>
        [XmlAttribute(AttributeName = "relationship")]
        public string RelationshipName { get; set; }

        /// <summary>
        /// Optional.
        /// A Text String to be used to describe the nature/relationship between this and the ConnectedDimension.
        /// If not provided the ConnectedDimension.Caption will be used.
        /// The Hint is used to differentiate between a LinkedDimension and a ConnectedDimension if they both reference the same ConnectedDimension.Name (i.e. and this is the reason for the Hint attribute's existence).
        /// In certain Dimension Selection Widget display contexts the Hint will be used to describe this as part of the display text.
        /// Also used when presenting the hierarchy of a Fact-Measure Catalog's Dimensions, such as in the Model Selector.
        /// </summary>
        [XmlAttribute(AttributeName = "hint")]
        public string Hint { get; set; }

        [XmlIgnore]
        public bool HasHint => string.IsNullOrWhiteSpace(Hint) == false;

        /// <summary>
        /// Optional.
        /// This dimension will be hidden until there is a selection of members from the prerequisite dimension.
        /// </summary>
        [XmlAttribute(AttributeName = "prerequisiteDimension")]
        public string PrerequisiteDimension { get; set; }

        /// <summary>
        /// Left empty because a link has no derived values to restore.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state) { }
    }
}
