// Stand-in for Microsoft.Office.Interop.Excel.Window.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A window showing a workbook.
    /// </summary>
    public interface Window
    {
        string Caption { get; }

        Worksheet ActiveSheet { get; }

        object ActiveChart { get; }

        int SplitRow { get; set; }

        bool FreezePanes { get; set; }

        double Zoom { get; set; }
    }
}
