/*
 * Abstract member base that turns off caption overriding in the member captions screen.
 */
namespace QuasaRia.Core.Olap.Elements.Members.Scoped
{
    public abstract class ScopedMember : Member
    {
        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;
    }
}
