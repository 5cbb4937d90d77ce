/*
 * Gives the stroke thickness for one border segment of a report cell. The converter parameter
 * picks the segment, and BorderConverterUtils maps its line weight to a number.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuasaRia.UI.WPF.Helpers.Converters.Borders
{
    [ValueConversion(typeof(object), typeof(QuasaRia.Core.Olap.Reports.Formatting.Borders.Border))]
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class BorderThicknessConverter : BorderBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Used when no border or segment is found, so a missing segment still draws with
            // thickness 2.
            int strokeThickness = 2;
            Core.Olap.Reports.Formatting.Borders.Border border = GetBorder(value);
            if (border != null)
            {
                BorderSegment borderSegment = BorderConverterUtils.GetBorderSegment(border, parameter);
                if (borderSegment != null)
                {
                    BorderLineWeight weight = borderSegment.LineWeight;
                    strokeThickness = BorderConverterUtils.StrokeThickness(borderSegment.LineWeight);
                }
            }
            // Returned as a boxed int.
            return strokeThickness;
        }
    }
}
