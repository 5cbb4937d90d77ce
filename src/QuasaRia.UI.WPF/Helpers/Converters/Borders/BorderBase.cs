using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Globalization;
using System.Windows.Data;
using Border = QuasaRia.Core.Olap.Reports.Formatting.Borders.Border;

namespace QuasaRia.UI.WPF.Helpers.Converters.Borders
{
    /// <summary>
    /// Base for the one-way border converters: the bound value is a border or a cell view whose
    /// combined format style holds the border.
    /// </summary>
    public abstract class BorderBase : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the border held by the value, or null when it holds none.
        /// </summary>
        protected static Border GetBorder(object value)
        {
            if (value is BaseCellView cellView)
            {
                return cellView.HasCombinedFormatStyle ? cellView.CellFormats.CombinedFormatStyle.Border : null;
            }

            return value as Border;
        }
    }
}
