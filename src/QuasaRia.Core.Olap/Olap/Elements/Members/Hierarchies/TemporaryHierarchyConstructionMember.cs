/*
 * A member with no dimension whose unique name, code value and caption are all one fixed string;
 * caption overrides are ignored.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap.Captions;

namespace QuasaRia.Core.Olap.Elements.Members.Hierarchies
{
    public class TemporaryHierarchyConstructionMember : Member
    {
        #region Public Properties

        public const string MemberName = "Undefined";

        #endregion

        #region Construction

        public TemporaryHierarchyConstructionMember()
        {
            Dimension = null;
            UniqueName = "FC_TemporaryHierarchyConstructionMember";
            CodeValue = new Variant(UniqueName);
        }
        #endregion

        #region Implement Member

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            return new Variant(UniqueName);
        }

        public override void SetCaptionOverride(string caption)
        {
        }

        #endregion
    }
}
