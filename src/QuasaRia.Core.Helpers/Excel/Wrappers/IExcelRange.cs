/*
 * Disposable cell-range wrapper exposing number format, wrap and merge flags, FormatStyle styling,
 * hyperlinks and conditional-format creation.
 */
using System;

using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelRange : IDisposable
    {
        string NumberFormat { get; set; }
        bool WrapText { get; set; }
        bool MergeCells { get; set; }

        /// <summary>
        /// isTitle defaults to false, as in IExcelFont.ApplyFormat.
        /// </summary>
        void ApplyFormat(FormatStyle formatStyle, bool isTitle = false);

        IExcelFormatCondition CreateConditionalFormat(ConditionalFormat conditionalFormat);

        void SetHyperlink(string url);
    }
}
