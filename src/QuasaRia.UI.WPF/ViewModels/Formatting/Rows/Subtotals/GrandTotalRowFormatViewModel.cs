/*
 * Row-format view model for the grand total row; it keeps the typed format and inherits editing
 * and saving from SingleFormatStyleRowFormatViewModel.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Subtotals
{
    public class GrandTotalRowFormatViewModel : SingleFormatStyleRowFormatViewModel
    {
        protected GrandTotalRowFormat grandTotalRowFormat;

        public GrandTotalRowFormatViewModel(GrandTotalRowFormat format, OlapReport report) : base(format, report)
        {
            grandTotalRowFormat = format;
        }
    }
}
