using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

/// <summary>
/// Tells the user about Excel's AutoSave of workbooks saved to the cloud; shown by the ribbon's Auto Save button.
/// </summary>
public partial class AutoSaveView : UserControl
{
    public AutoSaveView()
    {
        this.InitializeComponent();
    }
}
