using System.Windows;

namespace QuasaRia.UI.WPF.Dialogs
{
    /// <summary>
    /// Encapsulates a window&apos;s position and size, expressed in unconstrained coordinates
    /// so that future drawing will be consistent with the prior drawing location.
    /// </summary>
    public class WindowGeometry
    {
        /// <summary>
        /// Identifies the screen the window was shown on.
        /// </summary>
        public string ScreenId { get; set; }
        /// <summary>
        /// Location and Size are stored in unconstrained coordinates, so they may lie outside the
        /// current screen and must be checked before reuse.
        /// </summary>
        public Point Location { get; set; }
        /// <summary>
        /// Size is held as a Point, so X carries the width and Y the height.
        /// </summary>
        public Point Size { get; set; }
        /// <summary>
        /// When true, Location and Size are read alongside the maximized state rather than as the
        /// visible window bounds.
        /// </summary>
        public bool Maximized { get; set; }

    }
}
