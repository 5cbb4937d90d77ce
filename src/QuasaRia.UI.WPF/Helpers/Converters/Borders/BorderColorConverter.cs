/*
 * Gives the brush for one border segment of a report cell. GetBorder resolves the border from the
 * bound value, and the converter parameter picks the segment. Its ARGB colour string becomes a
 * SolidColorBrush.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Border = QuasaRia.Core.Olap.Reports.Formatting.Borders.Border;

namespace QuasaRia.UI.WPF.Helpers.Converters.Borders
{
    [ValueConversion(typeof(object), typeof(QuasaRia.Core.Olap.Reports.Formatting.Borders.Border))]
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class BorderColorConverter : BorderBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Transparent is returned when there is no border, no segment, or a blank colour, so
            // nothing is drawn.
            SolidColorBrush brush = Brushes.Transparent;
            Border border = GetBorder(value);
            if (border != null)
            {
                BorderSegment borderSegment = BorderConverterUtils.GetBorderSegment(border, parameter);
                if (!string.IsNullOrWhiteSpace(borderSegment?.BorderColorArgb))
                {
                    // WPF's ColorConverter parses the string, so hex forms such as #FF000000 and
                    // named colours are both accepted.
                    brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(borderSegment.BorderColorArgb));
                }
            }
            return brush;
        }
    }
}
