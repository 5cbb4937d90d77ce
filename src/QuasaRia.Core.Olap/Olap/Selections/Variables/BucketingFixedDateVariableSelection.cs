/*
 * Wraps a BucketingFixedDateVariableDimension, the fixed date tied to a date bucketing dimension,
 * as a report selection and keeps that date in step with the BucketingPlugin. A value change
 * pushes the dimension to BucketingPlugin.UpdateFixedDate, and UpdateBucketingDimension pulls
 * caption and starting date the other way. Variable updates are refused. Refresh and
 * ResetNonPersistables rebind the dimension, and only the reset keeps the held fixed date. The
 * selection never filters tuples, and Clear leaves it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Olap.Selections.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay(@"{DebuggerDisplay,nq}")]
    public class BucketingFixedDateVariableSelection : VariableSelection
    {
        [JsonProperty]
        protected BucketingFixedDateVariableDimension dimension;

        public override Dimension Dimension => dimension;

        public override string DebuggerDisplay => $"{ GetType().FullName } {dimension.Caption}: {dimension.VariableMember.CodeValue}";

        public BucketingFixedDateVariableSelection(BucketingFixedDateVariableDimension dimension) : base(dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            this.dimension = dimension;
        }

        public override bool OnSelectionValueChanged(OlapReport report)
        {
            bool changed = base.OnSelectionValueChanged(report);
            // The base result is returned unchanged; the plugin call pushes the current fixed date
            // into bucketing.
            report.PluginManager.Get<BucketingPlugin>().UpdateFixedDate(dimension);
            return changed;
        }

        public void UpdateBucketingDimension(ICommonDateBucketingDimension bucketingDimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));

			// Copies the bucketing dimension's caption onto the variable dimension, then converts
			// its starting member's code value to a DateTime and stores that as the fixed date.
			dimension.Caption = bucketingDimension.Caption;
			dimension.UpdateFixedDate(bucketingDimension.StartingDate.CodeValue.GetValueAsDateTime());
        }

        public override void Clear()
        {
            //Do nothing, we don't want to clear this date
        }

        public override bool ContainsMembers(TypedOlapTuple<Member> tuple, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember, MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional)
        {
            // Returns false for every tuple, so this selection does not restrict report data.
            return false;
        }

        public override void UpdateCaptions(CaptionsChangedEventArgs args)
        {
            args.SetCaption(dimension);
        }

        /// <summary>
        /// Always returns false, so incoming variable values never change this date; it follows the
        /// bucketing dimension through UpdateBucketingDimension, Refresh and ResetNonPersistables
        /// instead.
        /// </summary>
        public override bool UpdateVariableValues(IEnumerable<IVariableMember> variableMembers)
        {
            // don't allow variable updates
            return false;
        }

        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            // Returns true without looking at the dimensions passed in.
            return true;
        }

        /// <summary>
        /// Returns a list of validation messages to describe any possible problems with this selection
        /// </summary>
        public override IEnumerable<ValidationMessage> Validate()
        {
			return Enumerable.Empty<ValidationMessage>();
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            //first reset the non-persistables from the base
            bool success = base.ResetNonPersistables(args);
            // The date is captured only after the base reset succeeds. Because the dimension's own
            // reset may change its member's value, the captured date is written back only if that
            // reset also succeeds. If either reset fails, false is returned and no date is
            // restored.
            if (success)
            {
                //Store its current fixed date
                DateTime currentFixedDate = dimension.VariableMember.CodeValue.GetValueAsDateTime();
                
                success = dimension.ResetNonPersistables(args);

                if (success)
                {
                    dimension.UpdateFixedDate(currentFixedDate);
                }
            }

            return success;
        }

        /// <summary>
        /// Performs a refresh on the selection.
        /// </summary>
        /// <param name="report">The report.</param>
        public override void Refresh(OlapReport report)
        {
            // Finds the plugin's bucketing dimension equal, by ==, to the one this variable is
            // based on and builds a fresh variable dimension from it; the previously held fixed
            // date is not copied onto it. With no match the current dimension stays. The cast
            // throws if the found dimension does not implement ICommonDateBucketingDimension.
            BucketingDimension incomingDimension = report.PluginManager.Get<BucketingPlugin>().Dimensions.FirstOrDefault(d => d == (Dimension)dimension.BucketingDimension);
            if (incomingDimension != null)
                this.dimension = new BucketingFixedDateVariableDimension((ICommonDateBucketingDimension) incomingDimension);
        }

        public override string CacheKey()
        {
            string negateString = Negate ? "NOT:" : string.Empty;
            // For a dimension named Fixed with member unique name M1, this gives "Fixed:M1", or
            // "Fixed:NOT:M1" when negated.
            return dimension.Name + ":" + negateString + dimension.VariableMember.UniqueName;
        }

        public override string ToString()
        {
            // Falls back to Name when Caption is null or empty, and shows the member's code value
            // after an optional "Not ".
            string caption = string.IsNullOrEmpty(dimension.Caption) ? dimension.Name : dimension.Caption;
            string negateString = Negate ? "Not " : string.Empty;
            return $"{caption}: {negateString}{dimension.VariableMember.CodeValue}";
        }
    }
}
