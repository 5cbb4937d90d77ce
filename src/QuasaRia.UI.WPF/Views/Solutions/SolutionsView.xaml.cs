/*
 * Code-behind for a solution browser list. Double-clicking a list item either moves the bound view
 * model into a folder or raises CloseRequested for the host dialog.
 */
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Solutions;
using QuasaRia.UI.WPF.ViewModels.Repository;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;

namespace QuasaRia.UI.WPF.Views.Solutions
{
    public partial class SolutionsView : UserControl, ICanRequestClose
    {
        public SolutionsView()
        {
            InitializeComponent();
        }
        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;

        void OnSolutionItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The DataContext must be a SolutionsViewModel, or this cast throws.
            var viewModel = (SolutionsViewModel)DataContext;
            // Attach this handler only to ListBoxItem events, since any other sender makes the
            // cast throw.
            var item = ((ListBoxItem)sender);
            // Double-clicking a folder navigates into it. Double-clicking an object asks the host
            // dialog to close.
            if (item.Content is RepositoryFolderViewModel repositoryFolder)
            {
                viewModel.SelectedFolder = repositoryFolder;
            }
            else if (item.Content is RepositoryObjectViewModel repositoryObject)
            {
                // With no subscriber, the null-conditional call does nothing. Items that are
                // neither folders nor objects are ignored.
                CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
            }
        }
    }
}
