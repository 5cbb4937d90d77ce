using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Data.Entities;
using System;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable
{
    /// <summary>
    /// Tables that are related to <see cref="RelatableMeasureGroup.TableName"/> and make up this MeasureGroup.
    /// </summary>
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [System.Diagnostics.DebuggerDisplay("RelatedTable = {RelatedTableName}, Relationship = {RelationshipName}")]
    public class MultipleTableMeasureGroupRelatedTable : CatalogObject, ICloneable
    {
        /// <summary>
        /// Out of the box, this is the name of the physical tablse in the database.
        /// But in the catalog itself, if a <see cref="Cube"/>-level <see cref="Table"/> is being used,
        /// this would be a Guid representing that <see cref="Table"/>.
        /// Note: this is intentionally a string, to keep it abstracted so that the <see cref="Cube"/>-level tables
        /// could be swapped out for something else without changing this object too much.
        /// </summary>
        [XmlAttribute(AttributeName = "relatedTable")]
        public string RelatedTableName { get; set; }

        /// <summary>
        /// An alias for this table, which can then be used further along the pipeline when
        /// joining out to dimension tables.
        /// </summary>
        [XmlAttribute(AttributeName = "relatedTableAlias")]
        public string RelatedTableAlias { get; set; }

        /// <summary>
        /// The name of a <see cref="Relationship"/> that relates this object to its related
        /// tables.
        /// </summary>
        [XmlAttribute(AttributeName = "relationship")]
        public string RelationshipName { get; set; }

        #region Full Definitions

        /// <summary>
        /// The actual physical RelatedTable.
        /// </summary>
        [XmlIgnore]
        public Entity RelatedTable { get; private set; }

        /// <summary>
        /// The actual underlying <see cref="DataSources.Relationships.Relationship"/> that 
        /// is described by <see cref="RelationshipName"/>.
        /// </summary>
        [XmlIgnore]
        public Relationship Relationship { get; private set; }
        #endregion

        /// <summary>
        /// Resets non persistables.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="state"></param>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // The catalog provider must have been given RelatedTableName, because the result is
            // used straight away on the next line.
            RelatedTable = catalogProvider.DatabaseTable(RelatedTableName);
            // Without an alias the table name is used, so later joins always have a name to refer
            // to.
            RelatedTable.Alias = RelatedTableAlias ?? RelatedTableName;
            Relationship = catalogProvider.Relationship(RelationshipName);
        }

        /// <summary>
        /// Returns a clone of this object.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            var clone = (MultipleTableMeasureGroupRelatedTable)MemberwiseClone();
            // The runtime links are deep-cloned, so alias changes on a clone do not reach this
            // object's table.
            clone.Relationship = (Relationship)Relationship?.Clone();
            clone.RelatedTable = (Entity)RelatedTable?.Clone();
            return clone;
        }
    }
}
