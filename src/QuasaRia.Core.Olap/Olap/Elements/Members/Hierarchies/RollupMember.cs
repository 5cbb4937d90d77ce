/*
 * Defines subtotal members, which sit beside a related member or a grand total. The caption is a
 * format string taken from the level caption or from the grand total's caption, and {0} is filled
 * with the related member's caption. The unique name is the related member's name plus a subtotal
 * marker under the same dimension, and IsRollupMember tests names for that marker. Level is not
 * serialized. After loading, ResetNonPersistables restores Level, or re-binds a grand total, from
 * the report's subtotal hierarchy. RowRollupMember is the concrete row-axis form and adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Reports.Serialization;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Plugins;

namespace QuasaRia.Core.Olap.Elements.Members.Hierarchies
{
    #region RollupMember

    [JsonObject(MemberSerialization.OptIn)]
    public abstract class RollupMember : Member
    {
        /// <summary>
        /// Appended to the related member's name; IsRollupMember looks for it in unique names.
        /// </summary>
        public const string UniqueNameSubtotalIndicator = "|Subtotal";
        public const string WildCardSubtotalIndicator = "<Asterisk>";

        [JsonProperty]
        public Member RelatedMember { get; private set; }

        [JsonProperty]
        public string CaptionFormatString { get; private set; }

        /// <summary>
        /// Not serialized; ResetNonPersistables restores it from the subtotal hierarchy.
        /// </summary>
        public Level Level { get; private set; }

        /// <summary>
        /// True when the computed unique name contains the wildcard marker.
        /// </summary>
        public bool IsWildcardSubtotal;

        public override bool CanOverrideCaptionInMemberCaptionsScreen
        {
            get
            {
                return false;
            }
        }

        public RollupMember(Member relatedMember, Level level)
        {
            Contract.RequiresNotNull(relatedMember, nameof(relatedMember));
            RelatedMember = relatedMember;
            // The caption format comes from the level caption; depth and visibility also come from
            // the level.
            SetCaption(level);

            string nameString = string.Format("{0}{1}", NameUtils.ToName(relatedMember.UniqueName), UniqueNameSubtotalIndicator);
            string uniqueName = relatedMember.Dimension.CreateChildUniqueName(nameString);

            Level = level;
            Depth = level.Depth;
            UniqueName = uniqueName;
            Dimension = relatedMember.Dimension;
            CodeValue = new Variant(nameString);
            IsWildcardSubtotal = uniqueName.Contains(WildCardSubtotalIndicator);
            Visible = Level.Visible;
        }

        public RollupMember(AllMember relatedAllMember)
        {
            Contract.RequiresNotNull(relatedAllMember, nameof(relatedAllMember));
            RelatedMember = relatedAllMember;
            SetCaption(relatedAllMember);

            // Grand-total rollups reuse the grand total's name and code, and copy its depth and
            // visibility.
            string uniqueName = relatedAllMember.Dimension.CreateChildUniqueName(AllMember.MemberName);
            Depth = relatedAllMember.Depth;
            UniqueName = uniqueName;
            Dimension = relatedAllMember.Dimension;
            CodeValue = new Variant(AllMember.MemberName);
            Visible = relatedAllMember.Visible;
        }

        public RollupMember() { }

        /// <summary>
        /// Stores the grand total's evaluated caption and returns true only when it differs from
        /// the current one.
        /// </summary>
        public bool SetCaption(AllMember relatedAllMember)
        {
            Contract.RequiresNotNull(relatedAllMember, nameof(relatedAllMember));
            bool newValue = false;
            string rawName = relatedAllMember.EvaluateMemberCaption().ToString();
            if (CaptionFormatString != rawName)
            {
                CaptionFormatString = rawName;
                newValue = true;
            }
            return newValue;
        }

        /// <summary>
        /// Same as the overload above, but takes the level caption.
        /// </summary>
        public bool SetCaption(Level level)
        {
            Contract.RequiresNotNull(level, nameof(level));
            bool newValue = false;
            if (CaptionFormatString != level.Caption)
            {
                CaptionFormatString = level.Caption;
                newValue = true;
            }
            return newValue;
        }

        public static bool IsRollupMember(string uniqueName)
        {
            Contract.RequiresNotNullOrEmpty(uniqueName, nameof(uniqueName));
            return uniqueName.Contains(UniqueNameSubtotalIndicator);
        }

        #region Implement ICloneable

        public override object Clone()
        {
            RollupMember clone = (RollupMember)base.Clone();
            // The related member is cloned so that the clone and the original do not share it.
            clone.RelatedMember = (Member)RelatedMember.Clone();
            return clone;
        }

        #endregion

        #region Implement OlapElement

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            RollupMember m = (RollupMember)other;
            // Unlike Clone, the related member and level are shared by reference.
            RelatedMember = m.RelatedMember;
            CaptionFormatString = m.CaptionFormatString;
            Level = m.Level;
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            Variant caption = default(Variant);
            // For example, level caption "Total {0}" and related caption "East" give "Total East".
            // Null and empty-string members with a blank caption use their code value instead. A
            // format without {0} is returned as written.
            if (CaptionFormatString?.Contains("{0}") == true)
            {
                string str = RelatedMember.EvaluateMemberCaption(memberCaption).ToString();
                if (string.IsNullOrWhiteSpace(str))
                {
                    if (RelatedMember is NullMember || RelatedMember is EmptyStringMember)
                    {
                        str = RelatedMember.CodeValue.ToString();
                    }
                }
                caption = new Variant(string.Format(CaptionFormatString, str));
            }
            else
            {
                caption = new Variant(CaptionFormatString);
            }
            return caption;
        }

        public override void SetCaptionOverride(string caption)
        {
            throw new InvalidOperationException("Set the calculated member caption via the Hierarchies view.");
        }

        public override IEnumerable<Member> StorageMembers()
        {
            UniqueList<Member> outMembers = new UniqueList<Member>();

            if (RelatedMember is AllMember)
                outMembers.Add(this);

            else
            {
                // Each storage member of the related member gets its own row rollup at the same
                // level.
                foreach (var baseMember in RelatedMember.StorageMembers())
                {
                    RowRollupMember newMember = new RowRollupMember(baseMember, Level);
                    outMembers.Add(newMember);
                }
            }

            return outMembers;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool isReset = base.ResetNonPersistables(args);

            // Level is rebuilt only when the base reset succeeded. A missing plugin, hierarchy or
            // level adds an error and returns false.
            if (isReset)
            {
                // recreate related member and level
                OlapResetNonPersistablesEventArgs olapEventArgs = (OlapResetNonPersistablesEventArgs)args;
                var hierarchiesPlugin = olapEventArgs.Report.PluginManager.GetIfExists<HierarchiesPlugin>();
                if (hierarchiesPlugin == null)
                {
                    olapEventArgs.AddValidationMessage($"The hierarchy plugin could not be found.  Cannot use rollup member {UniqueName}", ValidationLevel.Error);
                    isReset = false;
                }
                else
                {
                    // get hierarchy
                    var hierarchy = hierarchiesPlugin.SubtotalsHierarchy;
                    if (hierarchy == null)
                    {
                        olapEventArgs.AddValidationMessage($"No subtotal hierarchy is defined.  Cannot use rollup member {UniqueName}", ValidationLevel.Error);
                        isReset = false;
                    }
                    else if (RelatedMember == hierarchy.DownAxisAllMember)
                    {
                        // Re-points RelatedMember to the hierarchy's grand-total instance that
                        // compared equal.
                        RelatedMember = hierarchy.DownAxisAllMember;
                    }

                    else if (RelatedMember == hierarchy.AcrossAxisAllMember)
                    {
                        RelatedMember = hierarchy.AcrossAxisAllMember;
                    }

                    else
                    {
                        // Down-axis levels come first in the union, so a dimension on both axes
                        // takes its down-axis level.
                        Level level = hierarchy.DownAxisLevels.Union(hierarchy.AcrossAxisLevels).FirstOrDefault(l => l.Dimension == RelatedMember.Dimension);
                        if (level == null)
                        {
                            olapEventArgs.AddValidationMessage($"Cannot find the level in the hierarchy for rollup member {UniqueName}", ValidationLevel.Error);
                            isReset = false;
                        }
                        else
                        {
                            Level = level;
                        }
                    }
                }
            }

            return isReset;
        }
        #endregion
    }

    #endregion

    #region RowRollupMember

    [JsonObject(MemberSerialization.OptIn)]
    public class RowRollupMember : RollupMember
    {
        public RowRollupMember(Member relatedMember, Level level) : base(relatedMember, level)
        {
        }

        public RowRollupMember(AllMember relatedAllMember) : base(relatedAllMember)
        {
        }

        public RowRollupMember() { }
    }

    #endregion
}
