// Stand-in for ActiproSoftware.Windows.Controls.Bars.BarComboBox (ActiproSoftware WPF Bars, not served here).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Bars
{
    /// <summary>
    /// A combo box for bars and ribbons.
    /// </summary>
    public class BarComboBox : ComboBox
    {
        /// <summary>
        /// Occurs when the drop-down popup has closed.
        /// </summary>
        public event RoutedEventHandler PopupClosed;

        /// <summary>
        /// Raises <see cref="PopupClosed"/> after the drop-down closes.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            this.PopupClosed?.Invoke(this, new RoutedEventArgs());
        }
    }
}
