/*
 * Disposable border wrapper that takes its settings from a FormatStyle.
 */
using System;

using QuasaRia.Core.Olap.Reports.Formatting;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelBorders : IDisposable
    {
        void ApplyFormat(FormatStyle formatStyle);
    }
}
