/*
 * Switches for showing zeros: by default zeros are hidden in detail rows and shown in row and
 * column totals.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting
{
    public class ZeroHandling
    {
        public bool ShowZerosInDetailRows { get; set; } = false;
        public bool ShowZerosInRowTotals { get; set; } = true;
        public bool ShowZerosInColumnTotals { get; set; } = true;
    }
}
