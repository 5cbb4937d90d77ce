using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataDictionary;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Catalog.SerializedObjects.Modules;
using QuasaRia.Core.Catalog.SerializedObjects.Security;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Xml;

namespace QuasaRia.Core.Catalog.SerializedObjects
{
    //------------------------------------------------------------
    // The root element of the catalog definition.
    //
    // Cubes contain the definition of the measures and dimensions
    // that a user can use.
    //------------------------------------------------------------
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Version = {Version}")]
    public class Catalog : CatalogObject, IXmlSerializableObject, INameable
    {
        //------------------------------------------------------------
        // NOT SERIALIZED.
        //
        // List of all measure groups, by lower-case name
        //------------------------------------------------------------
        [XmlIgnore]
        public Dictionary<string, MeasureGroup> measureGroupsByName;


        //------------------------------------------------------------
        // Catalog name
        //------------------------------------------------------------
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }


        //------------------------------------------------------------
        // Catalog version number
        //------------------------------------------------------------
        [XmlAttribute(AttributeName = "version")]
        public double Version { get; set; }


        //------------------------------------------------------------
        // The security provider that defines what measure groups,
        // dimensions, members, measures and columns are visible to 
        // a user.
        //------------------------------------------------------------
        [XmlElement(ElementName = "SecurityProvider")]
        public SecurityProvider SecurityProviderElement { get; set; }


        //------------------------------------------------------------
        // The segment source provider that defines what
        // slowly changing members with what attributes a user has 
        // access to.
        //------------------------------------------------------------
        [XmlElement(ElementName = "SegmentProvider")]
        public SecurityProvider SegmentProviderElement { get; set; }


        /// <summary>
        /// Serialized as the DataDictionaryProvider element.
        /// </summary>
        [XmlElement(ElementName = "DataDictionaryProvider")]
        public DataDictionaryProvider DataDictionaryProviderElement { get; set; }


        /// <summary>
        /// Serialized as the TableProvider element.
        /// </summary>
        [XmlElement(ElementName = "TableProvider")]
        public TableProvider TableProviderElement { get; set; }

        //------------------------------------------------------------
        // Array of modules hosted by this engine
        //------------------------------------------------------------
        [XmlArray]
        public List<Module> Modules { get; set; }


        //------------------------------------------------------------
        // Definition of all the physcial tables
        //------------------------------------------------------------
        [XmlElement]
        public PhysicalSchema PhysicalSchema { get; set; }

        //------------------------------------------------------------
        // Resets all the properties that aren't serialized after 
        // deserialization.
        //------------------------------------------------------------
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // No persistables after deserialization, so add all
            // the information that's necessary.
            if (Cubes == null)
            {
                // XmlSerializer may set Cubes to null if the element is absent, so this fails
                // early instead of failing later in the cube loop.
                throw new InvalidOperationException("No cubes in the catalog.");
            }

            // Expand all the dimension list's persisted members
            foreach (Dimension dimension in Dimensions)
            {
                // Dimensions are reset before measure groups and cubes, which get this catalog and
                // may read the dimensions.
                dimension.ResetNonPersistables(catalogProvider, this);
            }

            // Create indexes

            measureGroupsByName = new Dictionary<string, MeasureGroup>();

            // Throws if MeasureGroups is null; the initializer keeps it non-null unless the
            // serializer sets it otherwise.
            foreach (MeasureGroup measureGroup in MeasureGroups)
            {
                measureGroup.ResetNonPersistables(catalogProvider, new MeasureGroupResetNonPersistablesArgs());

                // Keys are lower-cased so lookups ignore case; a later group with the same name
                // replaces the earlier one.
                measureGroupsByName[measureGroup.Name.ToLower()] = measureGroup;
            }

            // Reset the cubes with the modules by name, the state a cube expects.
            var modulesByName = new Dictionary<string, Module>();
            Modules?.ForEach(m => modulesByName[m.Name] = m);
            foreach (Cube cube in Cubes)
            {
                // Cubes are reset last, after the measure group index is built.
                cube.ResetNonPersistables(catalogProvider, modulesByName);
            }

            // Let's find the module ordinals.
            int ordinal = 0;

            // Ordinals follow document order starting at 0; Modules has no initializer, so a
            // catalog without modules throws here.
            foreach (Module module in Modules)
            {
                // For example, three modules get ordinals 0, 1 and 2.
                module.Ordinal = ordinal++;
            }
        }


        //------------------------------------------------------------
        // ARRAY of Dimensions
        // 
        // Array of all the Dimensions that have been defined by the
        // developer.
        // 
        // These dimensions are defined at the Catalog root so that
        // they can be shared with all the cubes.
        //------------------------------------------------------------
        [XmlArray]
        [XmlArrayItem(ElementName = "DataDimension", Type = typeof(DataDimension))]
        [XmlArrayItem(ElementName = "LookupDimension", Type = typeof(LookupDimension))]
        public List<Dimension> Dimensions { get; set; } = new List<Dimension>();


        //------------------------------------------------------------
        // Array of all the MeasureGroups that make up this catalog
        //------------------------------------------------------------
        [XmlArray]
        [XmlArrayItem(ElementName = "SingleTableMeasureGroup", Type = typeof(SingleTableMeasureGroup))]
        [XmlArrayItem(ElementName = "MultipleTableMeasureGroup", Type = typeof(MultipleTableMeasureGroup))]
        [XmlArrayItem(ElementName = "UnionedMeasureGroup", Type = typeof(UnionedMeasureGroup))]
        public List<MeasureGroup> MeasureGroups { get; set; } = new List<MeasureGroup>();


        //------------------------------------------------------------
        // Array of all the Cubes in this catalog
        //------------------------------------------------------------
        [XmlArray]
        public List<Cube> Cubes { get; set; } = new List<Cube>();
    }
}
