/*
 * Disposable conditional-format wrapper with a settable number format and FormatStyle-driven
 * styling.
 */
using System;

using QuasaRia.Core.Olap.Reports.Formatting;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelFormatCondition : IDisposable
    {
        string NumberFormat { get; set; }
        void ApplyFormat(FormatStyle formatStyle);
    }
}
