/*
 * Wraps an Excel Range for report formatting, conditional formats and hyperlinks. ApplyFormat
 * writes the fill, then the font, then the borders, then the alignment, and each goes through a
 * short-lived COM wrapper disposed right after use. CreateConditionalFormat maps the
 * value-selection type to a cell-value operator and adds the condition to the range. It hands back
 * a VstoFormatConditionWrapper for the caller to format and dispose. The range's own wrapper is
 * released once, in Dispose.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Selections.ValueSelections;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    public class VstoRangeWrapper : VstoComObjectWrapper, IExcelRange
    {
        private bool disposed;
        private readonly ComObjectWrapper<Range> range;

        /// <summary>
        /// Created with the conditional flag false, so the face name and size from the style are
        /// applied as well.
        /// </summary>
        private IExcelFont Font => new VstoFontWrapper(range.Resource.Font.WithComCleanup(), false);

        private IExcelBorders Borders => new VstoBordersWrapper(range.Resource.Borders.WithComCleanup());

        public string NumberFormat
        {
            get => (string)range.Resource.NumberFormat;
            set => range.Resource.NumberFormat = value;
        }

        public bool WrapText
        {
            get => (bool)range.Resource.WrapText;
            set => range.Resource.WrapText = value;
        }

        public bool MergeCells
        {
            get => (bool)range.Resource.MergeCells;
            set => range.Resource.MergeCells = value;
        }

        public VstoRangeWrapper(ComObjectWrapper<Range> range)
        {
            Contract.RequiresNotNull(range, "range");
            this.range = range;
        }

        public void ApplyFormat(FormatStyle formatStyle, bool isTitle = false)
        {
            using (ComObjectWrapper<Interior> interior = range.Resource.Interior.WithComCleanup())
            {
                string fillColorArgb = formatStyle.FillColorArgb;
                if (!string.IsNullOrWhiteSpace(fillColorArgb))
                {
                    TryExcelOperation<VstoRangeWrapper>(() => interior.Resource.Color = ColorCodes.ToOleColor(fillColorArgb), "An unexpected error occurred while setting the range's fill color.", 25, false);
                }
            }
            using (IExcelFont excelFont = Font)
            {
                // isTitle is passed through so accounting underlines become plain single or double
                // on title cells.
                excelFont.ApplyFormat(formatStyle, isTitle);
            }
            using (IExcelBorders excelBorders = Borders)
            {
                excelBorders.ApplyFormat(formatStyle);
            }
            ApplyOrientation(formatStyle);
        }

        /// <summary>
        /// Returns null when the ConditionalFormat has no value selection, or when it is neither a
        /// between selection nor a single-value selection. An unlisted single-value subtype throws
        /// instead.
        /// </summary>
        public IExcelFormatCondition CreateConditionalFormat(ConditionalFormat conditionalFormat)
        {
            IExcelFormatCondition result = null;
            FormatCondition formatCondition = null;
            ValueSelection valueSelection = conditionalFormat.ValueSelection;
            if (valueSelection != null)
            {
                if (valueSelection is BetweenValueSelection betweenValueSelection)
                {
                    // A selection that is a NotBetweenValueSelection gets xlNotBetween, and any
                    // other between selection gets xlBetween. StartValue and EndValue become the
                    // condition's two formulas.
                    XlFormatConditionOperator betweenOperator = ((!(valueSelection is NotBetweenValueSelection)) ? XlFormatConditionOperator.xlBetween : XlFormatConditionOperator.xlNotBetween);
                    formatCondition = (FormatCondition)range.Resource.FormatConditions.Add(XlFormatConditionType.xlCellValue, betweenOperator, betweenValueSelection.StartValue, betweenValueSelection.EndValue);
                }
                else if (valueSelection is SingleValueSelection singleValueSelection)
                {
                    // The first matching type in this chain wins, so a selection that matches more
                    // than one of these types gets the operator of the earliest check.
                    XlFormatConditionOperator comparisonOperator;
                    if (singleValueSelection is NotEqualToValueSelection)
                    {
                        comparisonOperator = XlFormatConditionOperator.xlNotEqual;
                    }
                    else if (singleValueSelection is EqualToValueSelection)
                    {
                        comparisonOperator = XlFormatConditionOperator.xlEqual;
                    }
                    else if (singleValueSelection is GreaterThanOrEqualToValueSelection)
                    {
                        comparisonOperator = XlFormatConditionOperator.xlGreaterEqual;
                    }
                    else if (singleValueSelection is GreaterThanValueSelection)
                    {
                        comparisonOperator = XlFormatConditionOperator.xlGreater;
                    }
                    else if (singleValueSelection is LessThanOrEqualToValueSelection)
                    {
                        comparisonOperator = XlFormatConditionOperator.xlLessEqual;
                    }
                    else
                    {
                        // For example, a SingleValueSelection of some other subtype reaches this
                        // point and throws before any condition is added to the range.
                        if (!(singleValueSelection is LessThanValueSelection))
                        {
                            throw new NotImplementedException("Unknown value selection type: " + singleValueSelection.GetType().Name);
                        }
                        comparisonOperator = XlFormatConditionOperator.xlLess;
                    }
                    formatCondition = (FormatCondition)range.Resource.FormatConditions.Add(XlFormatConditionType.xlCellValue, comparisonOperator, singleValueSelection.Value);
                }
            }
            if (formatCondition != null)
            {
                // With StopIfTrue set, Excel evaluates no lower-priority conditions on a cell once
                // this one is met.
                formatCondition.StopIfTrue = true;
                // Ownership of the COM wrapper passes to the returned object, which the caller
                // must dispose.
                result = new VstoFormatConditionWrapper(formatCondition.WithComCleanup());
            }
            return result;
        }

        public void SetHyperlink(string url)
        {
            // The worksheet and its Hyperlinks collection are each wrapped so both references are
            // released once the link is added.
            using (ComObjectWrapper<Worksheet> worksheet = range.Resource.Worksheet.WithComCleanup())
            {
                using (ComObjectWrapper<Hyperlinks> hyperlinks = worksheet.Resource.Hyperlinks.WithComCleanup())
                {
                    // The anchor is this range and url serves as both address and display text;
                    // the sub-address is omitted and the screen tip is an empty string.
                    hyperlinks.Resource.Add(range.Resource, url, Type.Missing, "", url);
                }
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                range.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// Maps the style's alignments to Excel enums. A horizontal value missing from the table
        /// falls back to left, so a style with a horizontal alignment outside Center, Left and
        /// Right is written as xlHAlignLeft. A missing vertical value falls back to center.
        /// </summary>
        private void ApplyOrientation(FormatStyle formatStyle)
        {
            if (!new Dictionary<HorizontalAlignment, XlHAlign>
            {
                { HorizontalAlignment.Center, XlHAlign.xlHAlignCenter },
                { HorizontalAlignment.Left, XlHAlign.xlHAlignLeft },
                { HorizontalAlignment.Right, XlHAlign.xlHAlignRight }
            }.TryGetValue(formatStyle.HorizontalAlignment, out var horizontalAlignment))
            {
                horizontalAlignment = XlHAlign.xlHAlignLeft;
            }
            TryExcelOperation<VstoRangeWrapper>(() => range.Resource.HorizontalAlignment = horizontalAlignment, "An unexpected error occurred while setting the range's horizontal alignment;", 25, false);
            if (!new Dictionary<VerticalAlignment, XlVAlign>
            {
                { VerticalAlignment.Center, XlVAlign.xlVAlignCenter },
                { VerticalAlignment.Top, XlVAlign.xlVAlignTop },
                { VerticalAlignment.Bottom, XlVAlign.xlVAlignBottom }
            }.TryGetValue(formatStyle.VerticalAlignment, out var verticalAlignment))
            {
                verticalAlignment = XlVAlign.xlVAlignCenter;
            }
            TryExcelOperation<VstoRangeWrapper>(() => range.Resource.VerticalAlignment = verticalAlignment, "An unexpected error occurred while setting the range's vertical alignment;", 25, false);
        }
    }
}
