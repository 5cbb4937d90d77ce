/*
 * Holds one physical data source description read from XML: data type mappings, entities,
 * relationships and excluded columns. After loading, ResetNonPersistables hands the schema itself
 * down as the state object to each entity, each relationship and each excluded column. Those
 * children can then fill in table names and other values that are not serialized from their
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Api;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class PhysicalSchema : CatalogObject
    {
		[XmlArray(IsNullable = true)]
		[XmlArrayItem(ElementName = "DataTypeMapping", Type = typeof(DataTypeMapping))]
		public List<DataTypeMapping> DataTypeMappings { get; set; }

		/// <summary>
		/// Each element name picks the concrete Entity subclass the serializer builds. A new Entity
		/// subtype needs its own XmlArrayItem here or it cannot round-trip.
		/// </summary>
		[XmlArray]
		[XmlArrayItem(ElementName = "View", Type = typeof(View))]
		[XmlArrayItem(ElementName = "Table", Type = typeof(Table))]
		[XmlArrayItem(ElementName = "ApiEntity", Type = typeof(ApiEntity))]
		public List<Entity> Tables { get; set; }

        /// <summary>
        /// No XmlArrayItem is given, so items use the serializer's default element naming for
        /// Relationship.
        /// </summary>
        [XmlArray(IsNullable = true)]
        public List<Relationship> Relationships { get; set; }

		[XmlArray(IsNullable = true)]
		[XmlArrayItem(ElementName = "Column", Type = typeof(ColumnReference))]
		public List<ColumnReference> ExcludeColumns { get; set; }

		/// <summary>
		/// Passes this schema as the state so each child can default its table names. Tables
		/// must be non-null, or this throws; null Relationships and ExcludeColumns are skipped;
		/// DataTypeMappings is never touched.
		/// </summary>
		public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            this.Tables.ForEach(t => t.ResetNonPersistables(catalogProvider, this));
            this.Relationships?.ForEach(r => r.ResetNonPersistables(catalogProvider, this));
            this.ExcludeColumns?.ForEach(c => c.ResetNonPersistables(catalogProvider, this));
        }
    }
}
