/*
 * Hosts the SQL debugging panel. The view model is resolved from the container and bound as the
 * DataContext. The handlers keep the tab controls pointed at a valid tab, starting at the first
 * tab when loaded.
 */
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.DebuggingTools.Reports.DebugSql;

namespace QuasaRia.UI.WPF.Views.DebuggingTools.Reports
{
    public partial class DebugSqlView : UserControl
    {
        #region Constructor
        public DebugSqlView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<DebugSqlViewModel>();
            this.DataContext = ViewModel;
        }
        #endregion //Constructor

        #region ViewModel Property
        public DebugSqlViewModel ViewModel { get; private set; }
        #endregion

        #region Event Handlers

        #region OnLoaded
        /// <summary>
        /// This forces the named tabs control back to its first tab each time the view loads.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            tabs.SelectedIndex = 0;
        }
        #endregion //OnLoaded

        private void QueryResultsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resolves issue when tabs are reordered
            var tc = (TabControl)sender;
            // If the control has items but a selected index of -1, the first tab is selected. When
            // there are no items, the index is left at -1.
            if (tc.SelectedIndex < 0 && tc.Items.Count > 0)
                tc.SelectedIndex = 0;
        }
        #endregion //Event Handlers
    }
}
