/*
 * Once loaded, gives the history view model a CloseAction that asks the parent window, cast to
 * IModalDialog, to close. DataContext must already hold a RepositoryObjectHistoryViewModel by
 * then.
 */
using System.Windows;
using System.Windows.Controls;

using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Repository;

namespace QuasaRia.UI.WPF.Views.Repository
{
    public partial class RepositoryObjectHistoryView : UserControl
    {
        public RepositoryObjectHistoryView()
        {
            InitializeComponent();
            Loaded += UserControl_Loaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var parentWindow = (IModalDialog) Window.GetWindow(this);
            ((RepositoryObjectHistoryViewModel)DataContext).CloseAction = 
                () => parentWindow.CloseRequested(RequestCloseDialogEventArgs.Empty);
        }
    }
}
