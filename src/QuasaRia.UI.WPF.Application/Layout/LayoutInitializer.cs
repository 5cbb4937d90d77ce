using System;
using System.Linq;
using Xceed.Wpf.AvalonDock.Layout;

namespace QuasaRia.UI.WPF.Application.Layout
{
    /// <summary>
    /// ILayoutUpdateStrategy implementation that places playlists panel in the left tab group and opens new side panels in the same tab.
    /// </summary>
    /// <seealso cref="ILayoutUpdateStrategy" />
    class LayoutInitializer : ILayoutUpdateStrategy
    {
        /// <summary>
        /// Determines which layout anchorpane to open the anchorable on.
        /// </summary>
        /// <param name="layout">The layout.</param>
        /// <param name="anchorableToShow">The anchorable to show.</param>
        /// <param name="destinationContainer">The destination container.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Side panel named '" + name + "' cannot be found.  Check it has not been renamed.</exception>
        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            // Anchorables going into a floating window keep the default placement.
            if (destinationContainer != null && destinationContainer.FindParent<LayoutFloatingWindow>() != null)
                return false;

            // Returning true tells AvalonDock the panel is already placed; GetPaneByName throws if
            // the pane is missing, so the null check never applies.
            if(anchorableToShow.Content is QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists.RegressionTestPanelViewModel)
            {
                GetPaneByName(layout, "playlistAnchorPane")?.Children.Add(anchorableToShow);
                return true;
            }

            if (anchorableToShow.Content is QuasaRia.UI.WPF.ViewModels.Chatbot.ChatbotPanelViewModel)
            {
                GetPaneByName(layout, "chatbotPanelAnchorPane")?.Children.Add(anchorableToShow);
                return true;
            }

            // Any other content falls back to the default placement.
            return false;
        }

        private LayoutAnchorablePane GetPaneByName(LayoutRoot layout, string name)
        {
            // Looks the pane up by its Name from the layout markup, so renaming it there breaks
            // this lookup.
            var pane = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault(d => d.Name == name);

            if (pane == null) throw new ArgumentException("Side panel named '" + name +
                                                          "' cannot be found.  Check it has not been renamed.");

            return pane;
        }


        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {
        }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow,
            ILayoutContainer destinationContainer)
        {
            // Returning false keeps AvalonDock's default document placement.
            return false; //same as default behavior
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
        }
    }
}
