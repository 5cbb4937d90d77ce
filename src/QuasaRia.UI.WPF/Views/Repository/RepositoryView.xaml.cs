/*
 * Lets the user browse repository folders and pick an object, closing the hosting modal dialog
 * when an object is chosen. The view model comes from the IoC container. It is loaded once on a
 * background task after the first layout pass that gives the control a size, and it gets a
 * CloseAction wired to the parent window on Loaded. Double-clicking an object raises
 * ItemDoubleClicked and then CloseRequested, in that order, so subscribers see the item before the
 * close. The attached property adds command bindings to whichever element sets it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.Controls.ListViews;
using QuasaRia.UI.WPF.ViewModels.Repository;

namespace QuasaRia.UI.WPF.Views.Repository
{
    public partial class RepositoryView :  UserControl, ICanRequestClose
    {
        /// <summary>
        /// Adds the given command bindings to the element it is attached to.
        /// </summary>
        public static readonly DependencyProperty RegisterCommandBindingsProperty =
            DependencyProperty.RegisterAttached(
                "RegisterCommandBindings",
                typeof(CommandBindingCollection),
                typeof(RepositoryView),
                new PropertyMetadata(null, OnRegisterCommandBindingChanged)
            );

        public RepositoryViewModel ViewModel { get; private set; }       
        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;
        public event EventHandler<RepositoryObjectDoubleClickedEventArgs> ItemDoubleClicked;
        /// <summary>
        /// Set once the background load has started, so later layout passes do not start it again.
        /// </summary>
        bool loaded = false;

        /// <summary>
        /// A single sorter for this view, used by every column header click.
        /// </summary>
        readonly ListViewSorter listViewSorter = new ListViewSorter();

        public RepositoryView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<RepositoryViewModel>();
            DataContext = ViewModel;         
            Loaded += UserControl_Loaded;           
        }

        /// <summary>
        /// Pass the <see cref="RepositoryView"/> closed event to the parent <see cref="Window"/>
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent window is cast to IModalDialog, so this view must be hosted in a window
            // that implements it.
            var parentWindow = (IModalDialog)Window.GetWindow(this);
            ViewModel.CloseAction = () => parentWindow.CloseRequested(RequestCloseDialogEventArgs.Empty);
        }

        private void FolderItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var sourceItem = (ListViewItem)sender;            
            if (sourceItem.Content is RepositoryFolderViewModel)
            {
                // A double-clicked folder is opened by making it the selected folder, and the
                // dialog stays open.
                ViewModel.SelectedFolder = (RepositoryFolderViewModel)sourceItem.Content;
            }
            else if (sourceItem.Content is ViewModels.Repository.Objects.RepositoryObjectViewModel)
            {
                var eventArgs = new RepositoryObjectDoubleClickedEventArgs(sourceItem.Content as ViewModels.Repository.Objects.RepositoryObjectViewModel);
                ItemDoubleClicked?.Invoke(this, eventArgs);
                CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
            }
        }

        private void TreeViewSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The tree's new selection is cast to a folder view model, so every node the tree can
            // select must be one, or the cast throws.
            ViewModel.SelectedFolder = (RepositoryFolderViewModel)e.NewValue;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.OnSelectedItemsChanged();
        }

        private void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            listViewSorter.ColumnHeaderClickedHandler(sender, e);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RepositoryViewModel newViewModel = (RepositoryViewModel)e.NewValue;
            // Keeps ViewModel on whatever object becomes DataContext, so the handlers and the
            // deferred load use the replacement.
            ViewModel = newViewModel;
        }

        /// <summary>
        /// Loads the view model once the control has been laid out with a size.
        /// </summary>        
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Copied to a local so the background task calls Load on this view model even if
            // ViewModel changes before the task runs.
            var viewModel = this.ViewModel;
            if (!loaded && viewModel != null)
            {
                // LayoutUpdated also fires while the control has no size. Waiting for a nonzero
                // width or height delays loading until the control is actually laid out.
                if (ActualHeight > 0 || ActualWidth > 0)
                {
                    loaded = true;
                    Task.Run(() =>
                    {
                        viewModel?.Load();
                    });
                }
            }
        }

        #region CommandBinding property

        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            if (element != null)
                element.SetValue(RegisterCommandBindingsProperty, value);
        }

        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            if (element == null)
                return null;

            return (CommandBindingCollection)element.GetValue(RegisterCommandBindingsProperty);
        }
        static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as UIElement;

            if (element != null)
            {
                var commands = e.NewValue as CommandBindingCollection;

                // A null value or one that is not a CommandBindingCollection adds nothing. A
                // sender that is not a UIElement is ignored too.
                if (commands != null)
                    element.CommandBindings.AddRange(commands);
            }
        }
        #endregion
    }
}
