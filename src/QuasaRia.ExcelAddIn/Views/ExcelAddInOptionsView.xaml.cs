/*
 * Hosts the add-in options UI, bound to a view model the control creates itself.
 */
using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

/// <summary>
/// Interaction logic for ExcelAddInOptionsView.xaml
/// </summary>
public partial class ExcelAddInOptionsView : UserControl
{
    public ExcelAddInOptionsViewModel ViewModel { get; } = new ExcelAddInOptionsViewModel();

    public ExcelAddInOptionsView()
    {
        InitializeComponent();
        // Bound right away, unlike the views here that wait for Loaded before binding.
        this.DataContext = this.ViewModel;
    }
}
