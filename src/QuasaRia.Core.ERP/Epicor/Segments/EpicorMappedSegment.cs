/*
 * Carries one segment mapping as a plain property bag. It holds fields identifying the mapping
 * itself, then a matching set of source and target descriptors: company, chart of accounts code,
 * segment code, name, description, abbreviation, active flag, category and number. Deriving from
 * MappedSegment lets it sit in a SegmentProviderResult's MappedSegments list.
 */
using QuasaRia.Core.ERP.Generic.Segments;

namespace QuasaRia.Core.ERP.Epicor.Segments
{
    /// <summary>
    /// Holds the values to create a mapped segment mapping in the catalog.
    /// </summary>
    public class EpicorMappedSegment : MappedSegment
    {
        /// <summary>
        /// MappingId and MapType are plain integers with no range checks, so any value is accepted.
        /// </summary>
        public int MappingId { get; set; }
        public string MappingDisplayName { get; set; }
        public string MappingDetailedDescription { get; set; }
        public int MapType { get; set; }

        #region Source factors

        /// <summary>
        /// The source and target regions mirror each other field for field, so a field added to one
        /// side has no counterpart until it is added to the other.
        /// </summary>
        public string SourceCompany { get; set; }

        public string SourceCOACode { get; set; }

        public string SourceSegmentCode { get; set; }

        public string SourceSegmentName { get; set; }

        public string SourceSegmentDescription { get; set; }

        public string SourceSegmentAbbreviation { get; set; }

        public bool SourceSegmentActiveFlag { get; set; }

        public string SourceSegmentCategory { get; set; }

        public int SourceSegmentNumber { get; set; }

        #endregion

        #region Target factors

        public string TargetCompany { get; set; }

        public string TargetCOACode { get; set; }

        public string TargetSegmentCode { get; set; }

        public string TargetSegmentName { get; set; }

        public string TargetSegmentDescription { get; set; }

        public string TargetSegmentAbbreviation { get; set; }

        public bool TargetSegmentActiveFlag { get; set; }

        public string TargetSegmentCategory { get; set; }

        public int TargetSegmentNumber { get; set; }

        #endregion
    }
}
