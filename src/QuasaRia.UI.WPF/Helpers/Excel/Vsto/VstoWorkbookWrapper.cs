/*
 * Wraps an Excel Workbook and adds named worksheets to it. Each new sheet is handed back inside a
 * VstoWorksheetWrapper that takes over its COM wrapper, while the Sheets collection is released as
 * soon as the sheet is added. Dispose releases the workbook the first time it is called.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    public class VstoWorkbookWrapper : VstoComObjectWrapper, IExcelWorkbook, IDisposable
    {
        private ComObjectWrapper<Workbook> workbook;

        private bool disposed;

        public VstoWorkbookWrapper(ComObjectWrapper<Workbook> workbook)
        {
            Contract.RequiresNotNull(workbook, "workbook");
            this.workbook = workbook;
        }

        public IExcelWorksheet AddWorksheet(string name)
        {
            using (ComObjectWrapper<Sheets> sheets = workbook.Resource.Sheets.WithComCleanup())
            {
                // Sheets.Add is called with no arguments and its object result is cast to
                // Worksheet. This wrapper is not disposed here because the returned
                // VstoWorksheetWrapper owns it.
                ComObjectWrapper<Worksheet> worksheet = ((Worksheet)sheets.Resource.Add()).WithComCleanup();
                // The name is set after the sheet already exists in the workbook.
                worksheet.Resource.Name = name;
                return new VstoWorksheetWrapper(worksheet);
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
