using System.Windows;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.UI.WPF.ViewModels.NewReport;
using QuasaRia.UI.WPF.Views.RowsAndColumns.Pivot;
using QuasaRia.UI.WPF.Views.Selections;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace QuasaRia.UI.WPF.Views.NewReport
{
    /// <summary>
    /// Interaction logic for NewReportTemplateWizard.xaml
    /// </summary>
    public partial class NewReportTemplateWizard : Window
    {
        public CreateReportTemplateViewModel ViewModel { get; private set; }

        public NewReportTemplateWizard()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<CreateReportTemplateViewModel>();
            DataContext = ViewModel;
            // The schema page is bound to its own child view model, not the wizard's.
            vwSelectSchema.DataContext = ViewModel.SelectSchemaViewModel;
            // The pivot, manage-selections and selections views are not given their view models
            // here. They are pushed across each time the wizard raises a change for that property.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // These property names are compared as plain strings, so renaming a view model
            // property breaks the handoff without any error.
            if (e.PropertyName == "PivotViewModel")
            {
                vwPivot.ViewModel = ViewModel.PivotViewModel;
            }
            else if (e.PropertyName == "ManageSelectionsViewModel")
            {
                vwManageSelections.ViewModel = ViewModel.ManageSelectionsViewModel;
            }
            else if (e.PropertyName == "SelectionsViewModel")
            {
                // When changing the pivot, the class that holds the selection is changed meaning the
                // current selection view model isn't valid anymore.
                vwSelections.ViewModel = ViewModel.SelectionsViewModel;
            }
        }

        private void OnNextWizardPage(object sender, CancelRoutedEventArgs e)
        {
            // Page names come from the wizard markup and must match the strings below. Pages that
            // are not listed move on with no check.
            var page = ((Wizard)sender).CurrentPage.Name;
            if (page == "SelectCube")
            {
                // Setting Cancel keeps the wizard on the current page when the step fails.
                e.Cancel = !ViewModel.DoCreateReport();
            }
            else if (page == "Pivot")
            {
                e.Cancel = !ViewModel.DoPivot();
            }
            else if (page == "ManageSelections")
            {
                ViewModel.SetSelectionControls();
            }
            else if (page == "SetSelections")
            {
                // Only TooManyColumnsException is turned into an error dialog that keeps the user
                // on the page. Any other exception from SetSelections propagates.
                try
                {
                    ViewModel.SetSelections();
                }
                catch (TooManyColumnsException ex)
                {
                    var uiFactory = IocContainer.Instance.Get<UIFactory>();
                    uiFactory.ShowErrorDialog(ex, null);
                    e.Cancel = true;
                }
            }
        }

        private void OnWizardFinish(object sender, RoutedEventArgs e)
        {
            ViewModel.Finish();
        }

        private void OnWizardCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.Cancel();
        }
    }
}
