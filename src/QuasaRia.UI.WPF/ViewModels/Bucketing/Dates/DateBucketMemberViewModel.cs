/*
 * Wraps a DateBucketMember for editing. DaysInBucket reads and writes through to the member, while
 * EffectiveFrom and EffectiveTo are read-only values that the dimension computes. The flags treat
 * DateTime.MinValue as an open start and DateTime.MaxValue as an open end. RefreshUI re-raises all
 * derived properties, and the dimension view models call it after recomputing ranges.
 */
#nullable enable
using QuasaRia.Core.Contracts;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Collections.Generic;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates
{
    public class DateBucketMemberViewModel : BucketMemberViewModel, ICommonDateBucketMemberViewModel
    {
        private DateBucketMember member;

        public int DaysInBucket
        {
            get { return member.DaysInBucket; }
            set
            {
                if (DaysInBucket != value)
                {
                    member.DaysInBucket = value;
                    RaisePropertyChanged(() => DaysInBucket);
                    // The new range comes from the dimension. It recomputes when the DaysInBucket
                    // notification above reaches MemberPropertyChanged, so this refresh may still
                    // show the old values until that runs.
                    RefreshUI();
                }
            }
        }

        /// <summary>
        /// For example, From = MinValue with a real To is open at the start. A bucket with both
        /// sentinels counts as neither open-starting nor open-ending.
        /// </summary>
        public bool IsOpenEndedStartingDate => EffectiveFrom == DateTime.MinValue && EffectiveTo != DateTime.MaxValue;

        public bool IsOpenEndedEndingDate => EffectiveTo == DateTime.MaxValue && EffectiveFrom != DateTime.MinValue;

        public bool IsOpenEndedRange => IsOpenEndedStartingDate || IsOpenEndedEndingDate;
        
        /// <summary>
        /// False whenever either end is a sentinel, so an open-ended bucket's DaysInBucket is not
        /// editable.
        /// </summary>
        public bool AllowDaysInBucket => EffectiveFrom != DateTime.MinValue && EffectiveTo != DateTime.MinValue && EffectiveTo != DateTime.MaxValue;

        public DateTime EffectiveFrom => member.EffectiveFrom;

        public DateTime EffectiveTo => member.EffectiveTo;

        public DateBucketMemberViewModel(DateBucketMember member)
            : base(member)
        {
            this.member = member;
        }

        public void RefreshUI()
        {
            RaisePropertyChanged(() => EffectiveFrom);
            RaisePropertyChanged(() => EffectiveTo);
            RaisePropertyChanged(() => IsOpenEndedStartingDate);
            RaisePropertyChanged(() => IsOpenEndedEndingDate);
            RaisePropertyChanged(() => IsOpenEndedRange);
            RaisePropertyChanged(() => AllowDaysInBucket);
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> result = base.Validate().ToList();
            // The minimum applies only where DaysInBucket is editable. A value of 0 on an
            // open-ended bucket is not reported.
            if (AllowDaysInBucket && DaysInBucket < 1)
            {
                result.Add(new ValidationMessage()
                {
                    Level = ValidationLevel.Error,
                    Message = "Days in Bucket cannot be less than one.",
                    ValidatedObject = this
                });
            }
            return result;
        }
    }
}
