using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class RowTotalsView : UserControl
    {
        public RowTotalsView()
        {
            InitializeComponent();
            // The subtotals view model comes from the container when this view is created.
            DataContext = ViewModel;
        }

        public SubtotalsViewModel ViewModel { get; } =
            IocContainer.Instance.Get<SubtotalsViewModel>();
    }
}
