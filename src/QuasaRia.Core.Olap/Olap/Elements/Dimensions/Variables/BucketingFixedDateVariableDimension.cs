/*
 * Holds a fixed-date variable for a date bucketing dimension, and keeps its own copy of the
 * bucketing dimension's starting date. The constructor derives the name and caption from the
 * bucketing dimension. UpdateFixedDate builds a new date member and also writes it back as the
 * bucketing start. ResetNonPersistables rebinds to the cube's bucketing dimension and reloads the
 * caption and date from it.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class BucketingFixedDateVariableDimension : VariableDimension
    {
        [JsonProperty]
        private AttributeMember member;
        [JsonProperty]
        private ICommonDateBucketingDimension bucketingDimension;

        public AttributeMember VariableMember
        {
            // Returns a fresh clone on every read, so callers cannot change the stored member.
            get { return (AttributeMember)member.Clone(); }
        }

        public ICommonDateBucketingDimension BucketingDimension
        {
            get { return bucketingDimension; }
        }

        public BucketingFixedDateVariableDimension()
        {
        }

        public BucketingFixedDateVariableDimension(ICommonDateBucketingDimension bucketingDimension)
        {
            this.bucketingDimension = bucketingDimension;
            UniqueName = $"{bucketingDimension.UniqueName.ToName()}_FixedDateVariable";
            Caption = bucketingDimension.Caption;
            // Cloned so later edits to the bucketing dimension's starting date do not reach this
            // variable.
            member = (AttributeMember)bucketingDimension.StartingDate.Clone();
        }

        public void UpdateFixedDate(DateTime dateTime)
        {
            // The same date serves as both code and caption. The instance stored here is also the
            // one given to the bucketing dimension, without cloning.
            member = (AttributeMember)BucketingDimension.RelatedDimension.CreateNonDatabaseMember(new Variant(dateTime), new Variant(dateTime));
            BucketingDimension.StartingDate = member;
        }

        public void UpdateVariableValue(AttributeMember member)
        {
            Contract.RequiresNotNull(member, nameof(member));
            // Only the local copy changes; the bucketing dimension's StartingDate is left as it
            // was.
            this.member = (AttributeMember)member.Clone();
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool result = base.ResetNonPersistables(args);

            // Rebinding is skipped when the member reset already failed, and the method then
            // returns false.
            if (result)
            {
                var newDim = ((OlapResetNonPersistablesEventArgs)args).GetDimension((Dimension)bucketingDimension) as ICommonDateBucketingDimension;
                if (newDim == null)
                {
                    args.AddValidationMessage($"The bucketing dimension {bucketingDimension.UniqueName} is no longer available.", Validation.ValidationLevel.Error);
                    result = false;
                }
                else
                {
                    bucketingDimension = newDim;
                    Caption = newDim.Caption;
                    // Reloading from the new dimension replaces whatever value the variable held
                    // before the reset.
                    member = (AttributeMember)newDim.StartingDate.Clone();
                }
            }

            return result;
        }
    }
}
