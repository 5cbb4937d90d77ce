/*
 * Holds the setting that names which hierarchy importer to use, plus a data provider that is
 * assigned at runtime. CreateImporter instantiates the importer by reflection from the setting's
 * assembly and type names. Clone gives the copy its own setting but shares the provider. Validate
 * and UpdateParameters are empty virtual hooks that derived argument types can fill in.
 */
using System;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Reflection;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
    [JsonObject( MemberSerialization.OptIn )]
    public class HierarchyImportArguments : ICloneable {
        /// <summary>
        /// This is the only field marked for JSON, so DataProvider is not persisted.
        /// </summary>
        [JsonProperty]
        protected HierarchyImporterSetting hierarchyImporterSetting;

        public HierarchyImporterSetting ImporterType {
            get {
                return hierarchyImporterSetting;
            }
        }

        public IDataProvider DataProvider { get; set; }

        public HierarchyImportArguments( HierarchyImporterSetting hierarchyImporterSetting ) {
            this.hierarchyImporterSetting = hierarchyImporterSetting;
        }

        /// <summary>
        /// This leaves the setting null. CreateImporter then fails its contract check, and Clone
        /// requires the setting because it calls Clone on it.
        /// </summary>
        public HierarchyImportArguments() {
        }

        public virtual object Clone() {
            // MemberwiseClone shares the DataProvider reference. The setting is then cloned so
            // that changing the copy's assembly or type name does not affect the original.
            var clone = (HierarchyImportArguments) this.MemberwiseClone();
            clone.hierarchyImporterSetting = (HierarchyImporterSetting) this.hierarchyImporterSetting.Clone();
            return clone;
        }

        public IHierarchyImporter CreateImporter() {
            Contract.RequiresNotNull( hierarchyImporterSetting, "hierarchyImporterSetting" );
            // The importer type is resolved from the assembly name and type name, and a new
            // instance is returned on each call.
            return QuasaRiaActivator.CreateInstance<IHierarchyImporter>( hierarchyImporterSetting.AssemblyName, hierarchyImporterSetting.TypeName );
        }

        public virtual void Validate() {

        }

        public virtual void UpdateParameters( OlapReport report, Dimension hierarchyDimension ) {
        }
    }
}
