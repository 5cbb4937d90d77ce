using ClosedXML.Excel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    /// <summary>
    /// The style a conditional format applies when its condition holds.
    /// </summary>
    public class NonVstoFormatConditionWrapper : IExcelFormatCondition
    {
        private readonly IXLStyle style;

        public NonVstoFormatConditionWrapper(IXLStyle style)
        {
            Contract.RequiresNotNull(style, nameof(style));
            this.style = style;
        }

        public string NumberFormat
        {
            get => style.NumberFormat.Format;
            set => style.NumberFormat.Format = value;
        }

        /// <summary>
        /// Fill and font only; the font's face and size are not applied.
        /// </summary>
        public void ApplyFormat(FormatStyle formatStyle)
        {
            if (!string.IsNullOrWhiteSpace(formatStyle.FillColorArgb))
            {
                style.Fill.BackgroundColor = XLColor.FromColor(ColorCodes.ToColor(formatStyle.FillColorArgb));
            }
            using (IExcelFont font = new NonVstoFontWrapper(style.Font, true))
            {
                font.ApplyFormat(formatStyle);
            }
        }

        public void Dispose()
        {
        }
    }
}
