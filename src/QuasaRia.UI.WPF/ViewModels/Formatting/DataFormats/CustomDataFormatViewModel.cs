/*
 * Lets the user edit a custom data format either by picking one of the format's built-in pattern
 * pairs or by typing a pattern, and keeps the two views in step. Picking a built-in entry writes
 * its .NET and Excel patterns into the wrapped CustomDataFormat. Typing a pattern writes it to
 * both fields and reselects the built-in entry with that exact .NET pattern, or none. Each change
 * raises notifications for the pattern, the selection and Example so the preview refreshes. The
 * selection is derived by matching the stored .NET pattern against the list, both at construction
 * and after CopyFrom.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats
{
    public class CustomDataFormatViewModel : DataFormatViewModel
    {

        /// <summary>
        /// Same object as the base class's format field, held with its concrete type so the pattern
        /// properties can be written directly.
        /// </summary>
        protected CustomDataFormat customDataFormat;
        public ObservableCollection<BuiltInFormatString> BuiltInFormatStrings { get; } =
        new ObservableCollection<BuiltInFormatString>();

        protected BuiltInFormatString selectedFormatString;
        public BuiltInFormatString SelectedFormatString
        {
            get => selectedFormatString;
            set
            {
                if (selectedFormatString != value)
                {
                    selectedFormatString = value;
                    // A null selection clears the combo box but keeps the stored patterns.
                    if (value != null)
                    {
                        customDataFormat.DotNetCustomFormatString = value.DotNetFormatString;
                        customDataFormat.ExcelCustomFormatString = value.ExcelFormatString;
                    }
                    RaisePropertyChanged(() => CustomFormatString);
                    RaisePropertyChanged(() => SelectedFormatString);
                    RaisePropertyChanged(() => Example);
                }
            }
        }
        public string CustomFormatString
        {
            get => customDataFormat.DotNetCustomFormatString;
            set
            {

                if (CustomFormatString != value)
                {
                    customDataFormat.DotNetCustomFormatString = value;
                    // A typed pattern is stored unchanged as the Excel pattern too, whereas a
                    // built-in entry carries its own Excel pattern.
                    customDataFormat.ExcelCustomFormatString = value;
                    // Written to the field rather than the property so the selection setter does
                    // not copy a built-in entry's patterns over the typed value; a pattern with no
                    // exact .NET match leaves the selection null.
                    selectedFormatString = BuiltInFormatStrings.FirstOrDefault(s => s.DotNetFormatString == value);
                    RaisePropertyChanged(() => CustomFormatString);
                    RaisePropertyChanged(() => SelectedFormatString);
                    RaisePropertyChanged(() => Example);
                }
            }
        }

        public CustomDataFormatViewModel(CustomDataFormat format) : base(format)
        {
            customDataFormat = format;
            // The built-in entries are copied once into this view model's own collection.
            customDataFormat.BuiltInFormatStrings.ForEach(BuiltInFormatStrings.Add);
            selectedFormatString = BuiltInFormatStrings
                .FirstOrDefault(s => s.DotNetFormatString == customDataFormat.DotNetCustomFormatString);
        }

        public override void CopyFrom(DataFormat dataFormat)
        {
            base.CopyFrom(dataFormat);
            // The base call has replaced the stored patterns, so the selection is matched again
            // against the new .NET pattern.
            selectedFormatString = BuiltInFormatStrings
                .FirstOrDefault(s => s.DotNetFormatString == customDataFormat.DotNetCustomFormatString);
            RaisePropertyChanged(() => SelectedFormatString);
            RaisePropertyChanged(() => CustomFormatString);
        }
    }
}
