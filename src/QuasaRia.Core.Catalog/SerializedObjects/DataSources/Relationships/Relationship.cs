/*
 * Describes a join between a primary table and a foreign table, with a join type, navigation, a
 * parameter and a list of typed link criteria from XML. Equality is derived from the hash code,
 * which combines the name, both table names, the join type and each criterion. Clone copies the
 * criteria one by one, and reset passes the relationship itself to every criterion as state.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Data;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships
{
    [DebuggerDisplay("Name = {Name}")]
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class Relationship : CatalogObject, ICloneable, IHasTableName
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Primary side's table.
        /// </summary>
        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName = "foreignTable")]
        public string ForeignTableName { get; set; }

        [XmlAttribute(AttributeName = "joinType")]
        public JoinType JoinType { get; set; }

        [XmlAttribute(AttributeName = "navigation")]
        public string Navigation { get; set; }

        [XmlAttribute(AttributeName = "parameter")]
        public string Parameter { get; set; }

        /// <summary>
        /// Element names pick the criterion subclass. The list has no initializer, so it stays null
        /// unless the XML supplies the element, and GetHashCode, Clone and the reset all require it
        /// to be non-null.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "ColumnsEqual", Type = typeof(ColumnsEqual))]
        [XmlArrayItem(ElementName = "ColumnsNotEqual", Type = typeof(ColumnsNotEqual))]
        [XmlArrayItem(ElementName = "ColumnValue", Type = typeof(ColumnValue))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualTo", Type = typeof(ColumnValueNotEqualTo))]
        [XmlArrayItem(ElementName = "ColumnValueEqualToParameter", Type = typeof(ColumnValueEqualToParameter))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualToParameter", Type = typeof(ColumnValueNotEqualToParameter))]
        [XmlArrayItem(ElementName = "BetweenColumns", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns))]
        [XmlArrayItem(ElementName = "IsNull", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNull))]
        [XmlArrayItem(ElementName = "IsNotNull", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNotNull))]
        [XmlArrayItem(ElementName = "IsBlank", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsBlank))]
        [XmlArrayItem(ElementName = "IsNotBlank", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsNotBlank))]
        public System.Collections.Generic.List<LinkCriteria> LinkCriteria { get; set; }

        /// <summary>
        /// Values are added in a fixed order: Name, TableName, ForeignTableName, JoinType, then
        /// each criterion in list order; Navigation and Parameter are not included.
        /// </summary>
        public override int GetHashCode()
        {
            var properties = new System.Collections.Generic.List<object>();

            properties.AddRange(new object[] { Name, TableName, ForeignTableName });
            properties.Add(JoinType);
            properties.AddRange(LinkCriteria); // Contents of list, not list object.

            return HashCodeGenerator.Generate(properties);
        }

        /// <summary>
        /// Two relationships of the same runtime type count as equal when their hash codes match,
        /// so any field left out of GetHashCode does not affect equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return GetHashCode() == obj.GetHashCode();
        }

        /// <summary>
        /// MemberwiseClone shares the criteria list, so the list is replaced with a new list of
        /// cloned criteria; edits to the copy's criteria then leave the original's criteria
        /// untouched.
        /// </summary>
        public object Clone()
        {
            var Clone = (Relationship)this.MemberwiseClone();

            // Deep copy the criteria list
            Clone.LinkCriteria = new System.Collections.Generic.List<LinkCriteria>();
            this.LinkCriteria.ForEach(link => { Clone.LinkCriteria.Add((LinkCriteria)link.Clone()); });

            return Clone;
        }

        /// <summary>
        /// Each criterion receives this relationship, not the caller's state, as its reset state.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            this.LinkCriteria.ForEach(l => { l.ResetNonPersistables(catalogProvider, this); });
        }
    }
}
