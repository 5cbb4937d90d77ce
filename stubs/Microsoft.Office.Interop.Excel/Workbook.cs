// Stand-in for Microsoft.Office.Interop.Excel.Workbook.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A workbook: its sheets and active sheet.
    /// </summary>
    public interface Workbook
    {
        Application Application { get; }

        string Name { get; }

        string Path { get; }

        Sheets Sheets { get; }

        Sheets Worksheets { get; }

        Worksheet ActiveSheet { get; }

        void SaveCopyAs(object Filename);
    }
}
