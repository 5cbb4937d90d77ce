/*
 * Declares an importer that builds hierarchies for a dimension from a data provider.
 * CreateImportArguments builds, from the dimension, a report and an importer setting, the
 * arguments object that Import takes. The properties report whether arguments are required,
 * whether trimming is allowed, and a filter control dimension name.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.DataProviders;

using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    public interface IHierarchyImporter
    {
        bool RequiresArguments { get; }
        bool AllowHierarchyTrimming { get; }
        string FilterControlDimensionName { get; }

        IEnumerable<Hierarchy> Import(
            Dimension dimension,
            IDataProvider dataProvider,
            HierarchyImportArguments args);

        HierarchyImportArguments CreateImportArguments(Dimension dimension, OlapReport report, HierarchyImporterSetting hierarchyImporterSetting);
    }
}
