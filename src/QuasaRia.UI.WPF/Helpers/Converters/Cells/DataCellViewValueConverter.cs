using QuasaRia.Core.Data;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuasaRia.UI.WPF.Helpers.Converters.Cells
{
    /// <summary>
    /// Shows the native value of a cell view or variant in a grid column, so the column's string
    /// format applies to it; other values pass through unchanged.
    /// </summary>
    [ValueConversion(typeof(object), typeof(object))]
    public class DataCellViewValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BaseCellView cellView)
            {
                return cellView.Value;
            }

            if (value is Variant variant)
            {
                return variant.HasValue ? variant.Value() : null;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
