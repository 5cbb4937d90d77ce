/*
 * Title format view model that pairs the base FormatViewModel with one format style editor
 * offering no data formats. On Save the style editor saves before the base class, the reverse of
 * the order the row format view models use.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Title;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Title
{
    public class TitleFormatViewModel : FormatViewModel
    {
        public FormatStyleViewModel FormatStyleViewModel { get; private set; }

        /// <summary>
        /// A second name for FormatStyleViewModel, returning the same instance.
        /// </summary>
        public FormatStyleViewModel FormatStyle => FormatStyleViewModel;

        public TitleFormatViewModel(TitleFormat format, OlapReport report) : base(format, report)
        {
            FormatStyleViewModel = new FormatStyleViewModel(format.FormatStyle, AvailableDataFormats(), report, false);
        }

        public override void Save()
        {
            FormatStyleViewModel.Save();
            base.Save();
        }

        protected override IEnumerable<DataFormat> AvailableDataFormats()
        {
            return Enumerable.Empty<DataFormat>();
        }
    }
}
