// Stand-in for Xceed.Wpf.Toolkit.Core.CancelRoutedEventArgs (Extended.Wpf.Toolkit, not served here).
using System.Windows;

namespace Xceed.Wpf.Toolkit.Core
{
    /// <summary>
    /// Handles a routed event that can be cancelled.
    /// </summary>
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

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
