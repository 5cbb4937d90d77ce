/*
 * Row-format view model for subtotal rows; it keeps the typed format and inherits editing and
 * saving from SingleFormatStyleRowFormatViewModel.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Subtotals
{
    public class SubtotalRowFormatViewModel : SingleFormatStyleRowFormatViewModel
    {
        protected SubtotalRowFormat subtotalRowFormat;

        public SubtotalRowFormatViewModel(SubtotalRowFormat format, OlapReport report) : base(format, report)
        {
            subtotalRowFormat = format;
        }
    }
}
