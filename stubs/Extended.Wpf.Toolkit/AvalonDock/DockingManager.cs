// Stand-in for Xceed.Wpf.AvalonDock.DockingManager (Extended.Wpf.Toolkit, not served here).
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// The control that docks documents and side panels.
    /// </summary>
    public class DockingManager : Control
    {
        /// <summary>
        /// Gets or sets the context menu shown on document tabs.
        /// </summary>
        public ContextMenu DocumentContextMenu { get; set; } = new ContextMenu();

        /// <summary>
        /// Gets or sets the strategy that places contents as they are shown.
        /// </summary>
        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }
    }
}
