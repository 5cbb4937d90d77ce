/*
 * Base for measure groups that read from a catalog table and link to dimensions.
 * ResetNonPersistables resolves the table, records its name in the shared state, then resets
 * measures and links, binds measure source columns and resets the filter criteria. As its last
 * step it asks the concrete provider to discover dimension relationships. SetColumnSources binds
 * only sources that point at this group's table, and the column view comes from the subclass's
 * GetTableView. DiscoverAttributesInTable turns a table's database columns into measure group
 * attributes keyed by unique name.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Unioned;
using Column = QuasaRia.Core.Data.Columns.Column;


namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public abstract class RelatableMeasureGroup
        : MeasureGroup, IHasTableName, IHasDimensionLinks, ICloneable
    {
        #region Serialized properties

        [XmlAttribute(AttributeName = "table")] public string TableName { get; set; }

        /// <summary>
        /// AddDimensionLink adds to this list and keeps at most one link per dimension name.
        /// </summary>
        [XmlArray] public List<DimensionLink> DimensionLinks { get; set; } = new List<DimensionLink>();

        /// <summary>
        /// Each XmlArrayItem maps an element name to a concrete criteria type, so this list of
        /// LinkCriteria can hold mixed subclasses and read them back as the right types.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "ColumnsEqual", Type = typeof(ColumnsEqual))]
        [XmlArrayItem(ElementName = "ColumnsNotEqual", Type = typeof(ColumnsNotEqual))]
        [XmlArrayItem(ElementName = "ColumnValue", Type = typeof(ColumnValue))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualTo", Type = typeof(ColumnValueNotEqualTo))]
        [XmlArrayItem(ElementName = "ColumnValueEqualToParameter", Type = typeof(ColumnValueEqualToParameter))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualToParameter",
            Type = typeof(ColumnValueNotEqualToParameter))]
        [XmlArrayItem(ElementName = "BetweenForeignColumns",
            Type = typeof(Dimensions.DimensionLinks.Between.BetweenColumns))]
        [XmlArrayItem(ElementName = "IsNull", Type = typeof(Dimensions.DimensionLinks.Criteria.Nulls.IsNull))]
        [XmlArrayItem(ElementName = "IsNotNull", Type = typeof(Dimensions.DimensionLinks.Criteria.Nulls.IsNotNull))]
        [XmlArrayItem(ElementName = "IsBlank", Type = typeof(Dimensions.DimensionLinks.Criteria.Blanks.IsBlank))]
        [XmlArrayItem(ElementName = "IsNotBlank", Type = typeof(Dimensions.DimensionLinks.Criteria.Blanks.IsNotBlank))]
        public List<LinkCriteria> FilterCriteria { get; set; } = new List<LinkCriteria>();

        #endregion

        [XmlAttribute(AttributeName = "alias")] public string Alias { get; set; }

        /// <summary>
        /// Not serialized. It is set from TableName by ResetNonPersistables.
        /// </summary>
        [XmlIgnore] public Entity Table { get; private set; }

        /// <summary>
        /// The state must be a MeasureGroupResetNonPersistablesArgs, or the cast throws. Its
        /// TableNames collects this group's table. Table is assigned before measures and links are
        /// reset with this group as state. An empty Caption takes Name unchanged, without the
        /// humanizing that dimensions apply. Source columns are bound before the filter criteria
        /// are reset, and relationship discovery runs last.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            base.ResetNonPersistables(catalogProvider, state);

            var persistState = (MeasureGroupResetNonPersistablesArgs)state;

            Table = catalogProvider.DatabaseTable(TableName);

            persistState.TableNames.Add(TableName);

            foreach (var m in Measures)
            {
                m.ResetNonPersistables(catalogProvider, this);
            }

            foreach (var l in DimensionLinks)
            {
                l.ResetNonPersistables(catalogProvider, this);
            }

            if (string.IsNullOrWhiteSpace(Caption))
            {
                Caption = Name;
            }

            // Merged columns are passed as empty here, so only measure sources are bound at this
            // point.
            SetSourceColumns(catalogProvider, Measures, Enumerable.Empty<MergedColumn>());

            foreach (var i in FilterCriteria)
            {
                i.ResetNonPersistables(catalogProvider, this);
            }

            ((Core.Catalog.CatalogProvider)catalogProvider).DiscoverDimensionRelationships(this, persistState);
        }

        /// <summary>
        /// Binds measure sources first, then merged-column sources, through the matching
        /// SetColumnSources overload.
        /// </summary>
        public override void SetSourceColumns(ICatalogProvider catalogProvider, IEnumerable<Measure> measures,
            IEnumerable<MergedColumn> mergedColumns)
        {
            foreach (var c in measures)
            {
                SetColumnSources(catalogProvider, c);
            }

            foreach (var m in mergedColumns)
            {
                SetColumnSources(catalogProvider, m);
            }
        }

        /// <summary>
        /// The Measures and DimensionLinks lists are new, but they hold the same objects as the
        /// original. Only Table is cloned.
        /// </summary>
        public override object Clone()
        {
            var retVal = (SingleTableMeasureGroup)base.Clone();

            retVal.Measures = new List<Measure>(Measures);
            retVal.DimensionLinks = new List<DimensionLink>(DimensionLinks);
            retVal.Table = (Entity)Table.Clone();

            return retVal;
        }

        /// <summary>
        /// Returns this group when catalogTableName matches TableName, ignoring case, and null
        /// otherwise. A null or empty name is rejected by the contract check.
        /// </summary>
        internal override MeasureGroup MeasureGroupForMeasureSource(string catalogTableName)
        {
            Contract.RequiresNotNullOrEmpty(catalogTableName, nameof(catalogTableName));

            MeasureGroup retVal = null;

            if (TableName.Equals(catalogTableName, StringComparison.OrdinalIgnoreCase))
            {
                retVal = this;
            }

            return retVal;
        }

        /// <summary>
        /// A link is skipped when one with the same DimensionName, compared case-sensitively,
        /// already exists. This group's table name is returned either way.
        /// </summary>
        internal override IEnumerable<string> AddDimensionLink(DimensionLink dimensionLink)
        {
            if (DimensionLinks.Any(dl => dl.DimensionName == dimensionLink.DimensionName) == false)
            {
                DimensionLinks.Add(dimensionLink);
            }

            return new List<string> { TableName };
        }

        /// <summary>
        /// Three checks apply in order, and each runs only if the previous one passed. The column
        /// must not be excluded for the table; the null means no dimension is given. It must not be
        /// a source of any measure whose aggregator is None. It must not be a caption or name
        /// column of a related dimension. For example, an Amount column behind a measure with
        /// aggregator None is hidden, but it stays visible when that measure has any other
        /// aggregator.
        /// </summary>
        protected bool IsColumnVisible(CatalogProvider catalogProvider, Cube cube, DataSources.Entities.Entity schemaTable,
            Column column)
        {
            var retVal = catalogProvider.IsExcludedColumn(schemaTable, null, column) == false;

            if (retVal)
            {
                retVal = Measures.Any(m => m.Sources.Any(s => s.ColumnName.Equals(column.ColumnName,
                                               StringComparison.OrdinalIgnoreCase))
                                           && m.Aggregator == SetFunction.None) == false;
            }

            if (retVal)
            {
                retVal = catalogProvider.IsColumnRelatedDimensionsCaptionOrNameColumn(cube, this, column) == false;
            }

            return retVal;
        }

        /// <summary>
        /// Throws when the provider has no schema table of that name. Entries in result are keyed
        /// by unique name, so a later column with the same name overwrites an earlier one.
        /// </summary>
        protected void DiscoverAttributesInTable(string tableName, Entity table, ICatalogProvider catalogProvider,
            Cube cube, Dimension parentDimension, Dictionary<string, MeasureGroupAttribute> result,
            Dictionary<string, ColumnSource> columnSources)
        {
            var cp = (Core.Catalog.CatalogProvider)catalogProvider;

            var schemaTable = cp.Table(tableName);

            if (schemaTable == null)
            {
                throw new InvalidOperationException($"Table {tableName} not found.  MeasureGroupName: {Name}.");
            }

            var measureGroupColumns = schemaTable.Columns.ToUniqueDictionary(c => c.Name.ToLower());

            var tableColumns = catalogProvider.DatabaseColumns(tableName);

            schemaTable.Columns.Except(schemaTable.Columns.OfType<CalculatedColumn>()).ToUniqueDictionary(c => c.Name)
                .Any();

            foreach (var column in tableColumns)
            {
                var includeAttribute = true;

                // When columnSources has an entry for this column name from a different table, the
                // column is left out here.
                if (columnSources.TryGetValue(column.ColumnName, out var columnSource))
                {
                    includeAttribute = columnSource.CatalogTableName.Equals(tableName, StringComparison.OrdinalIgnoreCase);
                }

                if (includeAttribute)
                {
                    var isVisible = IsColumnVisible(cp, cube, schemaTable, column);

                    var caption = cp.GetColumnCaption(measureGroupColumns, column);

                    // The clone is bound to the given table entity, so the provider's column
                    // object is not changed.
                    var columnClone = (Column)column.Clone();
                    columnClone.UpdateTable(table);
                    var source = new ColumnSource { CatalogTableName = tableName, Column = columnClone, ColumnName = column.ColumnName };

                    // With parent dimension Sales, group Orders and column Amount, this gives
                    // "[Sales].[Orders].[Amount]".
                    var uniqueName = $"[{parentDimension.Name}].[{Name}].[{column.ColumnName}]";

                    var attribute = new MeasureGroupAttribute(source)
                    {
                        Caption = caption,
                        Dimension = parentDimension,
                        MeasureGroupName = Name,
                        MeasureGroupCaption = Caption,
                        IsVisible = isVisible,
                        UniqueName = uniqueName
                    };

                    result[attribute.UniqueName] = attribute;
                }
            }
        }

        /// <summary>
        /// Only sources whose CatalogTableName equals TableName, ignoring case, are bound. When
        /// GetTableView returns null, the source's Column is left as it was.
        /// </summary>
        protected virtual void SetColumnSources(ICatalogProvider catalogProvider, Measure measure)
        {
            foreach (var s in measure.Sources)
            {
                if (s.CatalogTableName.Equals(TableName, StringComparison.OrdinalIgnoreCase))
                {
                    var tableView = GetTableView(s.CatalogTableName);

                    if (tableView != null)
                    {
                        s.Column = catalogProvider.DatabaseColumn(s.CatalogTableName, s.ColumnName, tableView);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same table filter and null-view rule to merged-column sources.
        /// </summary>
        protected virtual void SetColumnSources(ICatalogProvider catalogProvider, MergedColumn mergedColumn)
        {
            foreach (var s in mergedColumn.SourceColumns)
            {
                if (s.CatalogTableName.Equals(TableName, StringComparison.OrdinalIgnoreCase))
                {
                    var tableView = GetTableView(s.CatalogTableName);

                    if (tableView != null)
                    {
                        s.Column = catalogProvider.DatabaseColumn(s.CatalogTableName, s.ColumnName, tableView);
                    }
                }
            }
        }
    }
}
