/*
 * Wraps one Excel FormatCondition and applies a FormatStyle to it. The fill colour goes to the
 * condition's Interior, and the font goes through a VstoFontWrapper flagged as conditional, so
 * only colour, bold, italic and underline reach Excel. Dispose releases the wrapped condition the
 * first time it is called.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Olap.Reports.Formatting;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    public class VstoFormatConditionWrapper : VstoComObjectWrapper, IExcelFormatCondition
    {
        private bool disposed;
        private ComObjectWrapper<FormatCondition> formatCondition;

        /// <summary>
        /// Each read builds a new wrapper over a fresh Font COM reference, so every caller must
        /// dispose what it gets; ApplyFormat does this with using.
        /// </summary>
        private IExcelFont Font => new VstoFontWrapper(formatCondition.Resource.Font.WithComCleanup(), true);

        private IExcelBorders Borders => new VstoBordersWrapper(formatCondition.Resource.Borders.WithComCleanup());

        public string NumberFormat
        {
            get => (string)formatCondition.Resource.NumberFormat;
            set => formatCondition.Resource.NumberFormat = value;
        }

        public VstoFormatConditionWrapper(ComObjectWrapper<FormatCondition> formatCondition)
        {
            Contract.RequiresNotNull(formatCondition, "formatCondition");
            this.formatCondition = formatCondition;
        }

        public void ApplyFormat(FormatStyle formatStyle)
        {
            // The Interior reference is scoped so it is released straight after the fill is set,
            // even when no fill colour is given.
            using (ComObjectWrapper<Interior> interior = formatCondition.Resource.Interior.WithComCleanup())
            {
                string fillColorArgb = formatStyle.FillColorArgb;
                if (!string.IsNullOrWhiteSpace(fillColorArgb))
                {
                    TryExcelOperation<VstoFormatConditionWrapper>(() => interior.Resource.Color = ColorCodes.ToOleColor(fillColorArgb), "An unexpected error occurred while setting the interior's fill color.", 25, false);
                }
            }
            using (IExcelFont excelFont = Font)
            {
                // Called without a title flag, so accounting underlines keep their accounting
                // style here.
                excelFont.ApplyFormat(formatStyle);
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                formatCondition.Dispose();
                disposed = true;
            }
        }
    }
}
