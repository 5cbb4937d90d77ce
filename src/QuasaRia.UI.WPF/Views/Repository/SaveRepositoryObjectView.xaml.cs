/*
 * Wraps an embedded RepositoryView as a save dialog and switches the repository view model into
 * save mode. When the embedded view asks to close, the first selected item's name becomes the save
 * name before the request is passed on.
 */
using System;
using System.Linq;
using System.Windows.Controls;

using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Repository;

namespace QuasaRia.UI.WPF.Views.Repository
{
    public partial class SaveRepositoryObjectView :  UserControl, ICanRequestClose
    {
        public SaveRepositoryObjectViewModel ViewModel { get; set; }
        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested; 

        public SaveRepositoryObjectView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<SaveRepositoryObjectViewModel>();
            // Reads the view model that the embedded RepositoryView set in its own constructor, so
            // this must follow InitializeComponent.
            ViewModel.RepositoryViewModel = (RepositoryViewModel)repositoryView.DataContext;
            repositoryView.CloseRequested += OnCloseRequested;
            ViewModel.RepositoryViewModel.IsSaveDialogMode = true;           
            DataContext = ViewModel;
            
        }

        private void OnCloseRequested(object sender, RequestCloseDialogEventArgs e)
        {
            // With nothing selected, FirstOrDefault gives null and Name becomes null.
            ViewModel.Name = repositoryView.ViewModel.SelectedItems.FirstOrDefault()?.Name;
            CloseRequested?.Invoke(sender, e);
        }
    }
}
