/*
 * Tells whether a bound value's text contains a search string, ignoring case, so a grid cell can
 * be marked as a match. Only the one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuasaRia.UI.WPF.Helpers.DataGridSearch
{
    public class SearchValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var source = values[0] == null ? string.Empty : values[0].ToString();
            var target = values[1] as string;

            // A blank search text or blank value gives false. For example, "Sales" with search
            // text "ALE" gives true.
            if (!string.IsNullOrWhiteSpace(target) && !string.IsNullOrWhiteSpace(source))
                return source.ToLower().Contains(target.ToLower());

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
