/*
 * Shows an element only when the bound value equals the converter parameter, judged by the value's
 * own Equals. A mismatch, or a null value or parameter, collapses it. If Equals throws, the
 * exception is logged at debug level through the IoC container's logger and the result stays
 * Collapsed. Bindings must be one way, since ConvertBack always throws InvalidOperationException.
 */
using System;
using System.Windows;
using System.Windows.Data;

using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;

namespace QuasaRia.UI.WPF.Helpers.Converters.Visibility
{
    [ValueConversion(typeof(object), typeof(System.Windows.Visibility))]
    public class EqualsToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Visibility convertedValue = System.Windows.Visibility.Collapsed;

            if (value != null && parameter != null)
            {
                try
                {
                    // Equality follows the value's runtime type. An enum value compared with a
                    // string parameter is therefore not equal and gives Collapsed.
                    if (value.Equals(parameter))
                    {
                        convertedValue = System.Windows.Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Format("An unexpected error occurred while converting an enum.  Actual value: '{0}'.  Expected Value: '{1}'.", value, parameter);
                    // The logger is resolved only when an exception occurs, not on every
                    // conversion.
                    IocContainer.Instance.Get<Core.Logging.IOldLogger>().Debug<EqualsToVisibilityConverter>(message, ex);
                }
            }

            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("EnumToVisibilityConverter can only be used OneWay.");
        }
    }
}
