/*
 * Backs the home screen. It takes its view model from the IoC container, focuses tbHome once
 * loaded, and listens to CloseRequested from its four child views. A close request whose sender is
 * a list item bound to a repository folder is handled here: the view switches to the Solutions
 * tab, then expands and selects that folder. Any other request is passed on through this control's
 * own CloseRequested. Dispose detaches the child handlers once.
 */
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Home;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Home
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl, ICanRequestClose, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomeView"/> class.
        /// </summary>
        public HomeView()
        {
            InitializeComponent();
            // The ViewModel property initializer runs before this constructor body, so the
            // IoC-resolved view model is already in place when it becomes the DataContext.
            this.DataContext = ViewModel;
            // All four child views share one handler, and Dispose removes exactly these four
            // subscriptions.
            newReportView.CloseRequested += OnCloseRequested;
            repositoryView.CloseRequested += OnCloseRequested;
            solutionsView.CloseRequested += OnCloseRequested;
            searchView.CloseRequested += OnCloseRequested;
            this.Loaded += UserControl_Loaded;
        }

        public HomeViewModel ViewModel { get; } = IocContainer.Instance.Get<HomeViewModel>();

        #region ICanRequestClose Members

        /// <summary>
        /// Raised when the view needs to be closed.
        /// </summary>
        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;

        #endregion ICanRequestClose Members

        public void Dispose()
        {
            // The disposed flag turns any later call into a no-op, so the handlers are only
            // detached once.
            if (!disposed)
            {
                newReportView.CloseRequested -= OnCloseRequested;
                repositoryView.CloseRequested -= OnCloseRequested;
                solutionsView.CloseRequested -= OnCloseRequested;
                searchView.CloseRequested -= OnCloseRequested;
                disposed = true;
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            tbHome.Focus();
        }

        private void OnCloseRequested(object sender, RequestCloseDialogEventArgs args)
        {
            ListViewItem lvi = sender as ListViewItem;
            // Only a ListViewItem whose DataContext is a RepositoryFolderViewModel is handled
            // here; any other sender, including null, goes up to this control's subscribers with
            // the original sender and arguments.
            if (!(lvi?.DataContext is ViewModels.Repository.RepositoryFolderViewModel folder))
            {
                CloseRequested?.Invoke(sender, args);
                return;
            }
            var vm = (HomeViewModel)DataContext;

            // Ensure the correct tab is showing.
            vm.SelectedTab = HomeViewModel.Tabs.Solutions;

            // Expand folders.
            var parentFolders = new List<ViewModels.Repository.RepositoryFolderViewModel>();
            ViewModels.Repository.RepositoryFolderViewModel parentFolder = folder;
            // Follows ParentFolder links up to the root, so for folder C under B under root A the
            // list becomes [C, B, A], and the Reverse below makes it [A, B, C].
            while (parentFolder != null)
            {
                parentFolders.Add(parentFolder);
                parentFolder = parentFolder.ParentFolder;
            }
            parentFolders.Reverse();
            // OfType is deferred, so each FirstOrDefault below enumerates this contents sequence
            // at the time of the lookup rather than a snapshot taken here.
            IEnumerable<ViewModels.Repository.RepositoryFolderViewModel> currentFolders = vm.SolutionsViewModel.SelectedFolderContents.OfType<ViewModels.Repository.RepositoryFolderViewModel>();
            // The root of the chain is expanded first; each chain folder then found by Id is
            // expanded in root-to-leaf order.
            vm.SolutionsViewModel.ExpandFolders(parentFolders.First().Folder);
            ViewModels.Repository.RepositoryFolderViewModel currentFolder = null;
            foreach (ViewModels.Repository.RepositoryFolderViewModel item in parentFolders)
            {
                // currentFolder is overwritten on every pass, so after the loop it holds the match
                // for the deepest folder, the one clicked, or null if its Id was not found, which
                // then clears the selection.
                currentFolder = currentFolders.FirstOrDefault(sfvm => sfvm.Id == item.Id);
                if (currentFolder != null)
                {
                    vm.SolutionsViewModel.ExpandFolders(currentFolder.Folder);
                }
            }

            // Select the folder it found.
            vm.SolutionsViewModel.SelectedFolder = currentFolder;
        }

        private bool disposed;
    }
}
