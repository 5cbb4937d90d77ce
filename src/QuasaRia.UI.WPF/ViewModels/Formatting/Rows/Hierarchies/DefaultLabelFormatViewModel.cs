/*
 * Row-format view model for a hierarchy's default label format; it keeps the typed format and
 * inherits editing and saving from SingleFormatStyleRowFormatViewModel.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies
{
    public class DefaultLabelFormatViewModel : SingleFormatStyleRowFormatViewModel
    {
        private DefaultLabelFormat defaultLabelFormat;

        public DefaultLabelFormatViewModel(DefaultLabelFormat format, OlapReport report) : base(format, report)
        {
            defaultLabelFormat = format;
        }
    }
}
