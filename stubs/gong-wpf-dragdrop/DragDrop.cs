// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop (gong-wpf-dragdrop, not served here): the IsDropTarget and
// DropHandler attached properties, routing WPF's drag events on the element to its IDropTarget.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Attached properties that make an element a drop target handled by a view model.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>Identifies the IsDropTarget attached property.</summary>
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        /// <summary>Identifies the DropHandler attached property.</summary>
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        /// <summary>Gets whether the element accepts drops.</summary>
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        /// <summary>Sets whether the element accepts drops.</summary>
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        /// <summary>Gets the handler of drops on the element.</summary>
        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        /// <summary>Sets the handler of drops on the element.</summary>
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= OnDragEnter;
            element.DragOver -= OnDragOver;
            element.DragLeave -= OnDragLeave;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragEnter += OnDragEnter;
                element.DragOver += OnDragOver;
                element.DragLeave += OnDragLeave;
                element.Drop += OnDrop;
            }
        }

        private static void OnDragEnter(object sender, DragEventArgs e)
        {
            GetDropHandler((UIElement)sender)?.DragEnter(new DropInfo(sender, e));
            OnDragOver(sender, e);
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = new DropInfo(sender, e);
            GetDropHandler((UIElement)sender)?.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            GetDropHandler((UIElement)sender)?.DragLeave(new DropInfo(sender, e));
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = new DropInfo(sender, e);
            GetDropHandler((UIElement)sender)?.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// A drag over, or drop on, a drop target: the item container under the mouse, its items control and where
        /// in that control's items the drop would go.
        /// </summary>
        private class DropInfo : IDropInfo
        {
            public DropInfo(object sender, DragEventArgs e)
            {
                this.VisualTarget = (UIElement)sender;
                this.Data = e.Data;
                this.KeyStates = e.KeyStates;
                this.Effects = DragDropEffects.None;

                // The nearest item container under the mouse, below the target, and the items control holding it.
                ItemsControl itemsControl = sender as ItemsControl;
                FrameworkElement container = null;
                for (DependencyObject d = e.OriginalSource as Visual; d != null && d != (DependencyObject)sender; d = VisualTreeHelper.GetParent(d))
                {
                    ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(d);
                    if (owner != null && d is FrameworkElement element)
                    {
                        itemsControl = owner;
                        container = element;
                        break;
                    }
                }
                if (itemsControl == null)
                {
                    return;
                }
                this.TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                this.InsertIndex = itemsControl.Items.Count;
                if (container != null)
                {
                    this.TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    double y = e.GetPosition(container).Y / container.ActualHeight;
                    this.InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container) + (y > 0.5 ? 1 : 0);
                    this.InsertPosition = y > 0.25 && y < 0.75 ? RelativeInsertPosition.TargetItemCenter : RelativeInsertPosition.None;
                }
            }

            public object Data { get; }

            public IDragInfo DragInfo => null;

            public DropTargetAdorners DropTargetAdorner { get; set; }

            public string EffectText { get; set; }

            public DragDropEffects Effects { get; set; }

            public int InsertIndex { get; }

            public RelativeInsertPosition InsertPosition { get; }

            public DragDropKeyStates KeyStates { get; }

            public IEnumerable TargetCollection { get; }

            public object TargetItem { get; }

            public UIElement VisualTarget { get; }
        }
    }
}
