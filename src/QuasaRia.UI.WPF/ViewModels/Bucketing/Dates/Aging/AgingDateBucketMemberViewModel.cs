/*
 * View model for one aging date bucket member, exposing its day count and day range to bindings.
 * Reads go straight to the wrapped member. Setting DaysInBucket writes through and then re-raises
 * change notifications for the derived range properties, so bindings re-read them from the member.
 * A missing start or end counts as open-ended, as do int.MinValue and int.MaxValue, and Validate
 * warns only for closed ranges with fewer than one day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Bucketing;
using QuasaRia.UI.WPF.ViewModels.Bucketing.Dates;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates.Aging
{
    public class AgingDateBucketMemberViewModel : BucketMemberViewModel
    ,ICommonDateBucketMemberViewModel
    {
        /// <summary>
        /// The same member object is passed to the base class, so both see the same changes.
        /// </summary>
        AgingDateBucketMember member;
        public int DaysInBucket
        {
            get
            {
                return this.member.DaysInBucket;
            }
            set
            {
                // Equal values return early, so no notifications fire when nothing changed.
                if (this.DaysInBucket != value)
                {
                    this.member.DaysInBucket = value;
                    RaisePropertyChanged(() => this.DaysInBucket);
                    this.RefreshUI();
                }
            }
        }
        public int StartDayRange
        {
            get
            {
                if (!this.member.StartDayRange.HasValue)
                {
                    // A missing start shows as 0; IsOpenEndedStartingDay tells this apart from a
                    // real zero.
                    return 0;
                }
                return this.member.StartDayRange.Value;
            }
        }
        public int EndDayRange
        {
            get
            {
                if (!this.member.EndDayRange.HasValue)
                {
                    return 0;
                }
                return this.member.EndDayRange.Value;
            }
        }
        public bool IsOpenEndedStartingDay
        {
            get
            {
                if (!this.member.StartDayRange.HasValue)
                {
                    return true;
                }
                // int.MinValue marks a start with no lower bound.
                return this.member.StartDayRange.Value == int.MinValue;
            }
        }
        public bool IsOpenEndedEndingDay
        {
            get
            {
                if (!this.member.EndDayRange.HasValue)
                {
                    return true;
                }
                // int.MaxValue marks an end with no upper bound.
                return this.member.EndDayRange.Value == int.MaxValue;
            }
        }
        public bool IsOpenEndedRange
        {
            get { return this.IsOpenEndedStartingDay || this.IsOpenEndedEndingDay; }
        }

        public string RangeToolTip
        {
            get
            {
                var retVal = string.Empty;
                // A closed range shows both dates, as in "1/2/2020 : 1/3/2020"; an open range
                // shows "<= to" or ">= from" by which effective date is at its extreme, and an
                // empty string if neither is.
                if (!this.IsOpenEndedRange)
                {
                    retVal = this.member.EffectiveFrom.ToShortDateString() + " : " + this.member.EffectiveTo.ToShortDateString();
                }
                else if (this.member.EffectiveFrom == DateTime.MinValue)
                {
                    retVal = "<= " + this.member.EffectiveTo.ToShortDateString();
                }
                else if (this.member.EffectiveTo == DateTime.MaxValue)
                {
                    retVal = ">= " + this.member.EffectiveFrom.ToShortDateString();
                }

                return retVal;
            }
        }

        public AgingDateBucketMemberViewModel(AgingDateBucketMember member)
            : base(member)
        {
            this.member = member;
        }

        /// <summary>
        /// Raises notifications for every property derived from the member's range; the
        /// DaysInBucket setter calls it after each change.
        /// </summary>
        public void RefreshUI()
        {
            this.RaisePropertyChanged(() => this.StartDayRange);
            this.RaisePropertyChanged(() => this.EndDayRange);
            this.RaisePropertyChanged(() => this.IsOpenEndedStartingDay);
            this.RaisePropertyChanged(() => this.IsOpenEndedEndingDay);
            this.RaisePropertyChanged(() => this.IsOpenEndedRange);
            this.RaisePropertyChanged(() => this.RangeToolTip);
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            var retVal = base.Validate().ToList();

            // For example, DaysInBucket 0 on a closed range adds a warning, while open-ended
            // ranges never get this warning.
            if(!IsOpenEndedRange &&  this.DaysInBucket < 1)
            {
                retVal.Add(new ValidationMessage {Level = ValidationLevel.Warning, Message = "Days in Bucket cannot be less than one.", ValidatedObject = this });
            }

            return retVal;
        }
    }
}
