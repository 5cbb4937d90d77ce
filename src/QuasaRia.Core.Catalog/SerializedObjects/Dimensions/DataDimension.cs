/*
 * Models a dimension read from catalog XML and backed by one database table, and builds that
 * dimension's attributes from the table's columns. The XML supplies the table name, links, key
 * columns, members, hierarchies and column visibility. ResetNonPersistables then resolves the
 * Table entity and passes this dimension as state to each link, the hierarchies, the member filter
 * attributes and the column visibility. DiscoverAttributes later replaces Attributes with one
 * attribute per database column. It hides excluded columns and, when a link names this dimension,
 * the right-hand columns of its relationship's equality criteria.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.MemberSelections;
using QuasaRia.Core.Catalog.SerializedObjects.Hierarchies;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;
using Humanizer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Attribute = QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.Attribute;
using Column = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Column;
using ColumnSource = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.ColumnSource;
using ColumnVisibility = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.ColumnVisibility;
using Criteria = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsEqual;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}, Table = {Table}")]
    public class DataDimension : Dimension, ICloneable, DimensionLinks.IHasDimensionLinks, IHasTableName, IAllowsDimensionSecurity, IHasMemberCaptions, INameable
    {
        #region Serialized properties

        /// <summary>
        /// IsNullable = false means no element is written when this is null. The constructor still
        /// gives it a non-null value, so HasMemberCaptions and DiscoverAttributes can read it.
        /// </summary>
        [XmlElement(IsNullable = false)] public MemberCaption MemberCaption { get; set; }

        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        [XmlArray]
        public List<DimensionLink> DimensionLinks { get; set; }

        /// <summary>
        /// Serialized under a "Key" element. Clone copies only each column's Name into new Column
        /// objects, so any other state on a key column is dropped from the copy.
        /// </summary>
        [XmlArray(ElementName = "Key", IsNullable = false)]
        public List<Column> KeyColumns { get; set; }

        // this holds the actual serialized members.
        [XmlElement(ElementName = "Members")]
        public MemberSelection MemberSelectionProperties { get; set; } = new MemberSelection();

        // this holds the actual serialized hierarchies.
        [XmlElement]
        public HierarchyElement Hierarchies { get; set; } = new HierarchyElement();

        [XmlElement] public ColumnVisibility ColumnVisibility { get; set; } = new ColumnVisibility();

        // note that DefaultValueAttribute is not used to set an instance value.
        [DefaultValue(true)]
        [XmlAttribute(AttributeName = "allowsDimensionSecurity")]
        public bool AllowsDimensionSecurity { get; set; } = true;

        /// <summary>
        /// Sets the collections and MemberCaption up front, so they stay non-null when the XML has
        /// no matching elements and loops over them do not need null checks.
        /// </summary>
        public DataDimension()
        {
            DimensionLinks = new List<DimensionLink>();
            KeyColumns = new List<Column>();
            MemberCaption = new MemberCaption();
        }

        #endregion

        #region IHasMemberCaptions

        /// <summary>
        /// Returns false when MemberCaption is null, not an exception.
        /// </summary>
        [XmlIgnore]
        public bool HasMemberCaptions => MemberCaption?.HasMemberCaptions ?? false;

        #endregion

        #region IHasTableName

        /// <summary>
        /// Never serialized. It is filled from TableName by ResetNonPersistables, and
        /// DiscoverAttributes binds every column clone to it, so it is null until the reset has
        /// run.
        /// </summary>
        [XmlIgnore]
        public Entity Table { get; private set; }

        #endregion

        /// <summary>
        /// The base clone is a MemberwiseClone that also copies Attributes. Here MemberCaption,
        /// Table, KeyColumns, Hierarchies and ColumnVisibility get fresh copies. DimensionLinks and
        /// MemberSelectionProperties are not reassigned, so the clone and the original share those
        /// objects.
        /// </summary>
        public override object Clone()
        {
            var result = (DataDimension)base.Clone();

            result.MemberCaption = (MemberCaption)MemberCaption?.Clone();
            result.Table = (Entity)Table?.Clone();

            result.KeyColumns = new List<Column>();
            foreach (var c in KeyColumns)
            {
                result.KeyColumns.Add(new Column(c.Name));
            }

            result.Hierarchies = (HierarchyElement)Hierarchies.Clone();

            result.ColumnVisibility = (ColumnVisibility)ColumnVisibility.Clone();

            return result;
        }

        /// <summary>
        /// The base call runs first and sets Caption and each attribute's back-reference. Table is
        /// resolved before the links, hierarchies, filter attributes and column visibility are
        /// reset, and each of them receives this dimension as its state.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            base.ResetNonPersistables(catalogProvider, state);

            var entityTable = catalogProvider.DatabaseTable(TableName);

            Table = entityTable;

            if (string.IsNullOrEmpty(Caption))
            {
                Caption = Name.Humanize(LetterCasing.Title);
            }

            foreach (var l in DimensionLinks)
            {
                l.ResetNonPersistables(catalogProvider, this);
            }

            Hierarchies.ResetNonPersistables(catalogProvider, this);

            foreach (var f in MemberSelectionProperties.FilterAttributes)
            {
                f.ResetNonPersistables(catalogProvider, this);
            }

            ColumnVisibility.ResetNonPersistables(catalogProvider, this);
        }

        /// <summary>
        /// Requires the concrete CatalogProvider; any other ICatalogProvider fails the cast.
        /// Attributes is replaced, not merged. Only the first link whose DimensionName equals Name,
        /// compared case-sensitively, affects visibility.
        /// </summary>
        public void DiscoverAttributes(ICatalogProvider catalogProvider, List<DimensionLink> dimensionLinks)
        {
            var cp = (Core.Catalog.CatalogProvider)catalogProvider;

            var dimensionTable = cp.Table(TableName);

            if (dimensionTable == null)
            {
                throw new InvalidOperationException(
                    $@"Table {TableName} not found in MeasureGroupName: {Name}.");
            }

            // Keys are lower-cased names, so the caption lookup can match database columns without
            // regard to case.
            var dimensionColumns = dimensionTable.Columns.ToUniqueDictionary(c => c.Name.ToLower());

            var tableColumns = catalogProvider.DatabaseColumns(TableName);

            var link = dimensionLinks.FirstOrDefault(dl => dl.DimensionName == Name);

            Attributes = new List<Attribute>();

            foreach (var column in tableColumns)
            {
                // Every database column yields an attribute. An excluded column is still added,
                // but with IsVisible false.
                var includeDimensionAttribute = cp.IsExcludedColumn(dimensionTable, this, column) == false;

                // The code column, and the caption column when member captions exist, skip the
                // link check below. They keep only the exclusion result.
                var isCaptionOrCodeColumn = MemberCaption.CodeColumn.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase);

                var isNameColumn = false;

                if (HasMemberCaptions)
                {
                    isNameColumn = MemberCaption.CaptionColumn.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase);
                }

                if ((isCaptionOrCodeColumn || isNameColumn) == false && link != null)
                {
                    // The relationship is looked up again for each remaining column. A missing one
                    // throws at the first such column, not at the top of the method.
                    var relationship = catalogProvider.Relationship(link.RelationshipName);

                    if (relationship == null)
                    {
                        throw new InvalidOperationException(
                            $"Relationship {link.RelationshipName} not found in MeasureGroupName: {Name}.");
                    }

                    // Only ColumnsEqual criteria are checked. A column that matches any
                    // criterion's RightColumn, ignoring case, is hidden; other criterion types
                    // never hide a column.
                    var equalCriteria = relationship.LinkCriteria.OfType<Criteria>();

                    foreach (var cr in equalCriteria)
                    {
                        if (cr.RightColumn.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase))
                        {
                            includeDimensionAttribute = false;
                            break;
                        }
                    }
                }

                var caption = cp.GetColumnCaption(dimensionColumns, column);

                // Clones the column so that rebinding it to this dimension's Table leaves the
                // provider's column untouched.
                var tableColumn = (Core.Data.Columns.Column)column.Clone();
                tableColumn.UpdateTable(Table);

                var source = new ColumnSource { CatalogTableName = TableName, Column = tableColumn, ColumnName = column.ColumnName };

                // For a dimension named Customer and a column Region, this gives
                // "[Customer].[Region]".
                var uniqueName = $"[{Name}].[{column.ColumnName}]";

                var attribute = new Attribute(source)
                {
                    Caption = caption,
                    Dimension = this,
                    IsVisible = includeDimensionAttribute,
                    UniqueName = uniqueName
                };

                Attributes.Add(attribute);
            }
        }
    }
}
