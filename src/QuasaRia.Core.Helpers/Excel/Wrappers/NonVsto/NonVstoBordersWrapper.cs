using System;
using ClosedXML.Excel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    /// <summary>
    /// Draws a style's border segments on a range: the outer edges and the lines between its
    /// rows and columns.
    /// </summary>
    public class NonVstoBordersWrapper : IExcelBorders
    {
        private readonly IXLRange range;

        public NonVstoBordersWrapper(IXLRange range)
        {
            Contract.RequiresNotNull(range, nameof(range));
            this.range = range;
        }

        /// <summary>
        /// Inherited segments leave the range's borders as they are.
        /// </summary>
        public void ApplyFormat(FormatStyle formatStyle)
        {
            Border border = formatStyle.Border;
            if (!border.HasBorder)
            {
                return;
            }
            int rows = range.RowCount();
            int columns = range.ColumnCount();
            Apply(border.TopBorder, range.FirstRow().Style.Border, (b, s, c) => { b.TopBorder = s; if (c != null) b.TopBorderColor = c; });
            Apply(border.BottomBorder, range.LastRow().Style.Border, (b, s, c) => { b.BottomBorder = s; if (c != null) b.BottomBorderColor = c; });
            Apply(border.LeftBorder, range.FirstColumn().Style.Border, (b, s, c) => { b.LeftBorder = s; if (c != null) b.LeftBorderColor = c; });
            Apply(border.RightBorder, range.LastColumn().Style.Border, (b, s, c) => { b.RightBorder = s; if (c != null) b.RightBorderColor = c; });
            if (rows > 1)
            {
                Apply(border.InsideHorizontalBorder, range.Range(1, 1, rows - 1, columns).Style.Border, (b, s, c) => { b.BottomBorder = s; if (c != null) b.BottomBorderColor = c; });
            }
            if (columns > 1)
            {
                Apply(border.InsideVerticalBorder, range.Range(1, 1, rows, columns - 1).Style.Border, (b, s, c) => { b.RightBorder = s; if (c != null) b.RightBorderColor = c; });
            }
        }

        public void Dispose()
        {
        }

        private static void Apply(BorderSegment segment, IXLBorder target, Action<IXLBorder, XLBorderStyleValues, XLColor> set)
        {
            if (segment.IsInherited)
            {
                return;
            }
            var color = string.IsNullOrWhiteSpace(segment.BorderColorArgb) ? null : XLColor.FromColor(ColorCodes.ToColor(segment.BorderColorArgb));
            set(target, LineStyle(segment), color);
        }

        /// <summary>
        /// Continuous lines take their weight (thin unless medium, thick or none, which is a
        /// hairline); double lines have one weight.
        /// </summary>
        private static XLBorderStyleValues LineStyle(BorderSegment segment)
        {
            switch (segment.LineStyle)
            {
                case BorderLineStyle.Double:
                    return XLBorderStyleValues.Double;
                case BorderLineStyle.Continuous:
                    switch (segment.LineWeight)
                    {
                        case BorderLineWeight.Medium:
                            return XLBorderStyleValues.Medium;
                        case BorderLineWeight.Thick:
                            return XLBorderStyleValues.Thick;
                        case BorderLineWeight.None:
                            return XLBorderStyleValues.Hair;
                        default:
                            return XLBorderStyleValues.Thin;
                    }
                default:
                    return XLBorderStyleValues.None;
            }
        }
    }
}
