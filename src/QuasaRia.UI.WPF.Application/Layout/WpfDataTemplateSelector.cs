/*
 * Picks a data template by view model type. Report views, regression test playlist panels and
 * chatbot panels each get the template held in the matching property.
 */
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.Application.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Chatbot;
using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists;

namespace QuasaRia.UI.WPF.Application.Layout
{
    public class WpfDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? ReportViewTemplate { get; set; }
        public DataTemplate? PlaylistPanelTemplate { get; set; }
        
        public DataTemplate? ChatWindowPanelTemplate { get; set; }
        
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is ReportViewModel)
                return ReportViewTemplate;

            if (item is RegressionTestPanelViewModel)
                return PlaylistPanelTemplate;
            
            if (item is ChatbotPanelViewModel)
                return ChatWindowPanelTemplate;
            
            // Any other item falls through to the base selector, and a matching type whose
            // property was never set yields null.
            return base.SelectTemplate(item, container);
        }
    }
}
