/*
 * Code-behind for a control that adds dimension selections to an OLAP report. The constructor that
 * takes a report builds the view model from it and hands the same report to the dimension tree. A
 * double-click in that tree acts on the view model's selected dimension. If the view model accepts
 * that dimension, it is added. Otherwise a duplicate-selection warning is shown through the
 * UIFactory taken from the IoC container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using QuasaRia.Core.IoC;
using System.Xml.XPath;

namespace QuasaRia.UI.WPF.Views.Selections
{
    public partial class ManageSelectionsView : UserControl
    {
        ManageSelectionsViewModel viewModel;

        public ManageSelectionsViewModel ViewModel 
        {
            get { return viewModel; }
            set
            {
                // Assigning the same instance again does nothing, so DataContext is only
                // reassigned when the view model really changes.
                if(value != viewModel)
                {
                    viewModel = value;
                    DataContext = viewModel;
                }
            }
        }

        public ManageSelectionsView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The warning flag goes straight to the view model, and SetReport then points the
        /// dimension tree at the same report.
        /// </summary>
        public ManageSelectionsView(OlapReport report, bool warnedOnAddingFilterForCalculatedDimension) : this()
        {
            ViewModel = new ManageSelectionsViewModel(report, warnedOnAddingFilterForCalculatedDimension);
            SetReport(report);
        }
        
        public void SetReport(OlapReport report)
        {
            tvDimensions.Report = report;
        }
 
        private void tvDimensions_DimensionDoubleClicked(object sender, DimensionSelectedEventArgs e)
        {
 		    var selectedDimension = ViewModel.SelectedDimension;
            // The handler works from the view model's SelectedDimension, not from the event
            // arguments, and with no selected dimension neither branch runs.
            if (selectedDimension != null && ViewModel.CanAddElement(selectedDimension.Dimension))
            {
                ViewModel.AddAvailableDimension();
            }
            else if (selectedDimension != null)
            {
                // Any dimension that CanAddElement rejects is reported with this
                // duplicate-selection text, using its caption.
                var message = selectedDimension.Dimension.Caption + " already has a selection, it cannot be added twice.";
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox(message, "Duplicate Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

    }
}
