/*
 * Holds a dimension's hierarchy importer settings. It forwards the reset state to each importer
 * and gives clones their own importer list.
 */
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Hierarchies
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class HierarchyElement : CatalogObject, ICloneable
    {
        [XmlArray(IsNullable = false)]
        [XmlArrayItem(ElementName = "HierarchyImporter")]
        public List<HierarchyImporterSetting> Importers { get; set; } = new List<HierarchyImporterSetting>();

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            Importers.ForEach(i => i.ResetNonPersistables(catalogProvider, state));
        }

        public object Clone()
        {
            var result = (HierarchyElement)MemberwiseClone();

            // Each importer is cloned, so a cloned element never shares settings with the
            // original.
            result.Importers = new List<HierarchyImporterSetting>(Importers.Select(i => (HierarchyImporterSetting)i.Clone()));

            return result;
        }
    }
}
