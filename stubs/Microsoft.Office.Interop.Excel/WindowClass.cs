// Stand-in for Microsoft.Office.Interop.Excel.Window: the window of an in-memory workbook.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The window showing a <see cref="WorkbookClass"/>; it shows no chart.
    /// </summary>
    public class WindowClass : Window
    {
        private readonly Workbook workbook;

        internal WindowClass(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public string Caption => this.workbook.Name;

        public Worksheet ActiveSheet => this.workbook.ActiveSheet;

        public object ActiveChart => null;

        public int SplitRow { get; set; }

        public bool FreezePanes { get; set; }

        public double Zoom { get; set; } = 100d;
    }
}
