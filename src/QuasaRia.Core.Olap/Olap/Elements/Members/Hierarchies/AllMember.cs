/*
 * Represents a dimension's grand total. Its code is always "GrandTotal", and the unique name is
 * derived from the assigned dimension. The caption may contain a {0} placeholder, which is filled
 * with the dimension's pluralized caption. The member also keeps an optional format and a
 * per-measure aggregation map that defaults to Sum. Storage splits it into one grand-total member
 * for each storage dimension.
 */
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Reports.Formatting;
using Newtonsoft.Json;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Data;
using QuasaRia.Core.Collections;

namespace QuasaRia.Core.Olap.Elements.Members.Hierarchies
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AllMember : Member, IHasCaption
    {
        /// <summary>
        /// Used both as the code value and as the child name passed to the dimension when building
        /// the unique name.
        /// </summary>
        public const string MemberName = "GrandTotal";

        [JsonProperty]
        Format format;

        [JsonProperty]
        public string Caption { get; set; }

        [JsonProperty]
        JsonSerializableDictionary<Member, Aggregation> measureAggregations = new JsonSerializableDictionary<Member, Aggregation>();

        #region Construction

        public AllMember()
        {
            CodeValue = new Variant(MemberName);
            Caption = "Grand Total";
        }

        #endregion

        #region Member members

        public Format Format
        {
            get { return format; }
            set { format = value; }
        }

        public override Dimension Dimension
        {
            get { return base.Dimension; }
            set
            {
                base.Dimension = value;
                // Assigning the dimension rebuilds UniqueName; with a null dimension the name is
                // just "GrandTotal".
                UniqueName = Dimension?.CreateChildUniqueName(MemberName) ?? MemberName;
            }
        }

        public override bool CanOverrideCaptionInMemberCaptionsScreen
        {
            get
            {
                return false;
            }
        }

        public override IEnumerable<Member> StorageMembers()
        {
            UniqueList<Member> members = new UniqueList<Member>();
            // Each storage copy gets only the caption; format and measure aggregations are not
            // carried over.
            foreach (Dimension dimension in Dimension.StorageDimensions())
                members.Add(new AllMember { Dimension = dimension, Caption = Caption });
            return members;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool success = base.ResetNonPersistables(args);
            // A null format has nothing to reset, so a grand total with no format does not make this
            // method return false. The base reset still runs first.
            success = (format?.ResetNonPersistables(args) ?? true) && success;
            return success;

        }

        #endregion

        #region ICloneable members

        /// <summary>
        /// The format and the measure aggregations are cloned so that changing them on the clone
        /// leaves the original unchanged.
        /// </summary>
        public override object Clone()
        {
            AllMember allMember = (AllMember)base.Clone();
            allMember.format = (Format)format?.Clone();
            allMember.measureAggregations = new JsonSerializableDictionary<Member, Aggregation>(measureAggregations);
            return allMember;
        }

        #endregion

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The requested caption type is ignored. For example, caption "All {0}" with dimension
            // caption "Region" gives "All Regions". Without a dimension the placeholder is left as
            // written.
            string captionStr = Caption;
            if (captionStr.Contains("{0}") && Dimension != null)
                captionStr = string.Format(Caption, Dimension.Caption.Pluralize(true));
            return new Variant(captionStr);
        }

        #region Measure Aggregations

        /// <summary>
        /// Returns the aggregation if one has been specified or Sum otherwise
        /// </summary>
        public Aggregation GetAggregationForMeasureMember(Member measureMember)
        {
            Contract.RequiresNotNull(measureMember, nameof(measureMember));

            Aggregation aggregation = Aggregation.Sum;
            // Lookup uses the dictionary's key equality for Member; measures that were never set
            // fall back to Sum.
            if (measureAggregations.ContainsKey(measureMember))
                aggregation = measureAggregations[measureMember];

            return aggregation;
        }

        /// <summary>
        /// Specifies what aggregation should be used for a specific measure.
        /// </summary>
        public void SetAggregationForMeasureMember(Member measureMember, Aggregation aggregation)
        {
            Contract.RequiresNotNull(measureMember, nameof(measureMember));
            Contract.RequiresNotNull(aggregation, nameof(aggregation));

            measureAggregations[measureMember] = aggregation;
        }

        public List<KeyValuePair<Member, Aggregation>> AllMeasureAggregations
        {
            // Returns a new list, so changes to it do not affect the stored map.
            get { return measureAggregations.ToList(); }
        }
        #endregion
    }
}
