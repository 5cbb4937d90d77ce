using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Prompt;

namespace QuasaRia.UI.WPF.Views.Prompt
{
    /// <summary>
    /// Interaction logic for PromptView.xaml
    /// </summary>
    public partial class PromptView : UserControl
    {
        public PromptViewModel ViewModel { get; private set; }

        public PromptView()
        {
            InitializeComponent();
            // The same view model instance is exposed through ViewModel and set as DataContext, so
            // callers and bindings share it.
            ViewModel = IocContainer.Instance.Get<PromptViewModel>();
            DataContext = ViewModel;
        }

        /// <summary>
        /// Focus has to come before SelectAll so the selection lands in a text box that is active
        /// and visible to the user.
        /// </summary>
        public void SelectAllInTextBox()
        {
            txtValue.Focus();
            txtValue.SelectAll();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SelectAllInTextBox();
        }
    }
}
