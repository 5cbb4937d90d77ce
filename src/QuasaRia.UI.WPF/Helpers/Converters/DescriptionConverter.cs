/*
 * Turns a bound value into display text for one-way WPF bindings. A null value gives an empty
 * string, and converting back always throws.
 */
using QuasaRia.Core.Extensions;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuasaRia.UI.WPF.Helpers.Converters
{
    public class DescriptionConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            if (value != null)
            {
                // Enums are tested first so that they use their own description. A Type argument
                // is described itself rather than as System.Type, and any other object is
                // described by its runtime type.
                if (typeof(Enum).IsAssignableFrom(value.GetType()))
                    result = ((Enum)value).ToDescription();
                else if (value is Type)
                    result = ((Type)value).GetClassDescription();
                else
                    result = value.GetType().GetClassDescription();
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException($"DescriptionConverter can only be used OneWay.");
        }
    }
}
