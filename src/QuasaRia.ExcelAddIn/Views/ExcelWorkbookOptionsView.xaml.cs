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
        // Assigned once loaded, after the caller's SetData, which raises no change notifications:
        // bound before it, the dialog would show none of the workbook's options.
        this.Loaded += (s, e) => this.DataContext = this.ViewModel;
    }
}
