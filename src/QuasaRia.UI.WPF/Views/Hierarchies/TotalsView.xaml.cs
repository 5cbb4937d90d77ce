/*
 * Unlike the row and column totals views, sets the container's subtotals view model as the data
 * context directly in the constructor.
 */
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class TotalsView : UserControl
    {
        public TotalsView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        public SubtotalsViewModel ViewModel { get; } =
            IocContainer.Instance.Get<SubtotalsViewModel>();
    }
}
