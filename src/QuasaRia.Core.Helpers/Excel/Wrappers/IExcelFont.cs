/*
 * Disposable font wrapper applying a FormatStyle; isTitle defaults to false.
 */
using System;

using QuasaRia.Core.Olap.Reports.Formatting;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelFont : IDisposable
    {
        void ApplyFormat(FormatStyle formatStyle, bool isTitle = false);
    }
}
