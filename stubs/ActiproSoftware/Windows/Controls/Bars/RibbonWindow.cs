// Stand-in for ActiproSoftware.Windows.Controls.Bars.RibbonWindow (ActiproSoftware WPF Bars, not served here).
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Bars
{
    /// <summary>
    /// A window that hosts a ribbon; here a plain <see cref="Window"/>.
    /// </summary>
    public class RibbonWindow : Window
    {
    }
}
