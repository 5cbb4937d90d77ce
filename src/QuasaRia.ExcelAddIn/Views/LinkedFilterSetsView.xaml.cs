/*
 * Hosts the linked filter sets UI and binds it to its own view model at construction.
 */
using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

public partial class LinkedFilterSetsView : UserControl
{
    public LinkedFilterSetsViewModel ViewModel { get; } = new LinkedFilterSetsViewModel();

    public LinkedFilterSetsView()
    {
        this.InitializeComponent();
        this.DataContext = this.ViewModel;
    }
}
