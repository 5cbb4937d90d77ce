/*
 * Hosts the list of calculated dimensions with a dimension tree, a searchable function list and a
 * single-calculation editor, all bound to one CalculatedDimensionsViewModel created with the view.
 * List selection is copied into the view model's SelectedItems, which the Delete key and delete
 * command act on. Double-clicks on dimensions or functions hand them to the view model for the
 * expression. The view subscribes to two view model events, and Dispose detaches them.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.UI.WPF.ViewModels.Calculations;
using QuasaRia.UI.WPF.Views.Generic.Members;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	public partial class CalculatedDimensionsView : UserControl,IDisposable
	{
        /// <summary>
        /// Attached property: setting it on any UIElement adds every binding in the given
        /// collection to that element's CommandBindings. A later value adds its bindings as well,
        /// and the earlier ones stay.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty = DependencyProperty.RegisterAttached(
         "RegisterCommandBindings",
         typeof(CommandBindingCollection),
         typeof(CalculatedDimensionsView),
         new PropertyMetadata(null, OnRegisterCommandBindingChanged));
        public QuasaRia.UI.WPF.ViewModels.Calculations.CalculatedDimensionsViewModel ViewModel { get; } = new QuasaRia.UI.WPF.ViewModels.Calculations.CalculatedDimensionsViewModel();

        public CalculatedDimensionsView()
		{
			InitializeComponent();

            DataContext = ViewModel;

            ViewModel.AvailableDimensionsChanged += OnAvailableDimensionsChanged;
            ViewModel.NewCalculationAdded += OnNewCalculationAdded;

            // Delete with no modifier raises ApplicationCommands.Delete, which the binding below
            // routes to DeleteCalcsCommand with the current SelectedItems.
            KeyBinding kb = new KeyBinding(ApplicationCommands.Delete, Key.Delete, ModifierKeys.None);
            InputBindings.Add(kb);
            // The view handles it by deleting the selected calculations.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                                                   (o, e) => ViewModel.DeleteCalcsCommand.Execute(ViewModel.SelectedItems),
                                                   (o, e) => e.CanExecute = ViewModel.DeleteCalcsCommand.CanExecute(ViewModel.SelectedItems)));
        }

        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            // A null element is ignored, and the getter below returns null for it.
            if (element != null)
            {
                element.SetValue(RegisterCommandBindingsProperty, value);
            }
        }

        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            if (element == null)
            {
                return null;
            }
            return (CommandBindingCollection)element.GetValue(RegisterCommandBindingsProperty);
        }

        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIElement element)
            {
                // Null, which is the value when the property is cleared, and values that are not a
                // CommandBindingCollection add nothing.
                if (e.NewValue is CommandBindingCollection commandBindings)
                {
                    element.CommandBindings.AddRange(commandBindings);
                }
            }
        }

        private void OnAvailableDimensionsChanged(object sender, EventArgs e)
        {
            tvDimensions.Refresh();
        }

        private void OnNewCalculationAdded(object sender, EventArgs e)
        {
            // Moves focus to the editor's name box once a new calculation exists.
            calculatedDimensionView.FocusOnName();
        }

        private void lvCalculations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected row is scrolled into view.
            if (e.AddedItems.Count > 0)
            {
                lvCalculations.ScrollIntoView(e.AddedItems[0]);
            }

            // With two or more rows selected, only the selected rows stay deletable; with zero or
            // one, every row is. Example: three rows, two selected, leaves the third with
            // CanDelete false.
            var hasMultipleItems = lvCalculations.SelectedItems.Count > 1;
            foreach (var item in lvCalculations.Items.OfType<CalculatedDimensionViewModel>())
            {
                item.CanDelete = (!hasMultipleItems || item.IsSelected);
            }

            // The view model's delete commands act on these rows.
            ViewModel.SelectedItems.Clear();
            foreach (var item in lvCalculations.SelectedItems.OfType<CalculatedDimensionViewModel>())
            {
                ViewModel.SelectedItems.Add(item);
            }
        }

        private void DimensionTreeView_DimensionDoubleClicked(object sender, Generic.Dimensions.DimensionSelectedEventArgs e)
        {
            ViewModel.AddDimensionToExpression(e.Dimension);
        }

        private void lvFunctions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element inherits its row's DataContext, so a double-click outside a
            // function row adds nothing.
            if (((FrameworkElement)e.OriginalSource).DataContext is CalculationFunctionViewModel function)
            {
                ViewModel.AddFunctionToExpression(function);
            }
        }

        private void FunctionsCollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            var searchText = txtFunctionsSearchText.Text;

            // Blank or whitespace search text accepts every item. Otherwise only function items
            // whose Matches returns true pass, and any other item stays rejected.
            e.Accepted = string.IsNullOrWhiteSpace(searchText);

            if (!e.Accepted)
            {
                var accepted = e.Item as CalculationFunctionViewModel;

                if (accepted != null)
                {
                    e.Accepted = accepted.Matches(searchText);
                }
            }
        }

        private void txtFunctionsSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter runs only when the view refreshes, so each keystroke forces a refresh. If
            // the resource is not a CollectionViewSource, nothing happens.
            var cvsFunctions = Resources["cvsFunctions"] as CollectionViewSource;
            cvsFunctions?.View.Refresh();
        }

        private void btnClearFunctionsSearchText_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text raises TextChanged, which refreshes the filter so all functions
            // show again.
            txtFunctionsSearchText.Text = string.Empty;
        }

        #region IDisposable Support

        /// <summary>
        /// Makes any Dispose call after the first do nothing.
        /// </summary>
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Detaching these handlers stops the view model from calling into this view
                    // after disposal.
                    ViewModel.AvailableDimensionsChanged -= OnAvailableDimensionsChanged;
                    ViewModel.NewCalculationAdded -= OnNewCalculationAdded;
                }

                disposedValue = true;
            }
        }

        #endregion
    }
}
