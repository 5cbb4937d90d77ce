/*
 * Wraps a FormatStyle so that WPF controls can edit its alignment, fill color, font, border and
 * data format. Alignment, fill color and format selection write straight into the wrapped style
 * and raise change notifications. The constructor builds the data format choices: a general entry,
 * one entry per supplied format, and a custom entry when any formats were supplied. It then
 * selects the entry whose format type matches the style's current one. Save pushes the inherit
 * fill setting, the selected format and the font edits into the style.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.Borders;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Formatting.Fonts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.ViewModels.Formatting
{
    public class FormatStyleViewModel : QuasaRiaViewModel, ICloneable
    {
        public FormatStyleViewModel(FormatStyle formatStyle, IEnumerable<DataFormat> availableDataFormats, OlapReport report, bool isConditionalOverride = false)
        {
            Contract.RequiresNotNull(formatStyle, "formatStyle");
            Contract.RequiresNotNull(availableDataFormats, "availableDataFormats");

            // A fresh GUID per instance keeps FillColorGroupName distinct between view models.
            Id = Guid.NewGuid().ToString();

            FormatStyle = formatStyle;

            font = new FontViewModel(formatStyle.Font);

			// This is taken from the supplied sequence, not from DataFormats, and it alone decides
			// whether the custom entry is added.
			var hasAvailableDataFormats = availableDataFormats.Any();

            DataFormats.Add(new GeneralDataFormatViewModel());

            var availableDataTypes = new List<Type>();

            foreach (var format in availableDataFormats)
            {
                // The custom entry's type list gathers every type from every supplied format, with
                // duplicates kept.
                availableDataTypes.AddRange(format.DataTypes());
                // Each entry wraps a clone rather than the supplied instance.
                DataFormats.Add(DataFormatViewModel.Create(format.Clone() as DataFormat, report));
            }

            if (hasAvailableDataFormats)
                DataFormats.Add(new CustomDataFormatViewModel(new CustomDataFormat(availableDataTypes)));

            // With no current format, the general entry, which is always added first, is selected.
            if(formatStyle.DataFormat == null)
                SelectedDataFormat = DataFormats.FirstOrDefault();
            else
            {
                // The format is captured before the setter replaces FormatStyle.DataFormat with
                // the matched entry's Format.
                var dataFormat = formatStyle.DataFormat;
                // Matching is by runtime type, and the first match wins. If none matches, the
                // selection stays null and the setter does not run, so the style keeps its format
                // until Save clears it.
                SelectedDataFormat = DataFormats.FirstOrDefault(f => f.Format?.GetType() == dataFormat.GetType());
                // Copies the captured format's settings into the entry that the style now points
                // to.
                SelectedDataFormat?.CopyFrom(dataFormat);
            }

            fillColorStyle = ColorSetting.Solid;
            // A null color or fully transparent white both mean the fill is inherited.
            if (formatStyle.FillColorArgb == "#00FFFFFF" || formatStyle.FillColorArgb == null)
                fillColorStyle = ColorSetting.Inherit;

            borderViewModel = new BorderViewModel(formatStyle.Border, isConditionalOverride);
        }

        protected FontViewModel font;

        public FormatStyle FormatStyle { get; private set; }

        protected ColorSetting fillColorStyle;

        public string Id { get; private set; }

        public string FillColorGroupName { get {
                return Id + "FillColor";
        } }

        public ColorSetting FillColorStyle
        {
            get { return fillColorStyle; }
            set
            {
                if (fillColorStyle != value)
                {
                    fillColorStyle = value;
                    RaisePropertyChanged(() => FillColorStyle);
                }
            }
        }
        public string FillColorArgb
        {
            get { return FormatStyle.FillColorArgb; }
            set
            {
                if (FillColorArgb != value)
                {
                    FormatStyle.FillColorArgb = value;
                    // Setting null switches to Inherit, and any other value switches to Solid.
                    FillColorStyle = value == null ? ColorSetting.Inherit : ColorSetting.Solid;
                    RaisePropertyChanged(() => FillColorArgb);
                    // GalleryColorArgb is derived from FillColorArgb, so it must be re-notified
                    // too.
                    RaisePropertyChanged(() => GalleryColorArgb);
                }
            }
        }

        public SolidColorBrush GalleryColorArgb
        {
            get {
                // ColorConverter.ConvertFromString throws on a string it cannot parse.
                var colorString = FillColorArgb ?? "Transparent";
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorString));
            }
            set
            {
                // A brush's string form is its color as #AARRGGBB, so opaque red stores
                // "#FFFF0000".
                FillColorArgb = value.ToString();
            }
        }
        
        public HorizontalAlignment HorizontalAlignment
        {
            get { return FormatStyle.HorizontalAlignment; }
            set
            {
                if (HorizontalAlignment != value)
                {
                    FormatStyle.HorizontalAlignment = value;
                    RaisePropertyChanged(() => HorizontalAlignment);
                }
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return FormatStyle.VerticalAlignment; }
            set
            {
                if (VerticalAlignment != value)
                {
                    FormatStyle.VerticalAlignment = value;
                    RaisePropertyChanged(() => VerticalAlignment);
                }
            }
        }

        public FontViewModel Font
        {
            get { return font; }
        }

        public bool HasAvailableDataFormats
        {
            get { return DataFormats.Any(); }
        }

        public ObservableCollection<DataFormatViewModel> DataFormats { get; } = new ObservableCollection<DataFormatViewModel>();

        DataFormatViewModel selectedDataFormat;
        public DataFormatViewModel SelectedDataFormat
        {
            get { return selectedDataFormat; }
            set
            {
                if (selectedDataFormat != value)
                {
                    selectedDataFormat = value;

                    // The selection writes through at once, so the style always holds the selected
                    // entry's format object.
                    FormatStyle.DataFormat = selectedDataFormat?.Format;
                    
                    RaisePropertyChanged(() => SelectedDataFormat);
                }
            }
        }

        private BorderViewModel borderViewModel;
        public BorderViewModel BorderViewModel
        {
            get
            {
                return borderViewModel;
            }
        }

        public void Save()
        {
            FormatStyle.DataFormat = selectedDataFormat?.Format;
            // Choosing Inherit keeps the typed color until this point, then drops it.
            if (FillColorStyle == ColorSetting.Inherit)
                FormatStyle.FillColorArgb = null;
            Font?.Save();
        }

        public object Clone()
        {
            // MemberwiseClone shares Id, DataFormats, the selection and the border view model with
            // the original.
            var result = (FormatStyleViewModel)MemberwiseClone();
            result.FormatStyle = (FormatStyle)FormatStyle.Clone();
            // The clone gets its own font view model, bound to the cloned style's font rather than
            // the original's.
            result.font = new FontViewModel(result.FormatStyle.Font);
            return result;
        }
    }
}
