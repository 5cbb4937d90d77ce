/*
 * Disposable workbook wrapper; AddWorksheet returns the new sheet's wrapper.
 */
using System;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelWorkbook : IDisposable
    {
        IExcelWorksheet AddWorksheet(string name);
    }
}
