/*
 * Disposable application wrapper exposing one workbook, a screen-updating switch and byte-array
 * output.
 */
using System;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelApplication : IDisposable
    {
        IExcelWorkbook Workbook { get; }
        bool AddWorksheetIsReversed { get; }
        void SetScreenUpdating(bool value);
        byte[] ToByteArray();
    }
}
