/*
 * Variable member with a serialized caption and default flag; a caption override, once set, takes
 * priority over the stored caption.
 */
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SqlParameterVariableMember : VariableMember, IHasCaption
    {
        [JsonProperty]
        private string caption;

        public string Caption 
        { 
            get => captionOverride ?? caption; 
            set => caption = value; 
        }

        [JsonProperty]
        public bool IsDefault { get; set; }

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

        /// <summary>
        /// The override is stored even though CanOverrideCaptionInMemberCaptionsScreen is false.
        /// </summary>
        public override void SetCaptionOverride(string caption)
        {
            captionOverride = caption;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            // Caption, override and IsDefault are copied only from another
            // SqlParameterVariableMember.
            if (other is SqlParameterVariableMember m)
            {
                captionOverride = m.captionOverride;
                caption = m.caption;
                IsDefault = m.IsDefault;
            }
        }
    }
}
