// Stand-in for ActiproSoftware.Windows.CancelRoutedEventArgs (ActiproSoftware WPF Shared, not served here).
using System.Windows;

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// Routed event data whose handler can cancel the action that raised it.
    /// </summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the action is cancelled.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
