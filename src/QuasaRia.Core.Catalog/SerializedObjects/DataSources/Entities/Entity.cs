/*
 * Describes a named data-source entity whose columns, planning columns and excluded column names
 * are loaded from XML. ResetNonPersistables must run before IsExcludedColumn: it resets every
 * column with the entity as state and builds the upper-cased exclusion set that the lookup reads.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities
{
    [DebuggerDisplay("Name = {Name}, ColumnCount={Columns.Count}")]
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class Entity : CatalogObject
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The initializer yields true when the attribute is missing, and DefaultValue makes
        /// XmlSerializer skip writing it when the value is true.
        /// </summary>
        [XmlAttribute(AttributeName = "autoDiscoverFields")]
        [DefaultValue(true)]
        public bool AutoDiscoverFields { get; set; } = true;

        /// <summary>
        /// Each element name maps to a column subclass, so the serializer builds the matching
        /// derived type for each entry.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "Column", Type = typeof(Column))]
        [XmlArrayItem(ElementName = "CalculatedColumn", Type = typeof(CalculatedColumn))]
        [XmlArrayItem(ElementName = "ApiEntityField", Type = typeof(Core.Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityField))]
        [XmlArrayItem(ElementName = "ApiComponentField", Type = typeof(Core.Catalog.SerializedObjects.DataSources.Columns.Api.ComponentFields.ApiComponentField))]
        [XmlArrayItem(ElementName = "ApiEntityMultiValueField", Type = typeof(Core.Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityMultiValueField))]
        [XmlArrayItem(ElementName = "PritenexCurrencyField", Type = typeof(Core.Catalog.SerializedObjects.DataSources.Columns.Api.Pritenex.PritenexCurrencyField))]
        public List<Column> Columns { get; set; } = new List<Column>();

        [XmlArray]
        [XmlArrayItem(ElementName = "Column", Type = typeof(Column))]
        public List<Column> PlanningColumns { get; set; } = new List<Column>();

        // Specifies one or more columns to exclude from the entity (must be a subset of columns from the underlying DB)
        [XmlArray]
        [XmlArrayItem(ElementName = "Column", Type = typeof(ColumnReference))]
        public List<ColumnReference> ExcludeColumns { get; set; } = new List<ColumnReference>();

        /// <summary>
        /// Built by ResetNonPersistables and null until then.
        /// </summary>
        private HashSet<string> excludedColumnNames;

        /// <summary>
        /// The exclusion set is rebuilt on each call and replaces any earlier set; duplicate
        /// excluded names collapse into one entry.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // Reset columns with the entity as state
            this.Columns.ForEach(c => { c.ResetNonPersistables(catalogProvider, this); });

            this.PlanningColumns.ForEach(c => { c.ResetNonPersistables(catalogProvider, this); });

            // Exclude columns list based on upper case
            this.excludedColumnNames = new HashSet<string>(
                this.ExcludeColumns.Select(c => c.ColumnName.ToUpperInvariant())
            );
        }

        public bool IsExcludedColumn(string columnName)
        {
            // Case-insensitive because both sides are upper-cased: an exclusion of Order_Id is
            // stored as ORDER_ID, so order_id matches.
            return this.excludedColumnNames.Contains(columnName.ToUpperInvariant());
        }
    }
}
