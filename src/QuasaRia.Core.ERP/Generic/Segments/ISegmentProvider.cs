/*
 * Contract for sources of segments and mapped segments, identified by a feature name and a short
 * code.
 */
using System.Collections.Generic;

namespace QuasaRia.Core.ERP.Generic.Segments
{
  public interface ISegmentProvider
  {
    string FeatureName { get; }
    string FeatureShortCode { get; }

    IEnumerable<Segment> GetSegments();
    IEnumerable<MappedSegment> GetMappedSegments();
  }
}
