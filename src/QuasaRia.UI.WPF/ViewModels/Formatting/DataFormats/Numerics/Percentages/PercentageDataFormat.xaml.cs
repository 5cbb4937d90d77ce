/*
 * Percentage format view model that takes all numeric options from its base unchanged. It only
 * keeps a typed reference to the same PercentageDataFormat, which it passes to the base together
 * with the report.
 */
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Currencies;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Percentages;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics.Percentages
{
    public class PercentageDataFormatViewModel : NumericDataFormatViewModel
    {
        protected PercentageDataFormat percentageDataFormat;

        public PercentageDataFormatViewModel(PercentageDataFormat format, OlapReport report)
            : base(format, report)
        {
            percentageDataFormat = format;
        }
    }
}
