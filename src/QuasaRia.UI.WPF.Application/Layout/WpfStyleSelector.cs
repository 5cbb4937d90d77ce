/*
 * Chooses a container style by view model type, giving report views ReportStyle and side panel
 * view models AnchorableStyle.
 */
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.SidePanels;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.Application.ViewModels;
using QuasaRia.UI.WPF.ViewModels.SidePanels;

namespace QuasaRia.UI.WPF.Application.Layout
{
    public class WpfStyleSelector : StyleSelector
    {
        public Style ReportStyle { get; set; }
 
        public Style AnchorableStyle { get; set; }
 
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The report check runs first, so an item matching both types gets ReportStyle.
            // Anything else goes to the base selector.
            if (item is ReportViewModel)
                return ReportStyle;

            if (item is SidePanelViewModel)
                return AnchorableStyle;
            
            return base.SelectStyle(item, container);
        }
    }

}
