/*
 * Leaf-level row formatting keeps all behaviour of SingleFormatStyleRowFormatViewModel and only
 * keeps its typed LeafLevelFormat.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Olap.Reports.Formatting;
using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies
{
    public class LeafLevelFormatViewModel : SingleFormatStyleRowFormatViewModel
    {
        LeafLevelFormat leafLevelFormat;

        public LeafLevelFormatViewModel(LeafLevelFormat format, OlapReport report)
            : base(format, report)
        {
            // The typed reference is stored, but nothing in this class reads it.
            this.leafLevelFormat = format;
        }
    }
}
