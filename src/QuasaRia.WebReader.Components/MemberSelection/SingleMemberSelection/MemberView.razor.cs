/*
 * Renders one member as a single text combining its code value and its evaluated caption, skipping
 * the caption when it would add nothing.
 */
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap.Captions;
using Microsoft.AspNetCore.Components;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.Components.MemberSelection.SingleMemberSelection
{
    /// <summary>
    /// displays a member as its code value and caption.
    /// </summary>
    public partial class MemberView : QuasaRiaServicesComponentBase
    {
        [Parameter]
        [EditorRequired]
        public Member Member { get; set; } = null!;

        /// <summary>
        /// Shows only the code when the caption is empty or equal to the code. For example, code
        /// "01" with caption "01" or "" gives "01". Code "01" with caption "North" gives "01", then
        /// the separator, then "North".
        /// </summary>
        private string DisplayValue()
        {
            var memberCaption = this.Member.EvaluateMemberCaption().GetValueAsString();
            var memberCodeValue = this.Member.CodeValue.GetValueAsString();

            return memberCodeValue == memberCaption || string.IsNullOrEmpty(memberCaption)
                ? memberCodeValue
                : $"{memberCodeValue}{MemberCaption.CodeAndCaption.CaptionAndDescriptionSeparator}{memberCaption}";
        }
    }
}
