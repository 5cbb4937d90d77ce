// Stand-in for Microsoft.Office.Interop.Excel.Names and Name.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The defined names of a workbook.
    /// </summary>
    public interface Names : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// Returns the name with the given text or 1-based position.
        /// </summary>
        Name Item(object Index);

        /// <summary>
        /// Defines a name for a formula such as <c>=Sheet1!$A$1</c> or for a range.
        /// </summary>
        Name Add(object Name, object RefersTo);
    }

    /// <summary>
    /// A defined name.
    /// </summary>
    public interface Name
    {
        object RefersTo { get; set; }

        Range RefersToRange { get; }

        void Delete();
    }
}
