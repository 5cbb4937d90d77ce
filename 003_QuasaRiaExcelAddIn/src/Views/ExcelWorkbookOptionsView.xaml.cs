using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

/// <summary>
/// Interaction logic for ExcelWorkbookOptionsView.xaml
/// </summary>
public partial class ExcelWorkbookOptionsView : UserControl
{
    /// <summary>
    /// Created with the view; the getter-only property means callers always reach the instance used
    /// for binding.
    /// </summary>
    public ExcelWorkbookOptionsViewModel ViewModel { get; } = new ExcelWorkbookOptionsViewModel();

    public ExcelWorkbookOptionsView()
    {
        InitializeComponent();
        // Assigned after InitializeComponent so XAML bindings pick up this view model as their
        // source.
        this.DataContext = this.ViewModel;
    }
}
