using ClosedXML.Excel;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    /// <summary>
    /// The workbook of a <see cref="NonVstoExcelApplication"/>, which owns and disposes it.
    /// </summary>
    public class NonVstoWorkbookWrapper : IExcelWorkbook
    {
        private readonly XLWorkbook workbook;

        public NonVstoWorkbookWrapper(XLWorkbook workbook)
        {
            Contract.RequiresNotNull(workbook, nameof(workbook));
            this.workbook = workbook;
        }

        public IExcelWorksheet AddWorksheet(string name)
        {
            return new NonVstoWorksheetWrapper(workbook.Worksheets.Add(name));
        }

        public void Dispose()
        {
        }
    }
}
