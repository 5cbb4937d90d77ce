/*
 * Base for ERP segment descriptions: number, name and chart-of-accounts code.
 */
namespace QuasaRia.Core.ERP.Generic.Segments
{
    public abstract class Segment
    {
        public int SegmentNumber { get; set; }
        public string SegmentName { get; set; }
        public string ChartOfAccountsCode { get; set; }
    }
}
