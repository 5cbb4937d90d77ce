/*
 * Binding converter that turns a boolean source into a StackPanelFill value: true gives Fill, and
 * anything else (false, null or a non-boolean) gives Auto. It works one way only, and ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuasaRia.UI.WPF.Helpers
{
    [ValueConversion(typeof(StackPanelFill), typeof(bool))]
    public class BooleanToFillConverter : IValueConverter
    {
        public object Convert(
            object value
          , Type targetType
          , object parameter
          , CultureInfo culture)
        {
            var stackPanelFillOption = StackPanelFill.Auto;

            // The target type is checked before the value is looked at, so a binding to any other
            // target type fails with an exception instead of receiving Auto.
            if (targetType != typeof(StackPanelFill))
            {
                throw new InvalidOperationException("The target must be of type StackPanelFill.");
            }

            if (value is bool && (bool)value)
            {
                stackPanelFillOption = StackPanelFill.Fill;
            }
            return stackPanelFillOption;
        }

        public object ConvertBack(
            object value
          , Type targetType
          , object parameter
          , CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
