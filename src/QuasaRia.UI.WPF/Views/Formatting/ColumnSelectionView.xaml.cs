/*
 * Code-behind for a column picker that resolves its view model from the IoC container and, through
 * ICanRequestClose, asks its host to close when a column is double-clicked.
 */
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.Formatting
{
    /// <summary>
    /// Interaction logic for ColumnSelectionView.xaml
    /// </summary>
    public partial class ColumnSelectionView : UserControl, ICanRequestClose
    {
        public ColumnSelectionViewModel ViewModel { get; private set; }

        public ColumnSelectionView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<ColumnSelectionViewModel>();
            DataContext = ViewModel;
        }

        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;

        private void ColumnDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // GetType is compared exactly, so only a double-click whose original source is a
            // TextBlock or an Ellipse closes the view; clicks on other parts of an item, or on
            // derived types, are ignored.
            var allowedControlTypes = new[] { typeof(TextBlock), typeof(Ellipse) }.ToList();
            if ((allowedControlTypes.Contains(e.OriginalSource.GetType())))
            {
                // If no host has subscribed, the double-click does nothing.
                if (CloseRequested != null)
                {
                    CloseRequested(this, RequestCloseDialogEventArgs.Empty);
                }
            }
        }
    }
}
