/*
 * A measure member carries its caption, source column, measure group, value type and aggregator as
 * plain properties. Captions are built from the code value and the Caption text. After loading,
 * ResetNonPersistables finds the live measure in its dimension and copies its state in. If the
 * measure is missing, it reports a warning and returns false.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Elements.Members.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MeasureMember : Member, IHasCaption
    {
        public string Caption { get; set; }
        public string ColumnName { get; set; }
        public string MeasureGroupName { get; set; }
        public string MeasureGroupCaption { get; set; }
        public VariantType VariantType { get; set; } = VariantType.Double;
        public SetFunction Aggregator { get; set; }

        #region Implement NamedOlapElement

        /// <summary>
        /// Code returns the code value. CodeAndCaption joins code, separator and caption, or
        /// returns the code alone when the caption is blank. Every other caption type returns the
        /// caption text.
        /// </summary>
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            Variant caption = default(Variant);
            switch (memberCaption.CaptionType)
            {
                case CaptionType.Code:
                    caption = codeValue;
                    break;
                case CaptionType.CodeAndCaption:
                    if (string.IsNullOrWhiteSpace(Caption))
                    {
                        caption = codeValue;
                    }
                    else
                    {
                        caption = new Variant(codeValue.GetValueAsString() + memberCaption.CaptionAndDescriptionSeparator + Caption);
                    }
                    break;
                default:
                    caption = new Variant(Caption);
                    break;
            }
            return caption;
        }

        /// <summary>
        /// The override simply replaces Caption.
        /// </summary>
        public override void SetCaptionOverride(string caption)
        {
            this.Caption = caption;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // The base result is kept; when the lookup succeeds the state is copied but the base
            // result is still returned unchanged.
            bool isReset = base.ResetNonPersistables(args);
            var olapEventArgs = (Reports.Serialization.OlapResetNonPersistablesEventArgs)args;
            var adhocArg = Dimension?.CanCreateNonDataSourceMemberByDefault() ?? false;
            var thisMember = olapEventArgs.GetMember(this, adhocArg);

            if (thisMember == null)
            {
                isReset = false;

                //Only a WARNING to allow user to load the report, an ERRROR will indicate the report corrupted and user cannot load.
                args.AddValidationMessage($"Cannot find member {NameUtils.RemoveSquareBrackets(UniqueName)} in dimension {(Dimension == null ? string.Empty : NameUtils.RemoveSquareBrackets(Dimension.UniqueName))}.", Validation.ValidationLevel.Warning);
            }
            else
            {
                CopyFrom(thisMember);
            }

            return isReset;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            // other must be a MeasureMember, or the cast throws. Only caption, group name, group
            // caption and value type are copied beyond the base state.
            var otherMember = (MeasureMember)other;
            Caption = otherMember.Caption;
            MeasureGroupName = otherMember.MeasureGroupName;
            MeasureGroupCaption = otherMember.MeasureGroupCaption;
            VariantType = otherMember.VariantType;
        }

        #endregion

        public override bool ContainsSearchText(string searchText)
        {
            bool contains = base.ContainsSearchText(searchText);

            // A non-blank Caption is searched case-insensitively when the base search fails.
            if (!contains && !string.IsNullOrWhiteSpace(Caption))
                contains = Caption.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase) >= 0;
            return contains;
        }
    }
}
