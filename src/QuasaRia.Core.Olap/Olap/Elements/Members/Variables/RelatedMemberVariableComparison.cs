/*
 * Chooses effective-member, exact or combined comparison; EffectiveMember is zero, the enum's
 * default.
 */
namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    public enum RelatedMemberVariableComparison
    {
        EffectiveMember = 0,
        Exact,
        Both
    }
}
