// Stand-in for GongSolutions.Wpf.DragDrop.IDropTarget, IDropInfo, IDragInfo and IDropHintInfo (gong-wpf-dragdrop, not served here).
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Implemented by a view model that accepts drops.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called while an item is dragged over the target; sets the allowed effects.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Called when an item is dropped on the target.
        /// </summary>
        void Drop(IDropInfo dropInfo);

        /// <summary>
        /// Called when a drag enters the target.
        /// </summary>
        void DragEnter(IDropInfo dropInfo);

        /// <summary>
        /// Called when a drag leaves the target.
        /// </summary>
        void DragLeave(IDropInfo dropInfo);

        /// <summary>
        /// Called when a drag starts, to hint where it may be dropped.
        /// </summary>
        void DropHint(IDropHintInfo dropHintInfo);
    }

    /// <summary>
    /// Describes a drag over, or a drop on, a drop target.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// Gets the dragged data.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// Gets the drag source information, or null when the drag came from outside the application.
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// Gets or sets the adorner shown over the target.
        /// </summary>
        DropTargetAdorners DropTargetAdorner { get; set; }

        /// <summary>
        /// Gets or sets the text shown beside the cursor.
        /// </summary>
        string EffectText { get; set; }

        /// <summary>
        /// Gets or sets the effects the drop is allowed to have.
        /// </summary>
        DragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets the index in <see cref="TargetCollection"/> at which the item would be inserted.
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// Gets where the drop lies relative to <see cref="TargetItem"/>.
        /// </summary>
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>
        /// Gets the mouse buttons and modifier keys held.
        /// </summary>
        DragDropKeyStates KeyStates { get; }

        /// <summary>
        /// Gets the collection bound to the target items control.
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// Gets the item under the mouse, or null.
        /// </summary>
        object TargetItem { get; }

        /// <summary>
        /// Gets the element under the mouse.
        /// </summary>
        UIElement VisualTarget { get; }
    }

    /// <summary>
    /// Describes where a drag started.
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>
        /// Gets the control the drag started from.
        /// </summary>
        UIElement VisualSource { get; }

        /// <summary>
        /// Gets the item container the drag started from.
        /// </summary>
        UIElement VisualSourceItem { get; }
    }

    /// <summary>
    /// Describes a drag for <see cref="IDropTarget.DropHint"/>.
    /// </summary>
    public interface IDropHintInfo
    {
    }

    /// <summary>
    /// The adorners a drop target can show.
    /// </summary>
    public enum DropTargetAdorners
    {
        /// <summary>Highlights the target item.</summary>
        Highlight,

        /// <summary>Draws an insertion line between items.</summary>
        Insert
    }

    /// <summary>
    /// Where a drop lies relative to the target item.
    /// </summary>
    [System.Flags]
    public enum RelativeInsertPosition
    {
        /// <summary>No particular position.</summary>
        None = 0,

        /// <summary>Over the middle of the target item.</summary>
        TargetItemCenter = 1
    }
}
