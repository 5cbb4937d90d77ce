/*
 * Maps a cube definition to and from catalog XML, then rebuilds its runtime-only state in
 * ResetNonPersistables. That method builds the measures dimension from MeasuresDimensionProperties
 * and resets each declared dimension. It then resets each query group with one shared argument
 * object and collects the groups' measure groups, caches columns for the table names those groups
 * recorded, and adds their measures to the measures dimension. It finishes by composing
 * CubeDimensions and resolving modules from the cache passed as state. AllDimensions then lists
 * the measures dimension first, followed by CubeDimensions.
 */
using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.Curation;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Modules;
using QuasaRia.Core.Catalog.SerializedObjects.Planning;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries;
using QuasaRia.Core.Catalog.SerializedObjects.Variables;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Unions;
using QuasaRia.Core.Collections;
using Humanizer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects
{
    /// <summary>
    /// Properties in the Xml region are read from the catalog; the XmlIgnore properties are only
    /// filled in by ResetNonPersistables.
    /// </summary>
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}")]
    public class Cube : CatalogObject
    {
        #region Xml

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        [XmlElement]
        public string ObsoleteMessage { get; set; }

        [XmlArray(ElementName = "Modules")]
        [XmlArrayItem(ElementName = "Module", Type = typeof(ModuleRef))]
        public List<ModuleRef> ModuleReferences { get; set; }

        [XmlArray]
        public List<Variable> Variables { get; set; }

        [XmlElement]
        public CubePlanningProperties PlanningProperties { get; set; }

        /// <summary>
        /// Because of DefaultValue together with the initializer, XmlSerializer omits the attribute
        /// when it is true, and a cube without the attribute reads as true.
        /// </summary>
        [XmlAttribute(AttributeName = "displayFieldExplorerOnReportOpen")]
        [DefaultValue(true)]
        public bool DisplayFieldExplorerOnReportOpen { get; set; } = true;

        [XmlElement]
        public MeasuresDimensionProperties MeasuresDimensionProperties { get; set; } = new MeasuresDimensionProperties();

        /// <summary>
        /// Each element name maps to a concrete subclass; these declared dimensions are also passed
        /// to the query groups as DimensionOverrides.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "DataDimension", Type = typeof(DataDimension))]
        [XmlArrayItem(ElementName = "LookupDimension", Type = typeof(LookupDimension))]
        public List<Dimension> Dimensions { get; set; } = new List<Dimension>();

        [XmlArray]
        [XmlArrayItem(ElementName = "SingleTableMeasureGroup", Type = typeof(SingleTableMeasureGroup))]
        [XmlArrayItem(ElementName = "MultipleTableMeasureGroup", Type = typeof(MultipleTableMeasureGroup))]
        [XmlArrayItem(ElementName = "UnionedMeasureGroup", Type = typeof(UnionedMeasureGroup))]
        public List<MeasureGroup> MeasureGroups { get; set; } = new List<MeasureGroup>();

        [XmlArray(ElementName = "Queries")]
        [XmlArrayItem(ElementName = "MeasuresQueryGroup", Type = typeof(MeasuresQueryGroup))]
        [XmlArrayItem(ElementName = "UnionedQueryGroup", Type = typeof(UnionedQueryGroup))]

        public List<QueryGroup> QueryGroups { get; set; } = new List<QueryGroup>();

        [XmlElement]
        public CuratedDimensions CuratedDimensions { get; set; } = new CuratedDimensions();

        [XmlArray(ElementName = "CuratedMeasures")]
        [XmlArrayItem(ElementName = "MeasureGroupMeasureList", Type = typeof(CuratedMeasureGroupMeasureList))]
        public List<CuratedMeasureGroupMeasureList> CuratedMeasures { get; set; } = new List<CuratedMeasureGroupMeasureList>();

        #endregion

        /// <summary>
        /// Empty until ResetNonPersistables replaces it with the dimensions gathered from the query
        /// groups plus the declared ones.
        /// </summary>
        [XmlIgnore]
        protected internal UniqueList<Dimension> CubeDimensions { get; set; } = new UniqueList<Dimension>();

        /// <summary>
        /// Filled during ResetNonPersistables with the measure groups of every query group, in
        /// query group order.
        /// </summary>
        [XmlIgnore]
        public UniqueList<MeasureGroup> CubeMeasureGroups { get; set; } = new UniqueList<MeasureGroup>();

        public Cube()
        {
            // Modules starts as an empty sequence, so it is not null before ResetNonPersistables
            // runs.
            Modules = Enumerable.Empty<Module>();
        }

        [XmlIgnore]
        public MeasuresDimension MeasuresDimension { get; protected set; } = new MeasuresDimension();

        [XmlIgnore]
        public IEnumerable<Module> Modules { get; private set; }

        /// <summary>
        /// Builds a new list on every call, with the measures dimension first; e.g. with
        /// CubeDimensions [Date, Product] it returns [Measures, Date, Product].
        /// </summary>
        public IEnumerable<Dimension> AllDimensions()
        {
            List<Dimension> allDimensions = new List<Dimension>
            {
                MeasuresDimension
            };
            allDimensions.AddRange(CubeDimensions);
            return allDimensions;
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // State must be a Dictionary<string, Module>; any other type throws
            // InvalidCastException here, and the same object is passed on to each dimension's
            // reset.
            Dictionary<string, Module> moduleCache = (Dictionary<string, Module>)state;

            // Runs before the measures dimension is built, because the new dimension's name and
            // caption are read from these properties.
            MeasuresDimensionProperties.ResetNonPersistables(catalogProvider, this);

            //  set up the measures dimension
            MeasuresDimension = new MeasuresDimension
            {
                Name = MeasuresDimensionProperties.MeasuresDimensionName,
                Caption = MeasuresDimensionProperties.MeasuresDimensionCaption,
            };

            // Blank or null messages are left as they are; only a non-blank message is trimmed.
            if (!String.IsNullOrWhiteSpace(ObsoleteMessage))
            {
                this.ObsoleteMessage = this.ObsoleteMessage.Trim();
            }

            //  set up the dimensions
            foreach (Dimension dimension in this.Dimensions)
            {
                // Dimensions are reset before the query groups, which receive them through
                // DimensionOverrides.
                dimension.ResetNonPersistables(catalogProvider, state);
            }

            //  reset the measure groups
            MeasureGroupResetNonPersistablesArgs measureGroupResetArgs = new MeasureGroupResetNonPersistablesArgs {
                Cube = this,
                MeasuresDimension = this.MeasuresDimension,
                DimensionOverrides = this.Dimensions
            };

            //  Execute this foreach loop over the Queries so that the aggregation column names are set.
            foreach (QueryGroup queryGroup in this.QueryGroups)
            {
                // The same args object goes to every query group, so the TableNames and
                // CubeDimensions it gathers are the union over all groups and are read after the
                // loop.
                queryGroup.ResetNonPersistables(catalogProvider, measureGroupResetArgs);

                //  Find the measure groups that are relevant for this cube.
                CubeMeasureGroups.AddRange(queryGroup.MeasureGroups);
            }

            //  Going to the trouble to do this so we don't "overwrite" the actual dictionary of tables cached for the model catalog, which may be the same instance as that of the cube catalog.
            catalogProvider.CacheColumns(measureGroupResetArgs.TableNames.AsEnumerable());

            //  Now we know what measures are actually relevant for this cube, we can add them to the measures dimension.
            foreach (MeasureGroup mg in this.CubeMeasureGroups)
            {
                // Members receive the measures in CubeMeasureGroups order, group by group.
                this.MeasuresDimension.Members.AddRange(mg.Measures);
            }

            // Reset only after its members are added, so it works on the full set of measures for
            // this cube.
            this.MeasuresDimension.ResetNonPersistables(catalogProvider, this);


            // Dimensions gathered from the query groups come first and the declared dimensions are
            // appended after them, replacing any earlier list.
            this.CubeDimensions = new UniqueList<Dimension>(measureGroupResetArgs.CubeDimensions);
            this.CubeDimensions.AddRange(this.Dimensions);

            //  resolve the cube modules from the model catalog
            var modules = new List<Module>();
            // ModuleReferences has no default list, so a cube read without a Modules element
            // resolves no modules.
            foreach (var reference in ModuleReferences ?? Enumerable.Empty<ModuleRef>())
            {
                // Names missing from the cache are skipped without error; matching follows the
                // dictionary's key comparer.
                if (moduleCache.TryGetValue(reference.Name, out Module cachedModule))
                {
                    modules.Add(cachedModule);
                }

            }
            // Replaces the previous sequence, so only the references found in this pass remain.
            Modules = modules;
        }
    }
}
