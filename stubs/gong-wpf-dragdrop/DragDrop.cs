// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop (gong-wpf-dragdrop, not served here): the IsDragSource,
// IsDropTarget and DropHandler attached properties; a drag source starts a WPF drag of its pressed (or selected)
// items, and WPF's drag events on a drop target are routed to its IDropTarget.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Attached properties that make an element a drag source, or a drop target handled by a view model.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>Identifies the IsDragSource attached property.</summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        /// <summary>Identifies the IsDropTarget attached property.</summary>
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        /// <summary>Identifies the DropHandler attached property.</summary>
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        // The press that may become a drag, and the drag under way (handed to the drop targets).
        private static DragInfo pressed;
        private static DragInfo dragged;

        /// <summary>Gets whether items can be dragged from the element.</summary>
        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        /// <summary>Sets whether items can be dragged from the element.</summary>
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        /// <summary>Gets whether the element accepts drops.</summary>
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        /// <summary>Sets whether the element accepts drops.</summary>
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        /// <summary>Gets the handler of drops on the element.</summary>
        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        /// <summary>Sets the handler of drops on the element.</summary>
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            element.PreviewMouseMove -= OnDragSourceMouseMove;
            element.PreviewMouseLeftButtonUp -= OnDragSourceMouseUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
                element.PreviewMouseMove += OnDragSourceMouseMove;
                element.PreviewMouseLeftButtonUp += OnDragSourceMouseUp;
            }
        }

        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The innermost drag source under the mouse wins (preview events tunnel from the outermost).
            pressed = null;
            DragInfo info = new DragInfo((UIElement)sender, e);
            if (e.ClickCount != 1 || info.SourceItem == null)
            {
                return;
            }
            pressed = info;

            // A press on one of several selected items keeps them selected so that they are dragged together.
            if (info.Data is IList && Keyboard.Modifiers == ModifierKeys.None)
            {
                info.KeepsSelection = true;
                e.Handled = true;
            }
        }

        private static void OnDragSourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Released without dragging: the press selects only its item, as it would have.
            if (pressed != null && pressed.KeepsSelection && pressed.VisualSource == sender && sender is ListBox listBox)
            {
                listBox.SelectedItems.Clear();
                listBox.SelectedItem = pressed.SourceItem;
            }
            pressed = null;
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo info = pressed;
            if (info == null || info.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(info.VisualSource) - info.StartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            pressed = null;
            dragged = info;
            try
            {
                System.Windows.DragDrop.DoDragDrop(info.VisualSource, info.Data, DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                dragged = null;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The nearest item container at or above <paramref name="start"/> below <paramref name="itemsControl"/>,
        /// held by that control or by a tree item inside it; null when there is none.
        /// </summary>
        private static FrameworkElement FindContainer(ItemsControl itemsControl, object start, out ItemsControl owner)
        {
            owner = null;
            for (DependencyObject d = itemsControl != null ? start as DependencyObject : null; d != null && d != itemsControl; d = Parent(d))
            {
                owner = ItemsControl.ItemsControlFromItemContainer(d);
                if ((owner == itemsControl || owner is TreeViewItem) && d is FrameworkElement container)
                {
                    return container;
                }
            }
            owner = null;
            return null;
        }

        private static DependencyObject Parent(DependencyObject d) => d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);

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
                this.DragInfo = dragged;
                this.Data = dragged != null ? dragged.Data : e.Data;
                this.KeyStates = e.KeyStates;
                this.Effects = DragDropEffects.None;

                // The nearest item container of the target under the mouse, and the items control holding it.
                ItemsControl itemsControl = sender as ItemsControl;
                FrameworkElement container = FindContainer(itemsControl, e.OriginalSource, out ItemsControl owner);
                itemsControl = owner ?? itemsControl;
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

            public IDragInfo DragInfo { get; }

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

        /// <summary>
        /// A press on a drag source: the source, the item container and item pressed on (the source itself and its
        /// data context when it holds no items), and what a drag hands over: that item, or the selected items when
        /// several are selected and it is one of them.
        /// </summary>
        private class DragInfo : IDragInfo
        {
            public DragInfo(UIElement sender, MouseButtonEventArgs e)
            {
                this.VisualSource = sender;
                this.StartPosition = e.GetPosition(sender);
                // Presses in text and combo boxes edit them, and presses in popups lie outside the source: no drag.
                DependencyObject d = e.OriginalSource as DependencyObject;
                while (d != null && d != sender && !(d is TextBoxBase || d is ComboBox))
                {
                    d = Parent(d);
                }
                if (d != sender)
                {
                    return;
                }
                if (sender is ItemsControl itemsControl)
                {
                    FrameworkElement container = FindContainer(itemsControl, e.OriginalSource, out _);
                    this.VisualSourceItem = container;
                    this.SourceItem = container?.DataContext;
                    IList selected = (sender as ListBox)?.SelectedItems ?? (sender as MultiSelector)?.SelectedItems;
                    this.Data = selected != null && selected.Count > 1 && selected.Contains(this.SourceItem) ? selected.Cast<object>().ToList() : this.SourceItem;
                }
                else
                {
                    this.VisualSourceItem = sender;
                    this.SourceItem = (sender as FrameworkElement)?.DataContext;
                    this.Data = this.SourceItem;
                }
            }

            public object Data { get; }

            public bool KeepsSelection { get; set; }

            public object SourceItem { get; }

            public Point StartPosition { get; }

            public UIElement VisualSource { get; }

            public UIElement VisualSourceItem { get; }
        }
    }
}
