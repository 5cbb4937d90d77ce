using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

/// <summary>
/// Tells the user about Excel's AutoSave of workbooks saved to the cloud, and whether the active workbook is one;
/// shown by the ribbon's Auto Save button.
/// </summary>
public partial class AutoSaveView : UserControl
{
    public AutoSaveView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the active workbook the view tells about, handed in by the ribbon's Auto Save command; it is the
    /// view's data context (null when no workbook holds a report).
    /// </summary>
    public ExcelWorkbookViewModel ViewModel
    {
        get => (ExcelWorkbookViewModel)this.DataContext;
        set => this.DataContext = value;
    }
}
