/*
 * Chooses a Visibility from whether a calculated member's owner is owned by a hierarchy. Both
 * outcomes are settable properties, so a binding can, for example, use Collapsed instead of the
 * default Hidden. Values that are not a CalculatedMember always get FalseValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

using QuasaRia.Core.Olap.Elements.Members.Calculations;

namespace QuasaRia.UI.WPF.Helpers.Converters
{
    public class IsOwnedByHierarchyVisibilityConverter : IValueConverter
    {
        public System.Windows.Visibility TrueValue { get; set; }

        public System.Windows.Visibility FalseValue { get; set; }

        /// <summary>
        /// Defaults are Visible when true and Hidden when false; Hidden still takes layout space.
        /// </summary>
        public IsOwnedByHierarchyVisibilityConverter()
        {
            this.FalseValue = System.Windows.Visibility.Hidden;
            this.TrueValue = System.Windows.Visibility.Visible;
        }

        public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is CalculatedMember calculatedMember)
            {
                // The test is delegated to the owner's IsOwnedByHierarchy, and its result picks
                // TrueValue or FalseValue.
                return calculatedMember.Owner.IsOwnedByHierarchy() ? this.TrueValue : this.FalseValue;
            }

            return this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
