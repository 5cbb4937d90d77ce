using System.IO;
using ClosedXML.Excel;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    /// <summary>
    /// Builds an xlsx workbook in memory without Excel (through ClosedXML), for servers and for
    /// exports that only need the file.
    /// </summary>
    public class NonVstoExcelApplication : IExcelApplication
    {
        private readonly XLWorkbook workbook = new XLWorkbook();
        private readonly NonVstoWorkbookWrapper workbookWrapper;
        private bool disposed;

        public NonVstoExcelApplication()
        {
            workbookWrapper = new NonVstoWorkbookWrapper(workbook);
        }

        public IExcelWorkbook Workbook => workbookWrapper;

        /// <summary>
        /// New worksheets go after the existing ones, so the sheets keep the order they are added in.
        /// </summary>
        public bool AddWorksheetIsReversed => false;

        /// <summary>
        /// Nothing is drawn on a screen, so there is nothing to pause.
        /// </summary>
        public void SetScreenUpdating(bool value)
        {
        }

        /// <summary>
        /// The workbook as xlsx file bytes; it needs at least one worksheet.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            {
                workbook.SaveAs(stream);
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                workbook.Dispose();
                disposed = true;
            }
        }
    }
}
