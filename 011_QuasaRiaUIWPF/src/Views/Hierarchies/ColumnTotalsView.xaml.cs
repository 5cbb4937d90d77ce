using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class ColumnTotalsView : UserControl
    {
        public ColumnTotalsView()
        {
            InitializeComponent();
            // DataContext is set from the view model resolved from the IoC container when the view
            // is created.
            DataContext = ViewModel;
        }

        public SubtotalsViewModel ViewModel { get; } =
            IocContainer.Instance.Get<SubtotalsViewModel>();
    }
}
