/*
 * Picks the value shown in a named column for a member and returns it as a Variant. The column
 * name is tested against fixed names in order, and the first match wins. If nothing matches and
 * the member is a DimensionMember, the name is used as an attribute name. A few columns read the
 * member's runtime type, and one holds the whole member serialized.
 */
using System;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Helpers.UI;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Repository;
using Humanizer;

namespace QuasaRia.Core.Helpers.UI
{
    /// <summary>
    /// Performs the logic to determine a column value from a member.
    /// </summary>
    public static class MemberPropertyValueCalculator
    {
        #region Constants

        public const string MemberTypeColumn = "Member Type";
        public const string MemberJsonColumn = "MemberJson";

        #endregion

        #region Public Methods

        public static Variant CalculatePropertyValue(string columnName, Member member, bool isChecked = false)
        {
            // This empty-string Variant is returned for unknown columns on non-dimension members
            // and for Caption when none of the caption branches applies.
            Variant cell = new Variant(string.Empty);

            if (columnName == "Code")
            {
                IVariableMember variableMember = member as IVariableMember;
                // Variable members show their Name in the Code column instead of CodeValue.
                cell = variableMember != null ? new Variant(variableMember.Name) : member.CodeValue;
            }
            else if (columnName == "Caption")
            {
                DimensionMember dimensionMember = member as DimensionMember;
                // DimensionMember is tested first, so its caption always comes from CaptionMember,
                // even if it also implements IHasCaption.
                if (dimensionMember != null)
                {
                    // Get the caption value from the caption attribute member.
                    cell = dimensionMember.CaptionMember.CodeValue;
                }
                else if (member is IHasCaption)
                {
                    cell = new Variant(((IHasCaption)member).Caption);
                }
                else if (member.HasCaptionOverride && member is AttributeMember)
                {
                    cell = member.EvaluateMemberCaption();
                }                
                else if (member is MetadataLookupAttributeMember)
                {
                    // MetadataLookupAttributeMember is evaluated whether or not HasCaptionOverride
                    // is set, unless an earlier branch already matched. The AttributeMember and
                    // CalculatedDimensionMember branches need the override.
                    cell = member.EvaluateMemberCaption();
                }
                else if (member.HasCaptionOverride && member is CalculatedDimensionMember)
                {
                    cell = member.EvaluateMemberCaption();
                }
            }
            else if (columnName == "Measure Group")
            {
                MeasureMember measureMember = member as MeasureMember;
                cell = measureMember != null ? new Variant(measureMember.MeasureGroupName) : new Variant(string.Empty);
            }
            else if (columnName == MemberTypeColumn)
            {
                // Humanizer splits the type name into title-case words, so a type named
                // MeasureMember shows as "Measure Member".
                cell = new Variant(member.GetType().Name.Humanize(LetterCasing.Title));
            }
            else if (columnName == MemberJsonColumn)
            {
                // The cell holds the member's JSON wrapped in Base64, which
                // Base64JsonConvert.Deserialize can turn back into an object.
                cell = new Variant(Base64JsonConvert.SerializeObject(member));
            }
            else if (columnName == "IsChecked")
            {
                cell = new Variant(isChecked);
            }
            else if (member is DimensionMember)
            {
                DimensionMember dimensionMember = (DimensionMember)member;
                // Any other column name is read as an attribute name. A null result leaves the
                // empty default.
                AttributeMember attributeMember = dimensionMember.AttributeValue(columnName);

                if (attributeMember != null)
                {
                    cell = attributeMember.CodeValue;
                }
            }

            return cell;
        }

        #endregion
    }
}
