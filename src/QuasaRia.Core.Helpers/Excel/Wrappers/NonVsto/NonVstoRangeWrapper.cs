using System;
using ClosedXML.Excel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Selections.ValueSelections;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    public class NonVstoRangeWrapper : IExcelRange
    {
        private readonly IXLRange range;

        public NonVstoRangeWrapper(IXLRange range)
        {
            Contract.RequiresNotNull(range, nameof(range));
            this.range = range;
        }

        public string NumberFormat
        {
            get => range.Style.NumberFormat.Format;
            set => range.Style.NumberFormat.Format = value;
        }

        public bool WrapText
        {
            get => range.Style.Alignment.WrapText;
            set => range.Style.Alignment.WrapText = value;
        }

        public bool MergeCells
        {
            get => range.IsMerged();
            set
            {
                if (value)
                {
                    range.Merge();
                }
                else
                {
                    range.Unmerge();
                }
            }
        }

        /// <summary>
        /// Fill, then font, then borders, then alignment; alignment is always written, with left
        /// and centre where the style has none.
        /// </summary>
        public void ApplyFormat(FormatStyle formatStyle, bool isTitle = false)
        {
            if (!string.IsNullOrWhiteSpace(formatStyle.FillColorArgb))
            {
                range.Style.Fill.BackgroundColor = XLColor.FromColor(ColorCodes.ToColor(formatStyle.FillColorArgb));
            }
            using (IExcelFont font = new NonVstoFontWrapper(range.Style.Font, false))
            {
                font.ApplyFormat(formatStyle, isTitle);
            }
            using (IExcelBorders borders = new NonVstoBordersWrapper(range))
            {
                borders.ApplyFormat(formatStyle);
            }
            switch (formatStyle.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    break;
                case HorizontalAlignment.Right:
                    range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                    break;
                default:
                    range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                    break;
            }
            switch (formatStyle.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                    break;
                case VerticalAlignment.Bottom:
                    range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                    break;
                default:
                    range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                    break;
            }
        }

        /// <summary>
        /// Adds a cell-value condition for a between or single value selection (later conditions
        /// are skipped once it matches); returns null, adding nothing, for any other selection.
        /// </summary>
        public IExcelFormatCondition CreateConditionalFormat(ConditionalFormat conditionalFormat)
        {
            IXLStyle style = null;
            ValueSelection valueSelection = conditionalFormat.ValueSelection;
            if (valueSelection is BetweenValueSelection between)
            {
                var format = range.AddConditionalFormat().SetStopIfTrue();
                style = valueSelection is NotBetweenValueSelection
                    ? format.WhenNotBetween((double)between.StartValue, (double)between.EndValue)
                    : format.WhenBetween((double)between.StartValue, (double)between.EndValue);
            }
            else if (valueSelection is SingleValueSelection single)
            {
                var value = (double)single.Value;
                Func<IXLConditionalFormat, IXLStyle> when;
                // Subtypes are tested before the types they derive from.
                if (single is NotEqualToValueSelection)
                {
                    when = f => f.WhenNotEquals(value);
                }
                else if (single is EqualToValueSelection)
                {
                    when = f => f.WhenEquals(value);
                }
                else if (single is GreaterThanOrEqualToValueSelection)
                {
                    when = f => f.WhenEqualOrGreaterThan(value);
                }
                else if (single is GreaterThanValueSelection)
                {
                    when = f => f.WhenGreaterThan(value);
                }
                else if (single is LessThanOrEqualToValueSelection)
                {
                    when = f => f.WhenEqualOrLessThan(value);
                }
                else if (single is LessThanValueSelection)
                {
                    when = f => f.WhenLessThan(value);
                }
                else
                {
                    throw new NotSupportedException("Unknown value selection type: " + single.GetType().Name);
                }
                style = when(range.AddConditionalFormat().SetStopIfTrue());
            }
            return style == null ? null : new NonVstoFormatConditionWrapper(style);
        }

        /// <summary>
        /// Links the range's first cell to the URL, which is also its screen tip.
        /// </summary>
        public void SetHyperlink(string url)
        {
            range.FirstCell().SetHyperlink(new XLHyperlink(url, url));
        }

        public void Dispose()
        {
        }
    }
}
