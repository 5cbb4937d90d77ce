using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Unioned;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone
{
    /// <summary>
    /// Represents a measure group that's comprised of multiple other measure groups.
    /// </summary>
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [System.Diagnostics.DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class UnionedMeasureGroup : StandaloneMeasureGroup
    {
        #region Properties

        /// <summary>
        /// Child measure groups referenced by the UnionedMeasureGroup.
        /// </summary>
        [XmlArray(ElementName ="MeasureGroups"), XmlArrayItem(ElementName = "MeasureGroup", Type = typeof(MeasureGroupReference))]
        public List<MeasureGroupReference> MeasureGroupReferences { get; set; } = new List<MeasureGroupReference>();




        /// <summary>
        /// DataSource columns that are effectively unioned btween MeasureGroups.
        /// </summary>
        [XmlArray]
        public List<MergedColumn> MergedColumns { get; set; } = new List<MergedColumn>();

        #endregion

        #region Full definitions

        /// <summary>
        /// MeasureGroups that are sited within this Unioned MeasureGroup.
        /// </summary>
        protected List<RelatableMeasureGroup> measureGroups = new List<RelatableMeasureGroup>();

        #endregion
        #region Resetting

        /// <summary>
        /// Resets the measuregroup.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="state"></param>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            base.ResetNonPersistables(catalogProvider, state);

            // Get the actual measure groups and reset their non-persistables.
            var args = (MeasureGroupResetNonPersistablesArgs)state;
            // The state must be a MeasureGroupResetNonPersistablesArgs, otherwise the cast throws
            // InvalidCastException.
            var cube = args.Cube;
            foreach (var mgReference in MeasureGroupReferences)
            {
                // Every referenced group must be relatable, otherwise the cast throws before the
                // null check is reached.
                var measureGroup = (RelatableMeasureGroup)
                    catalogProvider.MeasureGroup(cube, mgReference.MeasureGroupName);
                if (measureGroup == null)
                {
                    throw new CatalogValidationException($"Cannot find measure group named " +
                        $"'{mgReference.MeasureGroupName}' in cube '{cube.Name}'.");
                }
                // Each child is reset before it is used, so its tables are loaded before
                // SetSourceColumns runs below.
                measureGroup.ResetNonPersistables(catalogProvider, args);
                // measureGroups is only ever appended to, so resetting the same instance twice
                // lists each child twice.
                measureGroups.Add(measureGroup);
            }

            // Now go through all the measures within this measure group and reset them.
            foreach (var measure in Measures)
            {
                // Measures are reset against this group after the children, which lets them see
                // the loaded child groups.
                measure.ResetNonPersistables(catalogProvider, this);
            }

            // Now send all of the underlying measure groups off to set their source columns.
            foreach (var mg in measureGroups)
            {
                // This must run last, because source columns need both the reset children and the
                // reset measures.
                mg.SetSourceColumns(catalogProvider, Measures, MergedColumns);
            }
        }


        



        #endregion

        #region Cloning

        /// <summary>
        /// Clones this <see cref="UnionedMeasureGroup"/>.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            var clone = (UnionedMeasureGroup)base.Clone();
            // Measures is a new list but holds the same Measure objects, since the base clone is
            // shallow.
            clone.Measures = new List<Measure>(Measures);
            clone.MeasureGroupReferences = new List<MeasureGroupReference>(
                MeasureGroupReferences.Select(mg => (MeasureGroupReference)mg.Clone()));
            clone.MergedColumns = new List<MergedColumn>(
                MergedColumns.Select(u => (MergedColumn)u.Clone()));
            // Children are cloned as well, so changing a clone's column sources leaves this
            // group's children untouched.
            clone.measureGroups = new List<RelatableMeasureGroup>(
                measureGroups.Select(mg => (RelatableMeasureGroup)mg.Clone()));
            return clone;
        }


        #endregion



        /// <summary>
        /// Discovers attributes.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="cube"></param>
        /// <param name="parentDimension"></param>
        /// <returns></returns>
        internal override IEnumerable<MeasureGroupAttribute> DiscoverAttributes(
            ICatalogProvider catalogProvider, Cube cube,
            Dimension parentDimension)
        {
            var attributes = new List<MeasureGroupAttribute>();
            var mergedAttributes = new List<MeasureGroupAttribute>();
            foreach (var mergedColumn in MergedColumns)
            {
                var attr = new MeasureGroupAttribute
                {
                    Dimension = parentDimension,
                    UniqueName = $"[{parentDimension.Name}].[{Name.Replace(" ", "")}].[{mergedColumn.Name}]",
                    Caption = mergedColumn.Caption,
                    MeasureGroupName = Name,
                    MeasureGroupCaption = Caption
                };
                // Sources are cloned so that setting Column below does not change the MergedColumn
                // definition.
                attr.Sources.AddRange(mergedColumn.SourceColumns.Select(s => (ColumnSource)s.Clone()));
                attributes.Add(attr);
                mergedAttributes.Add(attr);
            }

            // Now add the related measure groups.
            foreach (var measureGroup in measureGroups)
            {
                foreach (var measureGroupAttribute in measureGroup.DiscoverAttributes(catalogProvider, cube, parentDimension))
                {
                    // MeasureGroupAttributes may have ColumnSources that came from Unioned Measures.
                    foreach (var columnSource in measureGroupAttribute.Sources)
                    {
                        foreach (var mergedAttribute in mergedAttributes)
                        {
                            foreach (var mergedAttributeSource in mergedAttribute.Sources)
                            {
                                 // When a child attribute reads a column that a merged attribute
                                 // also reads, the merged source takes the child's column and the
                                 // child attribute is hidden, so the cube shows that column once.
                                 if (columnSource.Equals(mergedAttributeSource))
                                {
                                    // The column is cloned so the merged attribute does not share
                                    // a Column instance with the child.
                                    mergedAttributeSource.Column = (QuasaRia.Core.Data.Columns.Column) columnSource.Column.Clone();
                                    measureGroupAttribute.IsVisible = false;
                                }
                            }
                        }
                    }

                    attributes.Add(measureGroupAttribute);
                }
            }

            return attributes;
        }







        #region MeasureGroup For Source

        /// <summary>
        /// Gets the measure group relating to a column in the cube's measure tables.
        /// </summary>
        /// <param name="catalogTableName"></param>
        /// <returns></returns>
        internal override MeasureGroup MeasureGroupForMeasureSource(string catalogTableName)
        {
            Contract.RequiresNotNullOrEmpty(catalogTableName, nameof(catalogTableName));

            // Only single-table children are searched. The match ignores case, and null is
            // returned when nothing matches.
            return measureGroups
                .OfType<SingleTableMeasureGroup>()
                .FirstOrDefault(mg => mg.TableName.Equals(catalogTableName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Measure Groups





        /// <summary>
        /// Gets a measure group by name.
        /// </summary>
        /// <param name="measureGroupName"></param>
        /// <returns></returns>
        public MeasureGroup MeasureGroup(string measureGroupName)
        {
            // Only children loaded by ResetNonPersistables are searched, so this returns null
            // until that has run.
            return measureGroups.FirstOrDefault(mg => mg.Name.Equals(measureGroupName, StringComparison.OrdinalIgnoreCase));
        }
        #endregion



        internal override IEnumerable<string> AddDimensionLink(DimensionLink dimensionLink)
        {
            throw new NotImplementedException($"{nameof(UnionedMeasureGroup)} doesn't support planning yet.");
        }




        #region Helper Methods

        /// <summary>
        /// Gets a table view based on its catalog name.
        /// </summary>
        /// <param name="catalogTableName"></param>
        /// <returns></returns>
        protected override Entity GetTableView(string catalogTableName)
        {
            return measureGroups
                .FirstOrDefault(mg => mg.TableName == catalogTableName)
                ?.Table;
        }



        #endregion
    }
}
