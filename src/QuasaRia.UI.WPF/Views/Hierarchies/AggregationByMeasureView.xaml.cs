/*
 * Code-behind that takes its view model from the IoC container when the control is created and
 * makes it the data context right after InitializeComponent.
 */
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class AggregationByMeasureView : UserControl
    {
        public AggregationByMeasureView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        public AggregationByMeasureViewModel ViewModel { get; } =
            IocContainer.Instance.Get<AggregationByMeasureViewModel>();
    }
}
