using System;
using System.Globalization;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Reports.Olap.Results;
using Humanizer;

namespace QuasaRia.Core.Helpers.Formatting
{
    public class CellFormatter
    {
        /// <summary>
        /// The value is chosen first, then the format. A hidden zero arrives as an empty string,
        /// and the numeric format leaves a string unchanged.
        /// </summary>
        public static string FormatCellValue(BaseCellView cell, ZeroHandling zeroHandling)
        {
            string dotNetDisplayFormat = null;

            object valueToDisplay = FormatVariantValue(cell, zeroHandling);

            // We want to format the cell using the FormatStyle that has the value of the data type.
            if (cell.CellFormats?.CombinedFormatStyle?.DataFormat?.DotNetFormatString != null)
            {
                dotNetDisplayFormat = cell.CellFormats.CombinedFormatStyle.DataFormat.DotNetFormatString;
            }

            // Fallback settings (if the dotnet format, above still isn't set) - we must make sure variables are displayed differently to normal cells with values defined (in terms of formatting).
            // For the moment - just use 2 decimal places.
            if (string.IsNullOrWhiteSpace(dotNetDisplayFormat))
            {
                // DefaultFormatString returns null for cells that are neither numeric nor
                // date-typed. The placeholder "{0:}" then uses the value's default text.
                dotNetDisplayFormat = DefaultFormatString(cell);
            }

            // Just use the style set on the member / or all of its parents. If nothing is set there
            // - fall back to the default formatting behaviour.
            return string.Format($@"{{0:{dotNetDisplayFormat}}}", valueToDisplay);
        }

        private static string DefaultFormatString(BaseCellView cell)
        {
            // Array cells and decimal cells get grouping and two decimals, so 1234.5 shows as
            // "1,234.50" under an en-US culture. Other cells get a format only when their
            // dimension is date-typed.
            bool defineDefaultNumberFormat = cell.CellType == CellType.Value || cell.DataType == VariantType.Decimal;

            // Go for date format for all cells and date formatstring for date attribute members if using the default formatting
            string dotNetDisplayFormat = null;
            if (defineDefaultNumberFormat)
            {
                string decimalPart = new string('0', 2);
                dotNetDisplayFormat = $"#,0.{decimalPart}";
            }
            else
            {
                Dimension dimension = cell.Tuple.OfType<Dimension>().FirstOrDefault();

                if (cell is DataCellView)
                {
                    DataCellView dcv = (DataCellView)cell;
                    // For data cells, the header tuple's dimension replaces the cell tuple's. If
                    // no Dimension is found, no format is set.
                    dimension = dcv.HeaderTuple.OfType<Dimension>().FirstOrDefault();

                }

                if (dimension?.DataSourceDataType == typeof(DateTime))
                {
                    dotNetDisplayFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                }
            }

            return dotNetDisplayFormat;
        }

        public static object FormatVariantValue(BaseCellView cell, ZeroHandling zeroHandling)
        {
            var variantValue = cell.VariantValue;
            return FormatVariantValue(cell, zeroHandling, variantValue);
        }

        public static object FormatVariantValue(BaseCellView cell, ZeroHandling zeroHandling, Variant variantValue)
        {
            // Only array cells that are not hierarchy label rows get numeric zero handling.
            // Everything else goes through FormatLabelValue.
            object valueToDisplay = null;

            // To be an array cell (and not just a label or a variable cell).
            if (cell.CellType == CellType.Value && !cell.IsHierarchyLabelRow)
            {
                // String values (usually exceptions like Account Sign etc.) - if the format is via the Value format properties.
                if (variantValue.HasValue && variantValue.DataType == VariantType.String)
                {
                    valueToDisplay = variantValue.GetValueAsString();
                }
                else
                {
                    // A missing value counts as decimal 0 and follows the same zero rules as a
                    // stored zero.
                    var cellValue = variantValue.HasValue ? variantValue.GetValueAsDecimal() : 0;
                    valueToDisplay = cellValue;

                    if (cellValue == 0)
                    {
                        bool isRollupRow = cell.Tuple.IsRollupRowTuple();
                        bool isRollupColumn = cell.Tuple.IsRollupColumnTuple();
                        bool isRollup = isRollupRow || isRollupColumn;
                        // Excludes individual rollups, but covers existing functionality that returns the rollup aggregation (apply show zeros)
                        var isPartial = isRollupRow && cell is DataCellView dcv && dcv.GetRollupAggregation() == Olap.Elements.Hierarchies.Aggregation.None;

                        // A rollup row follows ShowZerosInRowTotals and a rollup column follows
                        // ShowZerosInColumnTotals; for a cell that is both, either flag is enough.
                        // A row rollup whose measure has no aggregation (None) always hides its zero.
                        // Detail cells follow ShowZerosInDetailRows.
                        bool showSpecialRollupZero = ((isRollupRow && zeroHandling.ShowZerosInRowTotals) || (isRollupColumn && zeroHandling.ShowZerosInColumnTotals)) && !isPartial;
                        bool showDetailNonZeroZeros = !isRollup && zeroHandling.ShowZerosInDetailRows;
                        bool hideAllZeros = !(showDetailNonZeroZeros || showSpecialRollupZero);

                        if (hideAllZeros)
                        {
                            valueToDisplay = string.Empty;
                        }
                    }
                }
            }
            else
            {
                valueToDisplay = FormatLabelValue(variantValue);
            }

            return valueToDisplay;
        }

        public static object FormatLabelValue(Variant variantValue)
        {
            // "\n" is replaced before "\r" is removed, so "a\r\nb" becomes "a  b".
            if (variantValue.DataType == VariantType.String)
            {
                // Manually convert labels to double-spaces as excel doesn't support line-feed.
                return variantValue.ToString()?.Replace("\n", "  ").Replace("\r", string.Empty);
            }

            if (variantValue.DataType == VariantType.Timespan)
            {
                // Durations become a double number of hours. For example, 1 day 6 hours gives 30.
                return variantValue.GetValueAsTimeSpan().TotalHours;
            }
            
            if (variantValue.DataType == VariantType.Date)
            {
                return variantValue.GetValueAsString();
            }

            // Other types return the raw value, and a missing value returns an empty string.
            return variantValue.HasValue ? variantValue.Value() : string.Empty;
        }
    }
}
