/*
 * Turns a report cell's combined vertical alignment, or a bare core vertical alignment, into a WPF
 * VerticalAlignment. Top and Bottom map across, and anything else gives Center.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows.Data;
using WpfVerticalAlignment = System.Windows.VerticalAlignment;

namespace QuasaRia.UI.WPF.Helpers.Converters.Alignment
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class VerticalAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the horizontal converters, the default here is Center, so unknown or missing
            // input centres content vertically.
            VerticalAlignment verticalAlignment = VerticalAlignment.Center;
            WpfVerticalAlignment wpfVerticalAlignment = WpfVerticalAlignment.Center;

            if ((value as BaseCellView)?.HasCombinedFormatStyle == true)
            {
                verticalAlignment = ((BaseCellView)value).CellFormats.CombinedFormatStyle.VerticalAlignment;
            }
            else if (value is VerticalAlignment)
            {
                verticalAlignment = (VerticalAlignment)value;
            }

            // Unlisted values, including the core Center, fall through to the WPF Center default.
            switch (verticalAlignment)
            {
                case VerticalAlignment.Top:
                    wpfVerticalAlignment = WpfVerticalAlignment.Top;
                    break;
                case VerticalAlignment.Bottom:
                    wpfVerticalAlignment = WpfVerticalAlignment.Bottom;
                    break;
            }

            return wpfVerticalAlignment;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotImplementedException();
        }
    }
}
