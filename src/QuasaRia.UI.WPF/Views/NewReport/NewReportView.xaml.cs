using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.NewReport;

namespace QuasaRia.UI.WPF.Views.NewReport
{
    /// <summary>
    /// Interaction logic for NewReportView.xaml
    /// </summary>
    public partial class NewReportView : UserControl, ICanRequestClose
    {
        public event System.EventHandler<RequestCloseDialogEventArgs> CloseRequested;

        private NewReportViewModel viewModel;
        private bool loaded = false;

        public NewReportView()
        {
            InitializeComponent();
        }

        private void OnReportTemplateDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passes the double-clicked element as the sender, not this view.
            CloseRequested?.Invoke(sender, RequestCloseDialogEventArgs.Empty);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Throws if the DataContext is set to anything other than a NewReportViewModel. A null
            // value clears the cached view model and stops loading.
            viewModel = (NewReportViewModel)e.NewValue;
        }
        
        /// <summary>
        /// LayoutUpdated fires repeatedly, so the loaded flag makes the load run at most once per
        /// view instance.
        /// </summary>
        private void OnLayoutUpdated(object sender, System.EventArgs e)
        {
            // A bit ugly, but it ensures we don't load until after the view is ready.
            if (loaded == false && viewModel != null)
            {
                // Waits for a non-zero size, meaning the view has actually been laid out, before
                // loading.
                if (this.ActualWidth > 0 || this.ActualHeight > 0)
                {
                    loaded = true;
                    // Copies the view model so the background task keeps the one it started with,
                    // even if the DataContext changes later.
                    var vm = viewModel;
                    // LoadAsync runs on a thread-pool thread and is not awaited. Exceptions from
                    // it are never observed here.
                    Task.Run(async () =>
                    {
                        await vm.LoadAsync();
                    });
                }
            }
        }
    }
}
