/*
 * Applies the font part of a report FormatStyle to an Excel interop Font held in a COM wrapper.
 * Colour, face name, size, bold, italic and underline are each written in a separate
 * TryExcelOperation call with its own error message. The constructor flag decides whether the font
 * belongs to a conditional format; in that case face name and size are left as they are. Bold and
 * italic are only ever switched on, while the underline is written on every call.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;
using Font = Microsoft.Office.Interop.Excel.Font;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    public class VstoFontWrapper : VstoComObjectWrapper, IExcelFont
    {
        private bool disposed;
        private ComObjectWrapper<Font> font;
        /// <summary>
        /// True for fonts reached through a FormatCondition, where ApplyFormat skips name and size;
        /// VstoFormatConditionWrapper passes true and VstoRangeWrapper passes false.
        /// </summary>
        private bool isConditionalFormatFont;

        public VstoFontWrapper(ComObjectWrapper<Font> font, bool isConditionalFormatFont)
        {
            Contract.RequiresNotNull(font, "font");
            this.font = font;
            this.isConditionalFormatFont = isConditionalFormatFont;
        }

        public void ApplyFormat(FormatStyle formatStyle, bool isTitleFormat = false)
        {
            QuasaRia.Core.Olap.Reports.Formatting.Fonts.Font fontSettings = formatStyle.Font;
            Font resource = font.Resource;
            // An empty or whitespace colour leaves the existing colour; otherwise ColorCodes turns
            // the ARGB string into the OLE colour value Excel expects.
            if (!string.IsNullOrWhiteSpace(fontSettings.FontColorArgb))
            {
                TryExcelOperation<VstoFontWrapper>(() => resource.Color = ColorCodes.ToOleColor(fontSettings.FontColorArgb), "An unexpected error occurred while setting the font's color.", 25, false);
            }
            if (!isConditionalFormatFont && !string.IsNullOrWhiteSpace(fontSettings.FontFace))
            {
                TryExcelOperation<VstoFontWrapper>(() => resource.Name = fontSettings.FontFace, "An unexpected error occurred while setting the font's name.", 25, false);
            }
            // The size check sits inside the delegate, so TryExcelOperation is called even when no
            // size is written.
            TryExcelOperation<VstoFontWrapper>(delegate
            {
                if (!isConditionalFormatFont && fontSettings.FontSize.HasValue)
                {
                    resource.Size = fontSettings.FontSize.Value;
                }
            }, "An unexpected error occurred while setting the font's size.", 25, false);
            // BoldItalic matches both this test and the italic test below. Neither flag is ever
            // set to false, so a Regular style keeps any bold or italic already on the cell.
            if (fontSettings.FontStyle == FontStyle.Bold || fontSettings.FontStyle == FontStyle.BoldItalic)
            {
                TryExcelOperation<VstoFontWrapper>(() => resource.Bold = true, "An unexpected error occurred while setting the font's bold property.", 25, false);
            }
            if (fontSettings.FontStyle == FontStyle.Italic || fontSettings.FontStyle == FontStyle.BoldItalic)
            {
                TryExcelOperation<VstoFontWrapper>(() => resource.Italic = true, "An unexpected error occurred while setting the font's italic property.", 25, false);
            }
            // Starts at none, so any UnderlineType the switch does not list writes
            // xlUnderlineStyleNone and removes an existing underline.
            XlUnderlineStyle underline = XlUnderlineStyle.xlUnderlineStyleNone;
            switch (fontSettings.UnderlineType)
            {
                case UnderlineType.Single:
                    underline = XlUnderlineStyle.xlUnderlineStyleSingle;
                    break;
                case UnderlineType.SingleAccounting:
                    underline = XlUnderlineStyle.xlUnderlineStyleSingleAccounting;
                    // Title cells get the plain form of an accounting underline; for example
                    // DoubleAccounting with isTitleFormat true ends as xlUnderlineStyleDouble
                    // rather than xlUnderlineStyleDoubleAccounting.
                    if (isTitleFormat)
                    {
                        underline = XlUnderlineStyle.xlUnderlineStyleSingle;
                    }
                    break;
                case UnderlineType.DoubleAccounting:
                    underline = XlUnderlineStyle.xlUnderlineStyleDoubleAccounting;
                    if (isTitleFormat)
                    {
                        underline = XlUnderlineStyle.xlUnderlineStyleDouble;
                    }
                    break;
            }
            TryExcelOperation<VstoFontWrapper>(() => resource.Underline = underline, "An unexpected error occurred while setting the font's underline.", 25, false);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
            }
        }
    }
}
