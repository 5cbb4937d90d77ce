/*
 * Holds the subtotal levels and grand-total members for a report's down and across axes. Each axis
 * has a list of levels and an all-member, and each is kept in step with the report's axis
 * dimensions. UpdateLevels drops levels whose dimension left the axis, renumbers depths and points
 * the all-member at the axis's first dimension. After deserialization, ResetNonPersistables moves
 * data from the obsolete Levels and AllMember properties onto the down axis. It then gives every
 * level and all-member a bold-by-default format and runs UpdateLevels against the report.
 * UpdateQuasaRiaCreatedDimensions rebinds levels to freshly created dimension objects, matching
 * them by Id or unique name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IO = System.IO;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [DebuggerDisplay("Subtotal Hierarchy: UniqueName = {UniqueName}")]
    public class SubtotalHierarchy : Hierarchy
    {
        /// <summary>
        /// Kept only so older serialized data can load; ResetNonPersistables moves its contents
        /// into downAxisLevels and sets it to null.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use DownAxisLevels instead")]
        public IEnumerable<Level> Levels { get; set; } = new List<Level>();
        [JsonProperty]
        private List<Level> downAxisLevels = new List<Level>();
        [JsonProperty]
        private List<Level> acrossAxisLevels = new List<Level>();
        [JsonProperty]
        private Members.Hierarchies.AllMember downAxisAllMember;
        [JsonProperty]
        private Members.Hierarchies.AllMember acrossAxisAllMember;
        /// <summary>
        /// Empty means neither axis has a visible all-member or any level, visible or not.
        /// </summary>
        public bool IsEmpty => this.IsDownEmpty && this.IsAcrossEmpty;

        public bool IsDownEmpty => !this.DownAxisAllMember.Visible && !this.DownAxisLevels.Any();

        public bool IsAcrossEmpty => !this.AcrossAxisAllMember.Visible && !this.AcrossAxisLevels.Any();

        public IEnumerable<Level> DownAxisLevels
        {
            // Sorted by depth on each read; the setter copies the given sequence into a new list
            // and rejects null.
            get => this.downAxisLevels.OrderBy(l => l.Depth);
            set
            {
                Contract.RequiresNotNull(value, nameof(value));

                this.downAxisLevels = new List<Level>(value);
            }
        }

        public IEnumerable<Level> AcrossAxisLevels
        {
            get => this.acrossAxisLevels.OrderBy(l => l.Depth);
            set
            {
                Contract.RequiresNotNull(value, nameof(value));

                this.acrossAxisLevels = new List<Level>(value);
            }
        }

        public Members.Hierarchies.AllMember DownAxisAllMember => this.downAxisAllMember;

        public Members.Hierarchies.AllMember AcrossAxisAllMember => this.acrossAxisAllMember;

        /// <summary>
        /// Old serialized grand-total member; ResetNonPersistables moves it to downAxisAllMember.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use DownAxisAllMember instead")]
        public Members.Hierarchies.AllMember AllMember { get; private set; }
        /// <summary>
        /// True when any across level is visible or the across all-member is visible; hidden levels
        /// do not count here, unlike in IsAcrossEmpty.
        /// </summary>
        public bool HasAcrossTotals => this.AcrossAxisLevels.Any(l => l.Visible) || this.AcrossAxisAllMember.Visible;

        public bool HasDownTotals => this.DownAxisLevels.Any(l => l.Visible) || this.DownAxisAllMember.Visible;

        /// <summary>
        /// Collects the dimension of the down all-member, if visible, and of each visible down
        /// level, then drops nulls, since the all-member's dimension is null while its axis has
        /// none.
        /// </summary>
        public IEnumerable<Dimension> VisibleDownDimensions
        {
            get
            {
                UniqueList<Dimension> visibleDimensions = new UniqueList<Dimension>();

                if(this.downAxisAllMember.Visible)
                {
                    visibleDimensions.Add(this.downAxisAllMember.Dimension);
                }

                foreach(Level level in this.downAxisLevels.Where(l => l.Visible))
                {
                    visibleDimensions.Add(level.Dimension);
                }

                return visibleDimensions.Where(d => d != null);
            }
        }

        public SubtotalHierarchy()
        {
            this.UniqueName = "Subtotals";

            GrandTotalRowFormat grandTotalRowFormat = new GrandTotalRowFormat();
            this.SetBold(grandTotalRowFormat.FormatStyle);

            // The down all-member is the grand-total row, drawn with a bold grand-total row
            // format.
            this.downAxisAllMember = new Members.Hierarchies.AllMember()
            {
                Caption = "Grand Total",
                Format = grandTotalRowFormat,
                Depth = 0
            };

            // The across all-member starts hidden, and its caption is a format string with a {0}
            // placeholder.
            this.acrossAxisAllMember = new Members.Hierarchies.AllMember()
            {
                Visible = false,
                Caption = "All {0}",
                Depth = 0
            };

            // The column format is placed by a tuple holding the across all-member itself, so it
            // applies to that member's column.
            ColumnFormat globalSubtotalsColumnFormat = new ColumnFormat()
            {
                PlacementTuple = new OlapTuple
                {
                    this.acrossAxisAllMember
                }
            };

            this.SetBold(globalSubtotalsColumnFormat.DefaultFormat.FormatStyle);
            this.acrossAxisAllMember.Format = globalSubtotalsColumnFormat;

            // Subtotal rows cannot be expanded or collapsed.
            this.expandCollapseEnabled = false;
        }

        public override object Clone()
        {
            SubtotalHierarchy result = (SubtotalHierarchy)base.Clone();

            // Levels and all-members are cloned one by one so the copy can change them without
            // touching the source.
            result.downAxisLevels = new List<Level>(this.downAxisLevels.Select(l => l.Clone()).Cast<Level>());
            result.acrossAxisLevels = new List<Level>(this.acrossAxisLevels.Select(l => l.Clone()).Cast<Level>());

            result.downAxisAllMember = (Members.Hierarchies.AllMember)this.downAxisAllMember?.Clone();
            result.acrossAxisAllMember = (Members.Hierarchies.AllMember)this.acrossAxisAllMember?.Clone();

            return result;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool result = true;

            OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;

            // When this was serialized from 12.4, some changes had been made to pure axis vs. non-pure axis.
            // The serialized properties <tt>Levels</tt> and <tt>AllMember</tt> were not updated in those changes.
            // This puts the data in the right place after deserialization.
            if (this.Levels?.Any() == true)
            {
                // Old data only ever described the down axis, so it replaces the down levels
                // outright.
                downAxisLevels = new List<Level>(this.Levels);
                this.Levels = null;
            }

            if (this.AllMember != null)
            {
                downAxisAllMember = AllMember;
                this.AllMember = null;
            }

            // this cast could be avoided if I had a conversion to another generic constraint (if generic classes could
            // be used as generic parameters with another parameter's constraints)
            this.ResetLevelsNonPersistables<SubtotalRowFormat>(this.downAxisLevels, olapArgs);
            // Down levels lacking a format get a SubtotalRowFormat and across levels a
            // ColumnFormat; levels that fail their own reset are dropped.
            this.ResetLevelsNonPersistables<ColumnFormat>(this.acrossAxisLevels, olapArgs);

            // Runs after the level reset so levels whose dimension is no longer on the report's
            // axis are removed and depths and all-member dimensions are recomputed.
            this.UpdateLevels(olapArgs.Report.DownAxis.Dimensions, olapArgs.Report.AcrossAxis.Dimensions);

            // ensure we have the right dims
            if (this.downAxisAllMember.Dimension != null)
            {
                // Swaps the stored dimension for the one the reset arguments resolve for it.
                this.downAxisAllMember.Dimension = olapArgs.GetDimension(this.downAxisAllMember.Dimension);
            }

            if (this.acrossAxisAllMember.Dimension != null)
            {
                this.acrossAxisAllMember.Dimension = olapArgs.GetDimension(this.acrossAxisAllMember.Dimension);
            }

            // Makes sure each all-member has a format of the expected type, since an old or
            // missing format would be null after the cast; a new format replaces it.
            GrandTotalRowFormat grandTotalRowFormat = this.downAxisAllMember.Format as GrandTotalRowFormat;
            if (grandTotalRowFormat == null)
            {
                grandTotalRowFormat = new GrandTotalRowFormat();
                this.downAxisAllMember.Format = grandTotalRowFormat;
            }

            this.SetBold(grandTotalRowFormat.FormatStyle);

            ColumnFormat globalSubtotalsColumnFormat = this.acrossAxisAllMember.Format as ColumnFormat;
            if (globalSubtotalsColumnFormat == null)
            {
                globalSubtotalsColumnFormat = new ColumnFormat();
                this.acrossAxisAllMember.Format = globalSubtotalsColumnFormat;
            }

            this.SetBold(globalSubtotalsColumnFormat.DefaultFormat.FormatStyle);

            return result;
        }

        /// <summary>
        /// Only a font style of Inherit becomes Bold, so running this on every reset keeps styles set
        /// on purpose.
        /// </summary>
        private void SetBold(FormatStyle formatStyle)
        {
            // FontStyle Inherit is the only value changed, so an explicit font style stays as it
            // was.
            if(formatStyle.Font.FontStyle == FontStyle.Inherit)
            {
                formatStyle.Font.FontStyle = FontStyle.Bold;
            }
        }

        private void ResetLevelsNonPersistables<T>(List<Level> levels, OlapResetNonPersistablesEventArgs args)
            where T : Format
        {
            // Loops over a copy so levels can be removed from the real list inside the loop.
            foreach (Level level in new List<Level>(levels))
            {
                // Activator builds the format type chosen by the caller, which needs a public
                // parameterless constructor.
                if (level.Format == null)
                {
                    level.Format = Activator.CreateInstance<T>();
                }

                if (level.Format is ColumnFormat columnFormat)
                {
                    this.SetBold(columnFormat.DefaultFormat.FormatStyle);
                }

                if (level.Format is SingleFormatStyleRowFormat singleFormatStyleRowFormat)
                {
                    this.SetBold(singleFormatStyleRowFormat.FormatStyle);
                }

                // A level that reports false from its own reset is removed.
                if (!level.ResetNonPersistables(args))
                {
                    levels.Remove(level);
                }
            }
        }

        /// <summary>
        /// Searches down levels, the down all-member, across levels, then the across all-member,
        /// and returns the first non-null dimension, or null if none has one.
        /// </summary>
        public override Dimension GetDimension()
        {
            Dimension result = this.downAxisLevels.FirstOrDefault(d => d.Dimension != null)?.Dimension;
            if (result == null)
            {
                result = this.downAxisAllMember?.Dimension;
            }

            if (result == null)
            {
                result = this.acrossAxisLevels.FirstOrDefault(d => d.Dimension != null)?.Dimension;
            }

            if (result == null)
            {
                result = this.acrossAxisAllMember?.Dimension;
            }

            return result;
        }

        public override void SetCaptionOverride(string caption)
        {
            ////do nothing! the caption of this hierarchy is fixed.
        }

        /// <summary>
        /// Both axes are handled the same way: the down arguments go with the down levels and
        /// all-member, the across ones with the across pair.
        /// </summary>
        public void UpdateLevels(IEnumerable<Dimension> downAxisDimensions, IEnumerable<Dimension> acrossAxisDimensions)
        {
            Contract.RequiresNotNull(downAxisDimensions, nameof(downAxisDimensions));
            Contract.RequiresNotNull(acrossAxisDimensions, nameof(acrossAxisDimensions));

            this.UpdateLevels(this.downAxisAllMember, this.downAxisLevels, downAxisDimensions);
            this.UpdateLevels(this.acrossAxisAllMember, this.acrossAxisLevels, acrossAxisDimensions);
        }

        /// <summary>
        /// Returns true in every case; levels whose dimension cannot be found are dropped, not
        /// reported.
        /// </summary>
        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            bool result = true;

            this.UpdateQuasaRiaCreatedDimensionsInLevels(dimensions, this.downAxisLevels, this.downAxisAllMember);
            this.UpdateQuasaRiaCreatedDimensionsInLevels(dimensions, this.acrossAxisLevels, this.acrossAxisAllMember);

            return result;
        }



        private void UpdateLevels(Members.Hierarchies.AllMember allMember, List<Level> levelsInAxis, IEnumerable<Dimension> axisDimensions)
        {
            Contract.RequiresNotNull(axisDimensions, nameof(axisDimensions));

            // Walking from the end keeps the index valid as levels are removed.
            for (int i = levelsInAxis.Count - 1; i >= 0; i--)
            {
                Level level = levelsInAxis[i];
                if (!axisDimensions.Contains(level.Dimension))
                {
                    levelsInAxis.Remove(level);
                }
            }

            // Depths are computed after pruning, so every remaining level's dimension is on the
            // axis and the First lookup inside finds it.
            this.UpdateDepths(allMember, levelsInAxis, axisDimensions);
            this.UpdateAllMember(allMember, axisDimensions);
        }

        private void UpdateAllMember(Members.Hierarchies.AllMember allMember, IEnumerable<Dimension> axisDimensions)
        {
            // Points the all-member at the axis's first dimension; an empty axis gives null and
            // hides it, but a non-empty axis does not make it visible again.
            allMember.Dimension = axisDimensions.FirstOrDefault();
            if (allMember.Dimension == null)
            {
                allMember.Visible = false;
            }
        }

        /// <summary>
        /// The all-member gets depth 0, and each visible level gets the 1-based position of its
        /// dimension on the axis. For axis dimensions A, B, C, a visible level on C gets depth 3.
        /// Hidden levels keep their old depth.
        /// </summary>
        private void UpdateDepths(Members.Hierarchies.AllMember allMember, List<Level> levelsInAxis, IEnumerable<Dimension> axisDimensions)
        {
            int depth = 0;
            if (allMember != null)
            {
                allMember.Depth = depth;
                depth++;
            }

            var indexedAxisDimensions = axisDimensions.Select((d, i) => new { Dimension = d, Index = i + 1 });
            foreach (Level level in levelsInAxis)
            {
                if (level.Visible)
                {
                    level.Depth = indexedAxisDimensions.First(d => d.Dimension == level.Dimension).Index;
                    depth++;
                }
            }
        }

        private void ResetLevelsNonPersistables(List<Level> levels, OlapResetNonPersistablesEventArgs args)
        {
            foreach (Level level in new List<Level>(levels))
            {
                if (!level.ResetNonPersistables(args))
                {
                    levels.Remove(level);
                }
            }
        }

        private void UpdateQuasaRiaCreatedDimensionsInLevels<T>(IEnumerable<T> dimensions, List<Level> existingLevelsInAxis, Members.Hierarchies.AllMember allMember)
                where T : IQuasaRiaCreatedDimension
        {
            // build level list to replace old level list
            // Note: replacing is not trivial because I would need to preserve
            //       the reference (using Contains() and ordering of existingLevelsInAxis)
            //       between the levels and the property dictionaries
            List<Level> newLevelList = new List<Level>();
            foreach (Level level in existingLevelsInAxis)
            {
                // Levels whose dimension is not an IQuasaRiaCreatedDimension are kept as they are.
                IQuasaRiaCreatedDimension levelDimension = level.Dimension as IQuasaRiaCreatedDimension;
                if (levelDimension == null)
                {
                    newLevelList.Add(level);
                    continue;
                }

                // Attempt to find the correct dimension. Preference is given to finding a match by Id, but if that does not 
                // succeed due to some weird occurrence where properties became separated from their dimensions.
                T quasaRiaDimension = dimensions.FirstOrDefault(d => d.Id == levelDimension.Id);
                // Falls back to the unique name when no dimension has the same Id.
                if(quasaRiaDimension == null)
                {
                    quasaRiaDimension = dimensions.FirstOrDefault(d => d.UniqueName == levelDimension.UniqueName);
                }

                if (quasaRiaDimension != null)
                {
                    // The level keeps its identity and only its dimension is replaced, which
                    // preserves references to the level object.
                    level.Dimension = quasaRiaDimension as Dimension;
                    newLevelList.Add(level);
                }
                else
                {
                    //the old dimension has BEEN LOST FOREVER. It no longer exists and will cause us problems. RIP old dimension
                }
            }

            // the axis level list needs to only have the valid levels so that the olap client does not crash
            existingLevelsInAxis.Clear();
            // The list is cleared and refilled in place rather than replaced, so the field still
            // holds the same list object.
            existingLevelsInAxis.AddRange(newLevelList);

            if(allMember.Dimension != null)
            {
                // The all-member is matched only by unique name, not by Id, and keeps its old
                // dimension if nothing matches.
                T quasaRiaDimension = dimensions.FirstOrDefault(d => d.UniqueName == allMember.Dimension.UniqueName);
                if(quasaRiaDimension != null)
                {
                    allMember.Dimension = quasaRiaDimension as Dimension;
                }
            }
        }
    }
}
