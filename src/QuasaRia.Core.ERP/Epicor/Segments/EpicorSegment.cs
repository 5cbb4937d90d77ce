/*
 * Extends the generic Segment with an Epicor company, balance-inclusion flags and dynamic-segment
 * details, all as plain settable properties.
 */
using QuasaRia.Core.ERP.Generic.Segments;

namespace QuasaRia.Core.ERP.Epicor.Segments
{
    public class EpicorSegment : Segment
    {
        public string Company { get; set; }

        public bool IncludeInSummaryBalances { get; set; }
        public bool IncludeInDetailBalances { get; set; }

        public bool IsDyanmic { get; set; }

        public string DynamicSegmentRefrenceEntity { get; set; }
    }
}
