using QuasaRia.Core.Data;
using QuasaRia.Core.Reports.Olap.Captions;
using System;

namespace QuasaRia.Core.Olap.Elements.Members.Data.Values
{
    /// <summary>
    /// Provides a member which stores its captionValue in an additional property and returns this captionValue, respecting the caption type set
    /// within the report that it was loaded into.
    /// </summary>
    public class MetadataLookupAttributeMember : AttributeMember
    {
        /// <summary>
        /// Evaluates the display value returned from the member caption.
        /// </summary>
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The override, when present, takes the place of the looked-up caption, but Code still
            // returns the raw code value.
            Variant returnValue = this.HasCaptionOverride ? new Variant(this.captionOverride) : this.CaptionValue;

            switch (memberCaption.CaptionType)
            {
                case CaptionType.Code:
                    returnValue = this.codeValue;
                    break;
                case CaptionType.CodeAndCaption:
                    // For example code "A1", separator " - " and caption "North" give "A1 -
                    // North".
                    returnValue = new Variant(string.Concat((object)this.codeValue, (object)memberCaption.CaptionAndDescriptionSeparator, (object)returnValue));
                    break;
                case CaptionType.Caption:
                    break;
                default:
                    // Any caption type other than these three throws, so adding a new type needs a
                    // case here.
                    throw new NotImplementedException(memberCaption.CaptionType.ToString());
            }

            return returnValue;
        }

        /// <summary>
        /// Gets or sets the caption that was looked up.
        /// </summary>
        public Variant CaptionValue
        {
            get; set;
        }

        /// <summary>
        /// Copies all the properties from one <see cref="MetadataLookupAttributeMember"/> to the current one.
        /// </summary>
        /// <param name="other">The one to copy from.</param>
        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            // The cast throws if other is a different member type; the base copy runs first so its
            // fields are not lost.
            MetadataLookupAttributeMember castOther = (MetadataLookupAttributeMember)other;
            this.CaptionValue = castOther.CaptionValue;
        }

        /// <summary>
        /// Clones the current <see cref="MetadataLookupAttributeMember" />.
        /// </summary>
        /// <returns>A new instance of this class.</returns>
        public override object Clone()
        {
            MetadataLookupAttributeMember clone = (MetadataLookupAttributeMember)base.Clone();

            // The looked-up caption is not handled by the base clone, so it is copied here.
            clone.CaptionValue = this.CaptionValue;

            return clone;
        }
    }
}
