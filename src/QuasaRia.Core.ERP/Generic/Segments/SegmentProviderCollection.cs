/*
 * Keeps one ISegmentProvider per connection name and gathers segments from all of them on demand.
 * AddSegmentProvider stores a provider under its key, or replaces the one already there.
 * GetAllSegments walks the dictionary and builds one SegmentProviderResult per connection, holding
 * that provider's segments and mapped segments. Nothing is cached, so each call asks every
 * provider again.
 */
using System.Collections.Generic;

namespace QuasaRia.Core.ERP.Generic.Segments
{
    public class SegmentProviderCollection
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so names that differ only in case are
        /// separate entries.
        /// </summary>
        readonly Dictionary<string, ISegmentProvider> segmentProvidersByConnectionName =
            new Dictionary<string, ISegmentProvider>();

        public IEnumerable<SegmentProviderResult> GetAllSegments()
        {
            List<SegmentProviderResult> segments = new List<SegmentProviderResult>();
            foreach (var pair in segmentProvidersByConnectionName)
            {
                var segmentProvider = pair.Value;
                SegmentProviderResult result = new SegmentProviderResult();
                result.ConnectionName = pair.Key;
                result.Segments.AddRange(segmentProvider.GetSegments());
                result.MappedSegments.AddRange(segmentProvider.GetMappedSegments());
                segments.Add(result);
            }

            return segments;
        }

        public void AddSegmentProvider(string key, ISegmentProvider segmentProvider)
        {
            segmentProvidersByConnectionName[key] = segmentProvider;
        }

        public void ClearSegmentProviders()
        {
            segmentProvidersByConnectionName.Clear();
        }

        /// <summary>
        /// Both lists are created empty and cannot be reassigned, so callers fill them with
        /// AddRange.
        /// </summary>
        public class SegmentProviderResult
        {
            public string ConnectionName { get; set; }
            public List<Segment> Segments { get; } = new List<Segment>();
            public List<MappedSegment> MappedSegments { get; } = new List<MappedSegment>();
        }
    }
}
