/*
 * A subtotal member for the column axis. It records which value-column tuples feed its total, in
 * addition to the base rollup's related member and level. When split for storage or selection, it
 * builds one column rollup per underlying member of the related member, each carrying the same
 * tuples. A rollup of a grand total is kept as itself.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Reports.Serialization;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Elements.Members.Hierarchies
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ColumnRollupMember : RollupMember
    {
        /// <summary>
        /// Serialized tuples whose values are included in this subtotal; reset together with the
        /// member after loading.
        /// </summary>
        [JsonProperty]
        List<OlapTuple> columnsIncludedInTotal = new List<OlapTuple>();

        public IEnumerable<TypedOlapTuple<Member>> ColumnsIncludedInTotal
        {
            get
            {
                // Each call re-projects the tuples, keeping only their Member elements.
                return columnsIncludedInTotal.Select(t => new TypedOlapTuple<Member>(t.OfType<Member>()));
            }
        }

        public ColumnRollupMember(Member relatedMember, Level level, IEnumerable<OlapTuple> valueColumnsInSubtotal)
            : base(relatedMember, level)
        {
            // For example, a related member named "East" gives code "East|Subtotal", and the
            // unique name is built under the related member's dimension.
            string nameString = string.Format("{0}{1}", NameUtils.ToName(relatedMember.UniqueName), UniqueNameSubtotalIndicator);
            string uniqueName = relatedMember.Dimension.CreateChildUniqueName(nameString);
            UniqueName = uniqueName;
            CodeValue = new Variant(nameString);
            columnsIncludedInTotal.AddRange(valueColumnsInSubtotal);
        }

        public ColumnRollupMember(AllMember relatedAllMember, IEnumerable<OlapTuple> valueColumnsInSubtotal) : base(relatedAllMember)
        {
            columnsIncludedInTotal.AddRange(valueColumnsInSubtotal);
        }

        public ColumnRollupMember() { }

        #region Implement ICloneable

        public override object Clone()
        {
            return (ColumnRollupMember)base.Clone();
        }

        #endregion

        #region Implement OlapElement

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            ColumnRollupMember m = (ColumnRollupMember)other;
            // Assigns the other member's list itself, so both members then hold the same list
            // object.
            columnsIncludedInTotal = m.columnsIncludedInTotal;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool isReset = base.ResetNonPersistables(args);
            OlapResetNonPersistablesEventArgs olapEventArgs = (OlapResetNonPersistablesEventArgs)args;
            // Every tuple is reset whatever the base result, but only the base result is returned.
            foreach (var column in columnsIncludedInTotal)
            {
                column.ResetNonPersistables(olapEventArgs, false, null);
            }

            return isReset;
        }

        public override IEnumerable<Member> StorageMembers()
        {
            UniqueList<Member> outMembers = new UniqueList<Member>();

            // Grand-total rollups are already at storage level, so they are returned as they are.
            if (RelatedMember is AllMember)
                outMembers.Add(this);

            else
            {
                foreach (var baseMember in RelatedMember.StorageMembers())
                {
                    // Overrides the base split, which would produce row rollups, so that column
                    // subtotals keep their included columns.
                    ColumnRollupMember newMember = new ColumnRollupMember(baseMember, Level,
                        columnsIncludedInTotal);
                    outMembers.Add(newMember);
                }
            }

            return outMembers;
        }

        public override Member SelectionMember()
        {
            Member selectionMember = null;

            if (RelatedMember is AllMember)
                selectionMember = this;

            else
            {
                var baseMember = RelatedMember.SelectionMember();
                // Built from the related member's selection member, with the same level and
                // included columns.
                selectionMember = new ColumnRollupMember(baseMember, Level, columnsIncludedInTotal);
            }

            return selectionMember;
        }

        #endregion
    }
}
