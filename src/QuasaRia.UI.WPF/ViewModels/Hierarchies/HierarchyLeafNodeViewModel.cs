/*
 * Wraps a plain leaf node of a parent-child hierarchy, using the shared node behaviour from the
 * base class.
 */
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    [System.Diagnostics.DebuggerDisplay("{Name} - {Caption}")]
    public class HierarchyLeafNodeViewModel : HierarchyNodeViewModel
    {
        #region Constructor

        public HierarchyLeafNodeViewModel(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel, ParentChildNode hierarchyNode, HierarchyNodeViewModel parentNode, bool isReadOnly)
            : base(report, hierarchyViewModel, hierarchyNode, parentNode, isReadOnly)
        {
        }

        #endregion

        /// <summary>
        /// Overridden with an empty body, so committing a leaf node pushes nothing back to the
        /// model.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }
}
