using System.Collections.Generic;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.ERP.Generic.Hierarchies
{
    /// <summary>
    /// Used by Bill Of Materials providers to create bill of materials hierarchies.
    /// </summary>
    public abstract class BillOfMaterialsHierarchyImporter : IHierarchyImporter
    {
        /// <summary>
        /// Creates the <see cref="HierarchyImportArguments"/> object that is passed with to the <see cref="Import(QuasaRia.Core.Olap.Elements.Dimensions.Dimension,QuasaRia.Core.Olap.DataProviders.IDataProvider,QuasaRia.Core.Olap.Elements.Hierarchies.HierarchyImportArguments)"/> method, can be overridden in derived classes.
        /// </summary>
        /// <param name="dimension">The parent dimension, this will be the hierarchy color dimension.</param>
        /// <param name="report">The current <see cref="OlapReport"/>.</param>
        /// <param name="hierarchyImporterSetting">The <see cref="HierarchyImporterSetting"/> that contains the filter choices.</param>
        public abstract HierarchyImportArguments CreateImportArguments(Dimension dimension, OlapReport report, HierarchyImporterSetting hierarchyImporterSetting);

        /// <summary>
        /// Perform the bill of materials operation.
        /// </summary>
        /// <param name="dimension">The parent dimension, i.e. the dimension which owns the hierarchy.</param>
        /// <param name="dataProvider">The <see cref="Olap.DataProviders.IDataProvider"/> for the operation.</param>
        /// <param name="args">The <see cref="HierarchyImportArguments"/> which contain the user filter choices.</param>
        public abstract IEnumerable<Hierarchy> Import(Dimension dimension, IDataProvider dataProvider, HierarchyImportArguments args);

        /// <summary>
        /// Flag indicate whether this operation requires arguments.  If set to false, <see cref="IHierarchyImporter.CreateImportArguments"/>
        /// will not be called and the hierarchy assemly operation will be executed immediately after the user chooses the hierarchy from the <see cref="HierarchyContextMenu"/>.
        /// </summary>
        public virtual bool RequiresArguments => true;

        /// <summary>
        /// Bill-of-materials hierarchies are not trimmed unless a derived class allows it.
        /// </summary>
        public virtual bool AllowHierarchyTrimming => false;

        /// <summary>
        /// This placeholder must be overridden with a real filter dimension name.
        /// </summary>
        public virtual string FilterControlDimensionName => "DefineInDerivedClass";

    }
}
