/*
 * Builds a measure group from a base table plus an ordered list of related tables, each matched by
 * catalog table name without regard to case. Resetting first runs the base reset, then rejects the
 * Pritenex API data source. It then records every related table name in the shared reset args and
 * has each related table load its physical entity and relationship. Attribute discovery and
 * column-source setting both take the base table first and then the related tables in list order.
 * GetTableView does the same lookup but throws for a name it cannot match. Reset must run before
 * these, because a related table's entity is only set during its own reset.
 */
using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Unioned;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable
{
    /// <summary>
    /// A MeasureGroup that can be constructed from more than one table.
    /// </summary>
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [System.Diagnostics.DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class MultipleTableMeasureGroup : RelatableMeasureGroup
    {
        #region Properties

        /// <summary>
        /// Tables that are related to <see cref="RelatableMeasureGroup.TableName"/> and make up this MeasureGroup.
        /// </summary>
        [XmlArray(ElementName = "RelatedTables"), XmlArrayItem(ElementName = "RelatedTable", Type = typeof(MultipleTableMeasureGroupRelatedTable))]
        public List<MultipleTableMeasureGroupRelatedTable> RelatedTables { get; set; } = new List<MultipleTableMeasureGroupRelatedTable>();


        /// <summary>
        /// Column Sources are used *only* when two tables with the same name are to be used in a MeasureGroup.
        /// </summary>
        [XmlArray(ElementName = "ColumnSources"), XmlArrayItem(ElementName = "ColumnSource", Type = typeof(ColumnSource))]
        public List<ColumnSource> ColumnSources { get; set; } = new List<ColumnSource>();

        #endregion

        #region Resetting

        /// <summary>
        /// Resets all non-persistables.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="state"></param>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // The base reset runs before the data-source check, so base-level state is already set
            // even when the check throws.
            base.ResetNonPersistables(catalogProvider, state);

            // The cast throws if some other ICatalogProvider implementation is passed in. A null
            // provider gives null through ?. and skips the check.
            if (((CatalogProvider)catalogProvider)?.DataSource is PritenexApiDataSource)
            {
                throw new FeatureNotSupportedInPritenexException($"{nameof(MultipleTableMeasureGroup)}s are not supported by the Pritenex API.");
            }

            // The state must be the cube-level reset args, which UnionedMeasureGroup passes on
            // unchanged. This way the related table names collect in the same list as those of
            // every other group in the cube.
            var args = (MeasureGroupResetNonPersistablesArgs)state;
            foreach (var table in RelatedTables)
            {
                args.TableNames.Add(table.RelatedTableName);
                // Null state is passed because the related table's reset ignores it. That reset
                // loads the entity, sets the alias to the table name when no alias is given, and
                // looks up the relationship by name.
                table.ResetNonPersistables(catalogProvider, null);
            }
        }
        #endregion

        #region Attribute Discovery

        /// <summary>
        /// Discovers measure group attributes.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="cube"></param>
        /// <param name="parentDimension"></param>
        /// <returns></returns>
        internal override IEnumerable<MeasureGroupAttribute> DiscoverAttributes(
            ICatalogProvider catalogProvider, Cube cube,
            Dimension parentDimension)
        {
            // One dictionary is shared by the base table and all related tables, so every table's
            // attributes collect in it and its values are the result.
            var attributeDictionary = new Dictionary<string, MeasureGroupAttribute>();
            // Column sources are keyed by column name, so each table pass can look up a column
            // source by the column it applies to.
            var mergedSources = ColumnSources
                .ToUniqueDictionary(c => c.ColumnName);

            // The base table goes first, then the related tables in list order.
            DiscoverAttributesInTable(TableName, Table,
                        catalogProvider, cube, parentDimension,
                        attributeDictionary, mergedSources);
            foreach (var table in RelatedTables)
            {
                DiscoverAttributesInTable(table.RelatedTableName, table.RelatedTable,
                    catalogProvider, cube, parentDimension,
                    attributeDictionary, mergedSources);
            }

            return attributeDictionary.Values;
        }
        #endregion

        #region Column Sources


        /// <summary>
        /// Establishes the column source objects, which point to the specific <see cref="Data.Columns.Column"/>s
        /// that make up the <see cref="MergedColumn"/>s in the <see cref="Standalone.UnionedMeasureGroup"/>.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="mergedColumn"></param>
        protected override void SetColumnSources(ICatalogProvider catalogProvider, MergedColumn mergedColumn)
        {
            // Each source column of the merged column takes its Column from the table whose
            // catalog name matches its own: the base table if it matches, otherwise a related
            // table.
            foreach (var source in mergedColumn.SourceColumns)
            {
                if (source.CatalogTableName.Equals(TableName,
                    StringComparison.OrdinalIgnoreCase))
                {
                    source.Column = catalogProvider.DatabaseColumn(source.CatalogTableName, source.ColumnName, Table);
                }
                else
                {
                    var found = false;
                    // The loop stops at the first match, so when two related tables share a name,
                    // the earlier entry wins. A source that matches no table keeps whatever Column
                    // it already had.
                    for (var i = 0; !found && i < RelatedTables.Count; i++)
                    {
                        var table = RelatedTables[i];

                        if (source.CatalogTableName.Equals(table.RelatedTableName,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            source.Column = catalogProvider.DatabaseColumn(source.CatalogTableName, source.ColumnName,
                                table.RelatedTable);
                            found = true;
                        }
                    }
                }


                // Base-table sources are resolved a second time through GetTableView. Since the
                // name already equals TableName, GetTableView returns Table and does not throw.
                if (source.CatalogTableName.Equals(this.TableName, StringComparison.OrdinalIgnoreCase))
                {
                    var table = GetTableView(source.CatalogTableName);

                    if (table != null)
                    {
                        source.Column = catalogProvider.DatabaseColumn(source.CatalogTableName, source.ColumnName, table);
                    }
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets a table view by its catalog name.
        /// </summary>
        /// <param name="catalogTableName"></param>
        /// <returns></returns>
        /// <exception cref="CatalogValidationException"></exception>
        protected override Entity GetTableView(string catalogTableName)
        {
            // A null or empty name fails the contract before any lookup.
            Contract.RequiresNotNullOrEmpty(catalogTableName, nameof(catalogTableName));

            Entity table = null;

            // See if this is the actual base table for the measure group.
            var found = false;
            // The comparison ignores case, so with a TableName of "Sales", both "sales" and
            // "SALES" resolve to the base table.
            if (catalogTableName.Equals(
                TableName,
                StringComparison.OrdinalIgnoreCase))
            {
                table = Table;
                found = true;
            }
            else
            {
                // The first related table with a matching name wins.
                for (var i = 0; !found && i < RelatedTables.Count; i++)
                {
                    var table2 = RelatedTables[i];

                    if (catalogTableName.Equals(table2.RelatedTableName,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        table = table2.RelatedTable;
                        found = true;
                    }
                }
            }

            // If the table's not one of the related ones, throw.
            if (!found)
            {
                // For example, with base table "Sales" and one related table "Customers", asking
                // for "Returns" throws "Unknown table: 'Returns'."
                throw new CatalogValidationException(
                    $"Unknown table: '{catalogTableName}'.");
            }

            // This can be null for a matched related table whose reset has not run, since
            // RelatedTable is only set there.
            return table;
        }



        #endregion
    }
}
