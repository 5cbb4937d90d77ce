/*
 * Hosts the updated-variable actions UI, bound to a view model created in the constructor.
 */
using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

/// <summary>
/// Interaction logic for UpdatedVariableActionsView.xaml
/// </summary>
public partial class UpdatedVariableActionsView : UserControl
{
    public UpdatedVariableActionsViewModel ViewModel { get; private set; }

    public UpdatedVariableActionsView()
    {
        this.InitializeComponent();

        this.ViewModel = new UpdatedVariableActionsViewModel();
        // Bound at once, so later changes show only if the view model raises change notifications.
        this.DataContext = this.ViewModel;
    }
}
