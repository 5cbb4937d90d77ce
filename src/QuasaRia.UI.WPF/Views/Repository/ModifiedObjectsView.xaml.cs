/*
 * Shows modified repository objects. The constructor takes the view model from the IoC container
 * and sets it as DataContext, so bindings resolve against it.
 */
using System.Windows.Controls;

using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Repository.ModifiedObjects;


namespace QuasaRia.UI.WPF.Views.Repository
{

    public partial class ModifiedObjectsView : UserControl
    {
        public ModifiedObjectsViewModel ViewModel { get; private set; }

        public ModifiedObjectsView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<ModifiedObjectsViewModel>();
            DataContext = ViewModel;
        }
    }

}
