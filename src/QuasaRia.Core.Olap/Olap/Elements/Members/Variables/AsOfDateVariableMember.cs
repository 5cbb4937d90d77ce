/*
 * A variable member whose value is a date. It either holds a fixed date or follows the current
 * day. The flag is set whenever the assigned date equals today and is read on every access, and
 * the caption always shows the effective date regardless of any override.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    //<summary>
    //Replaces the variable name with a supplied date.
    //</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AsOfDateVariableMember : VariableMember
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private DateTime asOfDate = DateTime.Today;

        //Indicates that the date follows the current day.
        [JsonProperty] private bool setToToday;

        public DateTime AsOfDate
        {
            get
            {
                var asOfDate = this.asOfDate;

                if (setToToday)
                {
                    asOfDate = DateTime.Today;
                }

                return asOfDate;
            }
            set
            {
                // Assigning today's date switches to following the day, so a value set on day D
                // reads as D+1 on the next day. Any other date stays fixed.
                setToToday = value.Date == DateTime.Today;
                asOfDate = value;
            }
        }

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

        public override Variant VariableValue => new Variant(AsOfDate);

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            UpdateVariableValue(other as AsOfDateVariableMember);
        }

        public override bool UpdateVariableValue(IVariableMember other)
        {
            var success = false;

            var otherAsOfDate = other as AsOfDateVariableMember;
            if (otherAsOfDate != null)
            {
                // Copies the other's stored field rather than its effective property and clears
                // the flag, so this member holds that stored date fixed.
                asOfDate = otherAsOfDate.asOfDate;
                setToToday = false;
                success = true;
            }

            return success;
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            return new Variant(AsOfDate);
        }
    }
}
