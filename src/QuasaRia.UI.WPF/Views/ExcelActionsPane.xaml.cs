/*
 * A user control that creates its own ExcelActionsViewModel and sets it as DataContext only after
 * the control has loaded. The second constructor chains to the first, then passes one selections
 * view model to both the nested selections view and the pane's view model, along with the cancel
 * command.
 */
using System.Windows.Controls;
using QuasaRia.Core.Contracts;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.Views
{
    /// <summary>
    /// Interaction logic for ExcelActionsPane.xaml
    /// </summary>
    public partial class ExcelActionsPane : UserControl
    {
        public ExcelActionsViewModel ViewModel { get; private set; }

        public ExcelActionsPane()
        {
            InitializeComponent();

            ViewModel = new ExcelActionsViewModel();
            // Assigned once loaded, after the other constructor has set the cancel command, which
            // raises no change notification.
            this.Loaded += (s, e) => this.DataContext = ViewModel;
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent and creates the view model first, so
        /// selectionsView and ViewModel exist before they are assigned below.
        /// </summary>
        public ExcelActionsPane(SelectionsViewModel selectionsViewModel, RelayCommand cancelRunningReportCommand)
            : this()
        {
            Contract.RequiresNotNull(selectionsViewModel, nameof(selectionsViewModel));
            Contract.RequiresNotNull(cancelRunningReportCommand, nameof(cancelRunningReportCommand));

            selectionsView.ViewModel = selectionsViewModel;
            this.ViewModel.CancelRunningReportCommand = cancelRunningReportCommand;

            // The same instance given to the nested view, so both work on shared selections.
            this.ViewModel.SelectionsViewModel = selectionsViewModel;
        }
    }
}
