// Stand-in for Microsoft.Office.Interop.Excel.Workbooks (the open workbooks of the application).
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The workbooks open in the application.
    /// </summary>
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Creates a new workbook with one worksheet, makes it active and returns it.
        /// </summary>
        Workbook Add(object Template = null);
    }
}
