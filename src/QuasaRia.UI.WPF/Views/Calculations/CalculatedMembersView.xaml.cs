/*
 * Hosts the list of calculated members beside a member editor, bound to one
 * CalculatedMembersViewModel created with the view. The Delete key and the list's selection drive
 * the view model's delete command through its SelectedItems. A new calculation moves focus to the
 * editor's name box. The member picker gets its view model only once the control has loaded, and
 * Dispose detaches the one view model event.
 */
using QuasaRia.UI.WPF.ViewModels.Calculations;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	public partial class CalculatedMembersView : UserControl, IDisposable
	{
        /// <summary>
        /// Attached property: setting it on a UIElement appends the given command bindings to that
        /// element. Changing the value adds the new bindings without removing the old ones.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty = DependencyProperty.RegisterAttached(
         "RegisterCommandBindings",
         typeof(CommandBindingCollection),
         typeof(CalculatedMembersView),
         new PropertyMetadata(null, OnRegisterCommandBindingChanged));
        public QuasaRia.UI.WPF.ViewModels.Calculations.CalculatedMembersViewModel ViewModel { get; } = new QuasaRia.UI.WPF.ViewModels.Calculations.CalculatedMembersViewModel();

        public CalculatedMembersView()
		{
			InitializeComponent();

            DataContext = ViewModel;

            // Delete without modifiers raises ApplicationCommands.Delete, which is handled below
            // against the current SelectedItems.
            KeyBinding kb = new KeyBinding(ApplicationCommands.Delete, Key.Delete, ModifierKeys.None);
            InputBindings.Add(kb);
            // The view handles it by deleting the selected calculations.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                                                   (o, e) => ViewModel.DeleteCalcsCommand.Execute(ViewModel.SelectedItems),
                                                   (o, e) => e.CanExecute = ViewModel.DeleteCalcsCommand.CanExecute(ViewModel.SelectedItems)));
            // Unsubscribed again in Dispose.
            ViewModel.NewCalculationAdded += ViewModel_NewCalculationAdded;
            // The member picker is read once the dialog shows, after SetReport: the view model
            // builds it on first read from the report it holds then.
            Loaded += (sender, e) => dimensionAndMemberListView.DataContext = ViewModel.DimensionAndMemberListViewModel;
        }

        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            // Null elements are ignored, and the getter returns null for them.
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
                // Null or non-collection values add nothing.
                if (e.NewValue is CommandBindingCollection commandBindings)
                {
                    element.CommandBindings.AddRange(commandBindings);
                }
            }
        }

        private void ViewModel_NewCalculationAdded(object sender, EventArgs e)
        {
            calculatedMemberView.FocusOnName();
        }

        private void lvCalculations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first newly selected row is scrolled into view.
                lvCalculations.ScrollIntoView(e.AddedItems[0]);
            }

            // If more than one row is selected, only selected rows keep CanDelete true; otherwise
            // every CalculationViewModel row does.
            var hasMultipleItems = lvCalculations.SelectedItems.Count > 1;
            foreach (var item in lvCalculations.Items.OfType<CalculationViewModel>())
            {
                item.CanDelete = (!hasMultipleItems || item.IsSelected);
            }

            // The view model's delete commands act on these rows.
            ViewModel.SelectedItems.Clear();
            // SelectedItems is rebuilt on each change and takes only rows that are
            // CalculationBuilderViewModel; other rows are left out.
            foreach (var item in lvCalculations.SelectedItems.OfType<CalculationBuilderViewModel>())
            {
                ViewModel.SelectedItems.Add(item);
            }
        }

        #region IDisposable Support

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
                    ViewModel.NewCalculationAdded -= ViewModel_NewCalculationAdded;
                }

                // Later Dispose calls skip the detach.
                disposedValue = true;
            }
        }

        #endregion
    }
}
