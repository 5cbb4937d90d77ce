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
    public class BorderSingleUnderlineVisibilityConverter : BorderBase
    {
        /// <summary>
        /// Shows the single-line stroke only for a segment styled Continuous. Every
        /// other style, and a value with no border, yields Collapsed. The parameter picks which
        /// segment of the border is read.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Visibility visible = System.Windows.Visibility.Collapsed;
            Core.Olap.Reports.Formatting.Borders.Border border = GetBorder(value);
            if (border != null)
            {
                BorderSegment borderSegment = BorderConverterUtils.GetBorderSegment(border, parameter);
                if (borderSegment.LineStyle == BorderLineStyle.Continuous)
                {
                    visible = System.Windows.Visibility.Visible;
                }
            }
            return visible;
        }
    }
}
