/*
 * Inverts a boolean-like value into a Visibility. The value is wrapped in a Variant and read as a
 * boolean, with true giving Collapsed and false giving Visible. Null gives Collapsed, while a
 * value that GetValueAsBoolean rejects with a FormatException gives Visible. Only one-way bindings
 * work, since ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using QuasaRia.Core.Data;

namespace QuasaRia.UI.WPF.Helpers.Converters.Visibility
{
    [ValueConversion(typeof(object), typeof(System.Windows.Visibility))]
    public class InvertedBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed survives only for null input, because every non-null path below that
            // completes assigns a value.
            System.Windows.Visibility convertedValue = System.Windows.Visibility.Collapsed;

            if (value != null)
            {
                try
                {
                    Variant variant = new(value);
                    convertedValue = variant.GetValueAsBoolean() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
                catch (FormatException)
                {
                    convertedValue = System.Windows.Visibility.Visible;
                }
            }

            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("InvertedBoolToVisibilityConverter can only be used OneWay.");
        }
    }
}
