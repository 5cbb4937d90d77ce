/*
 * Lets the user pick one of a date-time format's built-in patterns and writes the pick's .NET and
 * Excel pattern strings into the wrapped DateTimeDataFormat. The list is copied once from the
 * format in the constructor. The selection is found by matching the stored .NET pattern against
 * that list, both at construction and after CopyFrom. When the stored pattern matches no built-in
 * entry, the selection is null and the combo box shows nothing.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics.Currencies;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.DateAndTimes
{
    public class DateTimeDataFormatViewModel : DataFormatViewModel
    {
        protected DateTimeDataFormat dateTimeDataFormat;

        protected BuiltInFormatString selectedFormatString;
        public BuiltInFormatString SelectedFormatString
        {
            get
            {
                return selectedFormatString;
            }
            set
            {
                if (this.selectedFormatString != value)
                {
                    this.selectedFormatString = value;
                    // A null selection clears the combo box but keeps the stored patterns.
                    if (value != null)
                    {
                        dateTimeDataFormat.DotNetDateTimeFormatString = value.DotNetFormatString;
                        dateTimeDataFormat.ExcelDateTimeFormatString = value.ExcelFormatString;
                    }

                    this.RaisePropertyChanged(() => this.SelectedFormatString);
                    // The example text depends on the patterns just written, so its bindings are
                    // refreshed too.
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }

        /// <summary>
        /// Gets the built in format strings
        /// </summary>
        public ObservableCollection<BuiltInFormatString> BuiltInFormatStrings { get; } = new ObservableCollection<BuiltInFormatString>();

        public DateTimeDataFormatViewModel(DateTimeDataFormat format)
            : base(format)
        {
            this.dateTimeDataFormat = format;

            dateTimeDataFormat.BuiltInFormatStrings.ForEach(BuiltInFormatStrings.Add);

            // Assigns the field rather than the property, so the stored patterns are not rewritten
            // and no notice is raised while constructing.
            this.selectedFormatString = BuiltInFormatStrings.FirstOrDefault(s => s.DotNetFormatString == dateTimeDataFormat.DotNetDateTimeFormatString);
        }

        public override void CopyFrom(DataFormat dataFormat)
        {
            base.CopyFrom(dataFormat);
            // Matched by the .NET pattern only; the field is set directly, so the Excel pattern
            // already in the format is left as it is.
            this.selectedFormatString = BuiltInFormatStrings.FirstOrDefault(s => s.DotNetFormatString == dateTimeDataFormat.DotNetDateTimeFormatString);

            this.RaisePropertyChanged(() => this.SelectedFormatString);
        }
    }
}
