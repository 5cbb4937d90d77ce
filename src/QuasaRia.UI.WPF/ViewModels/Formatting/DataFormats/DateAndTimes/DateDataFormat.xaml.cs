/*
 * Date format view model that adds nothing to the shared date-and-time behaviour beyond a typed
 * reference to the same DateDataFormat handed to its base.
 */
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.DateAndTimes;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.DateAndTimes
{
    public class DateDataFormatViewModel : DateTimeDataFormatViewModel
    {
        protected DateDataFormat dateDataFormat;

        public DateDataFormatViewModel(DateDataFormat format)
            : base(format)
        {
            dateDataFormat = format;
        }
    }
}
