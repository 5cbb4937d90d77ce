using QuasaRia.UI.WPF.Dialogs;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Home.Search
{
    /// <summary>
    /// Interaction logic for SearchView.xaml
    /// </summary>
    public partial class SearchView : UserControl, ICanRequestClose
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchView"/> class.
        /// </summary>
        public SearchView()
        {
            InitializeComponent();
        }

        #region ICanRequestClose Members

        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;

        #endregion ICanRequestClose Members

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any double-click in the list closes the view with empty args. It is not a cancel,
            // and the clicked item is not checked.
            CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
        }
    }
}
