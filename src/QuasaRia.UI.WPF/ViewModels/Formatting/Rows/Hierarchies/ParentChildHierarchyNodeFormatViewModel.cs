/*
 * Row-format view model for a parent-child hierarchy node format; it keeps the typed format and
 * inherits editing and saving from SingleFormatStyleRowFormatViewModel.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies
{
    public class ParentChildHierarchyNodeFormatViewModel : SingleFormatStyleRowFormatViewModel
    {
        private ParentChildHierarchyNodeFormat nodeFormat;

        public ParentChildHierarchyNodeFormatViewModel(ParentChildHierarchyNodeFormat format, OlapReport report) : base(format, report)
        {
            nodeFormat = format;
        }
    }
}
