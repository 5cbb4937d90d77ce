/*
 * Code-behind for the hierarchy editor. It forwards tree selection to a parent-child hierarchy
 * view model, cycles Tab through fixed groups of named fields, maps Ctrl+arrow keys to move-node
 * commands, and makes the enclosing tree unfocusable while a popup button is open. It also defines
 * an attached property that copies command bindings set in markup into an element's own
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Hierarchies;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class EditHierarchyView : UserControl
    {
        public static DependencyProperty RegisterCommandBindingsProperty =
            DependencyProperty.RegisterAttached
            (
                "RegisterCommandBindings",
                typeof(CommandBindingCollection),
                typeof(EditHierarchyView),
                new PropertyMetadata(null, OnRegisterCommandBindingChanged)
            );

        private HierarchyViewModel hierarchyViewModel;

        public HierarchyViewModel HierarchyViewModel
        {
            get => hierarchyViewModel;
            set
            {
                // Keeps the field and DataContext in step, so bindings follow the view model;
                // assigning null clears both.
                hierarchyViewModel = value;
                DataContext = hierarchyViewModel;
            }
        }

        public EditHierarchyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of type T with the given
        /// Name. A child is tested before its own subtree, and earlier siblings' subtrees before
        /// later siblings. Returns null when obj is null or nothing matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj, string searchName) where T : DependencyObject
        {
            var foundChild = default(T);
            if (obj != null)
            {
                var childrenCount = VisualTreeHelper.GetChildrenCount(obj);
                // The foundChild check ends the loop as soon as a child or its subtree yields a
                // match.
                for (var i = 0; i < childrenCount && foundChild == null; i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    var childType = child as T;
                    if (childType is T && ((Control)child).Name == searchName)
                        foundChild = (T)child;

                    if (foundChild == null)
                        foundChild = FindVisualChild<T>(child, searchName);
                }
            }

            return foundChild;
        }

        private void SelectedNodeChanged(object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            // Only HierarchyNodeViewModel items are forwarded, and the current HierarchyViewModel
            // must be a ParentChildHierarchyViewModel or the cast fails.
            if (e.NewValue is HierarchyNodeViewModel newNode)
                ((ParentChildHierarchyViewModel)HierarchyViewModel).SelectedNode = newNode;
        }

        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem item)
            {
                item.BringIntoView();
                // Marking the event handled keeps it from reaching handlers on enclosing items, so
                // only the newly selected item is brought into view.
                e.Handled = true;
            }
        }

        private void HandleRangeMemberTabKeyPress(object sender,
            KeyEventArgs args)
        {
            var focusableControlNames = new[] {"txtStartMember", "txtEndMember"}.ToList();
            FocusOnNextTextboxAndSelectAll((Control)sender, focusableControlNames, args);
        }

        private void EditableNameAndCaptionTextBoxPreviewKeyDown(object sender,
            KeyEventArgs args)
        {
            var focusableControlNames = new[] {"txtMemberName", "txtMemberCaption"}.ToList();
            FocusOnNextTextboxAndSelectAll((Control)sender, focusableControlNames, args);
        }

        private void CalculatedMemberTextBoxPreviewKeyDown(object sender,
            KeyEventArgs args)
        {
            var focusableControlNames = new[]
                {"txtCalcName", "txtCalcCaption", "txtCalcExpression", "btnEditExpression"}.ToList();
            FocusOnNextTextboxAndSelectAll((Control)sender, focusableControlNames, args);
        }

        private void FocusOnNextTextboxAndSelectAll(Control sender,
            List<string> focusableControlNames, KeyEventArgs args)
        {
            if (args.Key == Key.Tab)
            {
                // Wraps at the end. With two names, Tab in the second (index 1 = Count - 1) goes
                // to index 0. A sender not in the list gets -1 and moves to index 0, the first
                // name.
                var index = focusableControlNames.IndexOf(sender.Name);
                index = index == focusableControlNames.Count - 1 ? 0 : index + 1;
                var nextControlName = focusableControlNames[index];

                // The next control is looked up by name from the sender's parent, so every name in
                // the group must be findable from there.
                FocusAndSelectAll((Control)((FrameworkElement)sender.Parent).FindName(
                    nextControlName));

                // Handling Tab here stops the default Tab navigation from moving focus a second
                // time.
                args.Handled = true;
            }
        }

        private static void FocusAndSelectAll(Control nextControl)
        {
            nextControl.Focus();
            // Non-text controls such as btnEditExpression only get focus; text boxes also have
            // their text selected, so typing replaces it.
            if (nextControl is TextBox)
                ((TextBox)nextControl).SelectAll();
        }

        /// <summary>
        /// Acts only while either Ctrl key is down. Up and Down reorder the node, Left moves it
        /// shallower and Right deeper; any other key leaves the command null, so nothing runs.
        /// </summary>
        private void parentChildHierarchyKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                if (sender is TreeView tv)
                    if (tv.DataContext is ParentChildHierarchyViewModel vm)
                    {
                        RelayCommand associatedCommand = null;
                        if (e.Key == Key.Up)
                            associatedCommand = vm.MoveNodeUpCommand;
                        else if (e.Key == Key.Down)
                            associatedCommand = vm.MoveNodeDownCommand;
                        else if (e.Key == Key.Left)
                            associatedCommand = vm.MoveNodeShallowerCommand;
                        else if (e.Key == Key.Right)
                            associatedCommand = vm.MoveNodeDeeperCommand;

                        // A move runs only when CanExecute returns true, so moves the view model
                        // refuses are ignored.
                        if (associatedCommand?.CanExecute(null) == true)
                            associatedCommand.Execute(null);
                    }
        }

        /// <summary>
        /// Opening a popup makes the enclosing tree and its items unfocusable, and closing it
        /// restores them.
        /// </summary>
        private void PopupButton_PopupOpening(object sender, CancelRoutedEventArgs e)
        {
            ChangeFocusable(sender, false);
        }

        private void PopupButton_PopupClosed(object sender, RoutedEventArgs e)
        {
            ChangeFocusable(sender, true);
        }

        /// <summary>
        /// Finds the sender itself or its nearest TreeView ancestor, then sets Focusable on the
        /// tree and, recursively, on every item container generated so far. Does nothing if no tree
        /// is found.
        /// </summary>
        private static void ChangeFocusable(object sender, bool focusable)
        {
            var parent = FindParent<TreeView>((DependencyObject)sender);
            if (parent != null)
            {
                parent.Focusable = focusable;
                foreach (var item in parent.Items)
                {
                    // Items without a generated container (for example virtualised ones) come back
                    // null here and are skipped.
                    var treeViewItem = (TreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(item);

                    if (treeViewItem != null)
                        ChangeFocusableRecursive(parent, treeViewItem, focusable);
                }
            }
        }

        /// <summary>
        /// Sets this item, then recurses into each child that has a generated container; as at the
        /// top level, children without one are skipped.
        /// </summary>
        private static void ChangeFocusableRecursive(TreeView treeView, TreeViewItem parentTreeViewItem,
            bool focusable)
        {
            parentTreeViewItem.Focusable = focusable;
            foreach (var item in parentTreeViewItem.Items)
            {
                var treeViewItem =
                    (TreeViewItem)parentTreeViewItem.ItemContainerGenerator.ContainerFromItem(item);
                if (treeViewItem != null)
                    ChangeFocusableRecursive(treeView, treeViewItem, focusable);
            }
        }

        /// <summary>
        /// Returns dep itself if it is already a T, else the nearest visual ancestor that is, or
        /// null once the root is passed.
        /// </summary>
        private static T FindParent<T>(DependencyObject dep) where T : class
        {
            var cast = dep as T;
            while (dep != null && cast == null)
            {
                dep = VisualTreeHelper.GetParent(dep);
                cast = dep as T;
            }

            return cast;
        }

        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            if (element != null)
                element.SetValue(RegisterCommandBindingsProperty, value);
        }

        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            return element?.GetValue(RegisterCommandBindingsProperty) as CommandBindingCollection;
        }

        /// <summary>
        /// Only adds bindings: a new value appends its collection and leaves earlier bindings in
        /// place, and null values or non-UIElement targets are ignored.
        /// </summary>
        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIElement element)
                if (e.NewValue is CommandBindingCollection commandBindings)
                    element.CommandBindings.AddRange(commandBindings);
        }
    }
}
