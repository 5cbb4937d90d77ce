/*
 * Serves variable values from SQL parameter members, with a default member and optional multiple
 * selection. The caption has a serialized value and a runtime override that is not serialized.
 * Creating non-database members always throws.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class SqlVariableDimension : VariableDimension
    {
        [JsonProperty]
        public bool AllowMultipleSelectedValues { get; set; }

        [JsonProperty]
        private string caption;
        /// <summary>
        /// Not serialized; while it is non-null it replaces the stored caption.
        /// </summary>
        private string captionOverride;

        public override string Caption
        {
            get
            {
                return captionOverride ?? caption;
            }
            set
            {
                // Both the base caption and the serialized field get the value, but a set override
                // still wins on reads.
                base.Caption = value;
                caption = value;
            }
        }

        public VariableMember DefaultMember
        {
            // Returns the first member flagged IsDefault, or null; a member of another type
            // reached before a match makes the cast throw.
            get => Members.Cast<SqlParameterVariableMember>().FirstOrDefault(m => m.IsDefault);
        }

        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            throw new NotImplementedException();
        }

        public override void SetCaptionOverride(string caption)
        {
            // Passing null removes the override and restores the stored caption.
            this.captionOverride = caption;
        }
    }
}
