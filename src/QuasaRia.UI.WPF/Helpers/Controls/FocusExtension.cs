using System.Windows;

namespace QuasaRia.UI.WPF.Helpers.Controls
{
    /// <summary>
    /// Attached property that lets a binding move keyboard focus to an element by setting IsFocused
    /// to true.
    /// </summary>
    public static class FocusExtension
    {
        /// <summary>
        /// Identifies the IsFocused dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        /// <summary>
        /// Gets a value indicating whether this UIElement has input focus.
        /// </summary>
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        /// <summary>
        /// Sets a value indicating whether this UIElement has input focus.
        /// </summary>
        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Only a change to true gives focus. The value does not follow real focus, so it must
        /// return to false before a later true fires this again. The target must be a UIElement.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (UIElement)d;
            if ((bool)e.NewValue)
            {
                ctl.Focus();
            }
        }
    }
}
