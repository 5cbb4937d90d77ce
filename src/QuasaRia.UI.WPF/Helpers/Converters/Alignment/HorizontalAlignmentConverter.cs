/*
 * Turns a report cell's combined horizontal alignment, or a bare core alignment value, into a WPF
 * HorizontalAlignment for one-way bindings. Center and Right map across; everything else,
 * including Inherit, null and other input types, gives Left.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows.Data;
using WpfHorizontalAlignment = System.Windows.HorizontalAlignment;

namespace QuasaRia.UI.WPF.Helpers.Converters.Alignment
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class HorizontalAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Inherit;
            WpfHorizontalAlignment wpfHorizontalAlignment = WpfHorizontalAlignment.Left;

            // A cell view takes priority. A cell view without a combined style is not a
            // HorizontalAlignment either, so it keeps Inherit and ends up Left.
            if ((value as BaseCellView)?.HasCombinedFormatStyle == true)
            {
                horizontalAlignment = ((BaseCellView)value).CellFormats.CombinedFormatStyle.HorizontalAlignment;
            }
            else if (value is HorizontalAlignment)
            {
                horizontalAlignment = (HorizontalAlignment)value;
            }

            // Values not listed, such as Inherit or Left, keep the default of Left.
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    wpfHorizontalAlignment = WpfHorizontalAlignment.Center;
                    break;
                case HorizontalAlignment.Right:
                    wpfHorizontalAlignment = WpfHorizontalAlignment.Right;
                    break;
            }

            return wpfHorizontalAlignment;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only, so a two-way binding through this converter throws.
            throw new NotImplementedException();
        }
    }
}
