// Stand-in for Microsoft.Office.Interop.Excel.Sheets (the sheets of a workbook).
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The sheets of a workbook, indexed from 1 or by name.
    /// </summary>
    public interface Sheets : IEnumerable
    {
        int Count { get; }

        object this[object Index] { get; }

        /// <summary>
        /// Adds a worksheet before or after the given sheet (by default before the active one),
        /// makes it active and returns it.
        /// </summary>
        Worksheet Add(object Before = null, object After = null);
    }
}
