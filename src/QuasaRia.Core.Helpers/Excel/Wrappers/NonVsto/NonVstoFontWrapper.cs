using ClosedXML.Excel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    public class NonVstoFontWrapper : IExcelFont
    {
        private readonly IXLFont font;
        private readonly bool isConditionalFormatFont;

        public NonVstoFontWrapper(IXLFont font, bool isConditionalFormatFont)
        {
            Contract.RequiresNotNull(font, nameof(font));
            this.font = font;
            this.isConditionalFormatFont = isConditionalFormatFont;
        }

        /// <summary>
        /// Bold and italic are only switched on, never off. Conditional-format fonts skip face and
        /// size. Titles get plain single or double underlines instead of the accounting ones.
        /// </summary>
        public void ApplyFormat(FormatStyle formatStyle, bool isTitle = false)
        {
            var settings = formatStyle.Font;
            if (!string.IsNullOrWhiteSpace(settings.FontColorArgb))
            {
                font.FontColor = XLColor.FromColor(ColorCodes.ToColor(settings.FontColorArgb));
            }
            if (!isConditionalFormatFont && !string.IsNullOrWhiteSpace(settings.FontFace))
            {
                font.FontName = settings.FontFace;
            }
            if (!isConditionalFormatFont && settings.FontSize.HasValue)
            {
                font.FontSize = settings.FontSize.Value;
            }
            if (settings.FontStyle == FontStyle.Bold || settings.FontStyle == FontStyle.BoldItalic)
            {
                font.Bold = true;
            }
            if (settings.FontStyle == FontStyle.Italic || settings.FontStyle == FontStyle.BoldItalic)
            {
                font.Italic = true;
            }
            switch (settings.UnderlineType)
            {
                case UnderlineType.Single:
                    font.Underline = XLFontUnderlineValues.Single;
                    break;
                case UnderlineType.SingleAccounting:
                    font.Underline = isTitle ? XLFontUnderlineValues.Single : XLFontUnderlineValues.SingleAccounting;
                    break;
                case UnderlineType.DoubleAccounting:
                    font.Underline = isTitle ? XLFontUnderlineValues.Double : XLFontUnderlineValues.DoubleAccounting;
                    break;
                default:
                    font.Underline = XLFontUnderlineValues.None;
                    break;
            }
        }

        public void Dispose()
        {
        }
    }
}
