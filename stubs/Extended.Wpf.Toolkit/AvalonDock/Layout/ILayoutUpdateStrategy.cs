// Stand-in for Xceed.Wpf.AvalonDock.Layout.ILayoutUpdateStrategy (Extended.Wpf.Toolkit, not served here).

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Lets the application place contents when the docking manager shows them.
    /// </summary>
    public interface ILayoutUpdateStrategy
    {
        /// <summary>
        /// Called before an anchorable is shown; returns true when it has been placed.
        /// </summary>
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);

        /// <summary>
        /// Called after an anchorable is shown.
        /// </summary>
        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);

        /// <summary>
        /// Called before a document is shown; returns true when it has been placed.
        /// </summary>
        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);

        /// <summary>
        /// Called after a document is shown.
        /// </summary>
        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }
}
