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
            // SetReport gives the view model its axis subtotals after this view is made, without change
            // notices, so the bindings read the view model once the view is shown.
            Loaded += (sender, e) => DataContext = ViewModel;
        }

        public SubtotalsViewModel ViewModel { get; } =
            IocContainer.Instance.Get<SubtotalsViewModel>();
    }
}
