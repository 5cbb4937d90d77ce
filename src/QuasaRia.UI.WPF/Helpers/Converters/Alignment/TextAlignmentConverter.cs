/*
 * Turns a report cell's combined horizontal alignment, or a bare core alignment value, into a WPF
 * TextAlignment for text elements. Center and Right map across, and anything else gives Left.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows.Data;
using TextAlignment = System.Windows.TextAlignment;

namespace QuasaRia.UI.WPF.Helpers.Converters.Alignment
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class TextAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Inherit;
            TextAlignment textAlignment = TextAlignment.Left;

            // The cell view's combined style wins. A cell view without one keeps Inherit.
            if ((value as BaseCellView)?.HasCombinedFormatStyle == true)
            {
                horizontalAlignment = ((BaseCellView)value).CellFormats.CombinedFormatStyle.HorizontalAlignment;
            }
            else if (value is HorizontalAlignment)
            {
                horizontalAlignment = (HorizontalAlignment)value;
            }

            // Inherit, Left and any other unlisted value give Left.
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    textAlignment = TextAlignment.Center;
                    break;
                case HorizontalAlignment.Right:
                    textAlignment = TextAlignment.Right;
                    break;
            }

            return textAlignment;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotImplementedException();
        }
    }
}
