/*
 * Produces a Thickness whose only possibly non-zero edge is the bottom, from an UnderlineType
 * passed in directly or from a cell view's combined format style. The cell's style is read only
 * when its value renders as non-blank text, so blank cells get no line. DoubleAccounting gives a
 * bottom of 1, and anything else gives 0.
 */
using System;
using System.Windows;
using System.Windows.Data;

using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.UI.WPF.Helpers.Converters.Fonts.Underline
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class DoubleAccountingUnderlineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int underlineHeight = 0;
            UnderlineType underlineType = UnderlineType.None;

            if (value is UnderlineType)
            {
                underlineType = (UnderlineType)value;
            }
            else
            {
                var cell = value as BaseCellView;
                // A cell whose Value is null, empty or whitespace keeps None. For example, Value "
                // " gives Thickness(0,0,0,0) even when the font is DoubleAccounting.
                if (cell?.HasCombinedFormatStyle == true && !string.IsNullOrWhiteSpace(cell.Value?.ToString()))
                {
                    underlineType = cell.CellFormats.CombinedFormatStyle.Font.UnderlineType;
                }
            }

            if (underlineType == UnderlineType.DoubleAccounting)
            {
                underlineHeight = 1;
            }

            // Left, top and right are always 0; the bottom is only ever 0 or 1.
            return new Thickness(0, 0, 0, underlineHeight);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
