/*
 * Formats OLAP elements for display by their unique names. A single element becomes its name via
 * ToName, and a sequence becomes the names joined with ", ". Null passes through as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

using QuasaRia.Core.Olap;

namespace QuasaRia.UI.WPF.Helpers.Converters
{
    [ValueConversion(typeof(string), typeof(IEnumerable<Core.Olap.Elements.OlapElement>))]
    public class OlapElementUniqueNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // if single then return
            if (value is Core.Olap.Elements.OlapElement olapElement)
            {
                return olapElement.UniqueName.ToName();
            }

            // Any non-null value that is not a single element is cast to a sequence of elements,
            // so a value of another type throws InvalidCastException here.
            var values = (IEnumerable<Core.Olap.Elements.OlapElement>)value;
            // An empty sequence yields an empty string, and two elements yield "first, second" in
            // enumeration order.
            return string.Join(", ", values.Select(oe => oe.UniqueName.ToName()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
