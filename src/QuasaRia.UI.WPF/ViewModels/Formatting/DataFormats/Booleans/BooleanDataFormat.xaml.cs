/*
 * Exposes a boolean data format's display style for binding, reading and writing the wrapped
 * BooleanDataFormat directly and raising change notice only when the style actually changes.
 */
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Booleans
{
    public class BooleanDataFormatViewModel : DataFormatViewModel
    {
        protected BooleanDataFormat booleanDataFormat;

        public BooleanFormatStyle BooleanFormatStyle
        {
            get
            {
                return booleanDataFormat.BooleanFormatStyle;
            }
            set
            {
                if (this.BooleanFormatStyle != value)
                {
                    booleanDataFormat.BooleanFormatStyle = value;
                    this.RaisePropertyChanged(() => this.BooleanFormatStyle);
                }
            }
        }

        public BooleanDataFormatViewModel(BooleanDataFormat format)
            : base(format)
        {
            // Holds the same object that was passed to the base constructor, typed for the
            // boolean-specific members.
            booleanDataFormat = format;
        }
    }
}
