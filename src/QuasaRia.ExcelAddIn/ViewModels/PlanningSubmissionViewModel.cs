using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels;
using VSTOContrib.Core.Extensions;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    /// <summary>
    /// View model representing a view of a submission analysis view. It compares members to find
    /// and classify them in a way to present in the UI.
    /// </summary>
    internal class PlanningSubmissionViewModel : QuasaRiaViewModel, IComparer<PlanningSubmissionCellViewModel>
    {
        /// <summary>
        /// Gets an observable collection representing the planning submission cells.
        /// </summary>
        public ObservableCollection<PlanningSubmissionCellViewModel> SubmissionCells { get; set; } = new ObservableCollection<PlanningSubmissionCellViewModel>();

        /// <summary>
        /// Gets a string indicating the common location.
        /// </summary>
        public string CommonLocation { get; private set; }

        /// <summary>
        /// Gets a boolean indicating whether there are any <see cref="PlanningSubmissionCellViewModel"/> with invalid values inside
        /// of <see cref="SubmissionCells"/>.
        /// </summary>
        public bool HasInvalidValueCells => SubmissionCells.Any(s => s.Category == PlanningSubmissionCellViewModel.SubmissionCategory.InvalidValues) == true;

        private bool showPreviewBeforeSubmission;

        /// <summary>
        /// Gets or sets a boolean whether we should show the preview before submission.
        /// </summary>
        public bool ShowPreviewBeforeSubmission
        {
            get
            {
                return showPreviewBeforeSubmission;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so bindings do not refresh for
                // nothing.
                if (showPreviewBeforeSubmission != value)
                {
                    showPreviewBeforeSubmission = value;
                    RaisePropertyChanged(nameof(ShowPreviewBeforeSubmission));
                }
            }
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        /// <param name="worksheet"> The <see cref="Worksheet"/> containing <paramref name="planningCells"/>. </param>
        /// <param name="report"> The <see cref="OlapReport"/> that created <paramref name="planningCells"/>. </param>
        /// <param name="rowOffset"> Integer describing the number of rows from A1 to the start location. </param>
        /// <param name="colOffset"> Integer describing the number of cols from A1 to the start location. </param>
        /// <param name="planningCells"> Collection of <see cref="PlanningCell"/>s that we want to diff in the view. </param>
        /// <param name="showPreviewBeforeSubmission"> Boolean indicating whether to show a confirmation window before submitting. </param>
        /// <param name="showZerosInRowTotals"> Boolean indicting whether zeros should be displayed in the view if all non-text cells are zero. </param>
        public void Initialize(ComObjectWrapper<Worksheet> worksheet, OlapReport report, int rowOffset, int colOffset, IEnumerable<PlanningCell> planningCells, bool showPreviewBeforeSubmission, bool showZerosInRowTotals)
        {
            var membersInCommon = FindMembersInCommon(planningCells);
            // CommonLocation stays null when no dimension shares one member across all cells.
            if (membersInCommon.Any() == true)
            {
                CommonLocation = "Common Location: " + membersInCommon.Select(m => $"{(m.Dimension.Caption ?? m.Dimension.Name)}: {m.CodeValue}").JoinNonNullOrWhitespace(", ");
            }

            var vms = BuildPlanningSubmissionCellViewModels(worksheet, report, rowOffset, colOffset, planningCells, membersInCommon, showZerosInRowTotals);

            // Orders the cells by category, then by row, then by column, so the pane groups cells
            // of the same kind and lists each group in reading order.
            vms.Sort(this);
            SubmissionCells.AddRange(vms);

            ShowPreviewBeforeSubmission = showPreviewBeforeSubmission;
        }

        /// <summary>
        /// Compares the objects in the order they appear in the submission pane. Compares first by <see cref="PlanningSubmissionCellViewModel.Category"/>,
        /// then sorts from the top down, then sorts left to right.
        /// </summary>
        /// <param name="a"> The first <see cref="PlanningSubmissionCellViewModel"/> to compare. </param>
        /// <param name="b"> The second <see cref="PlanningSubmissionCellViewModel"/> to compare. </param>
        /// <returns> Integer describing the comparison. </returns>
        public int Compare(PlanningSubmissionCellViewModel a, PlanningSubmissionCellViewModel b)
        {
            // Every cell is ordered by its category's enum order first. Inside a category, Y gives
            // the row and X breaks ties by column.
            if (a.Category == b.Category)
            {
                if (a.PlanningCell.Location.Y == b.PlanningCell.Location.Y)
                {
                    return a.PlanningCell.Location.X.CompareTo(b.PlanningCell.Location.X);
                }

                return a.PlanningCell.Location.Y.CompareTo(b.PlanningCell.Location.Y);
            }

            return a.Category.CompareTo(b.Category);
        }

        /// <summary>
        /// Finds the members in common.
        /// </summary>
        /// <param name="planningCells"> Collection of <see cref="PlanningCell"/>s. </param>
        /// <returns> Collection of <see cref="Member"/>s. </returns>
        private static HashSet<Member> FindMembersInCommon(IEnumerable<PlanningCell> planningCells)
        {
            // Starts from every member of the first cell's tuple. First() throws on an empty
            // sequence, so Initialize needs at least one planning cell.
            var membersInCommon = new HashSet<Member>(planningCells.First().Tuple.OfType<Member>());

            foreach (var p in planningCells)
            {
                // A member that is not already in the common set means this cell's tuple has a
                // different member for that dimension, so the whole dimension is no longer common.
                var dimsWithDifferentMembers = new HashSet<Core.Olap.Elements.Dimensions.Dimension>(p.Tuple.OfType<Member>().Where(m => !membersInCommon.Contains(m)).Select(m => m.Dimension));

                // Removes by dimension rather than by member. This drops the first cell's member
                // even when the other cell shows a different member of the same dimension.
                membersInCommon.RemoveWhere(m => dimsWithDifferentMembers.Contains(m.Dimension));
            }

            return membersInCommon;
        }

        /// <summary>
        /// Builds the underlying collection of <see cref="PlanningSubmissionCellViewModel"/>s from a list of <see cref="PlanningCell"/>s.
        /// The data provides the data for creating the <see cref="PlanningSubmissionCellViewModel"/>s. The new value will be taken
        /// from the <see cref="Range.Value2"/> of the cell, and the <see cref="Range"/> from the location in relation to the
        /// report. The <see cref="PlanningCell.ExpandedTuple"/> is expanded using <see cref="PlanningValidityHelper.ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(OlapReport, IEnumerable{PlanningCell})"/> if the tuple is <see langword="null"/>.
        /// The viewmodel is then initialized and added to the return collection.
        /// </summary>
        /// <param name="worksheet"> The <see cref="Worksheet"/> containing <paramref name="planningCells"/>. </param>
        /// <param name="report"> The <see cref="OlapReport"/> that created <paramref name="planningCells"/>. </param>
        /// <param name="rowOffset"> Integer describing the number of rows from A1 to the start location. </param>
        /// <param name="colOffset"> Integer describing the number of cols from A1 to the start location. </param>
        /// <param name="planningCells"> Collection of <see cref="PlanningCell"/>s that we want to diff in the view. </param>
        /// <param name="membersInCommon"> Hash set of <see cref="Member"/>s that are common. </param>
        /// <param name="showZerosInRowTotals"> Boolean indicting whether zeros should be displayed in the view if all non-text cells are zero. </param>
        /// <returns> Collection of <see cref="PlanningSubmissionCellViewModel"/>s to display. </returns>
        private List<PlanningSubmissionCellViewModel> BuildPlanningSubmissionCellViewModels(ComObjectWrapper<Worksheet> worksheet, OlapReport report, int rowOffset, int colOffset, IEnumerable<PlanningCell> planningCells, HashSet<Member> membersInCommon, bool showZerosInRowTotals)
        {
            var results = new List<PlanningSubmissionCellViewModel>();

            // Only the first cell is checked. The cells are treated as expanded together or not at
            // all, so a single null ExpandedTuple leads to expanding the whole set.
            if (planningCells.Any() == true && planningCells.First().ExpandedTuple == null)
            {
                PlanningValidityHelper.ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(report, planningCells);
            }

            using (var worksheetCells = worksheet.Resource.Cells.WithComCleanup())
            {
                foreach (var p in planningCells)
                {
                    // Planning locations are relative to the report, so the offsets move them to
                    // worksheet coordinates. The indexer on Cells is 1-based. The range is
                    // released when the using block ends.
                    using (var submittedRange = ((Range)worksheetCells.Resource[p.Location.Y + rowOffset, p.Location.X + colOffset]).WithComCleanup())
                    {
                        // Value2 holds a double for numbers, a string for text and null for an
                        // empty cell. An error cell holds something else, and that falls through
                        // to the invalid branch.
                        var excelValue = submittedRange.Resource.Value2;

                        if (excelValue is double excelValueNumeric)
                        {
                            // A cell counts as a total when any member of its expanded tuple is a
                            // calculated member owned by a hierarchy. ExpandedTuple has to be set
                            // by this point.
                            bool isTotalCell = p.ExpandedTuple.Any(m => (m as CalculatedMember)?.Owner.IsOwnedByHierarchy() == true);

                            // A total cell that was originally empty and only shows a zero because zeros are shown in row totals is skipped.
                            if (p.OriginalValue == null && showZerosInRowTotals && excelValueNumeric == 0 && isTotalCell)
                            {
                                continue;
                            }

                            // Rounds to three decimals, with midpoints away from zero. For
                            // example, 1.2345 becomes 1.235 and -1.2345 becomes -1.235. The cast
                            // to decimal throws OverflowException for doubles outside the decimal
                            // range.
                            p.NewValue = Math.Round((decimal)excelValueNumeric, 3, MidpointRounding.AwayFromZero);

                            // An unchanged value is left out of the list. NewValue has still been
                            // set on the planning cell.
                            if (p.OriginalValue != null && p.OriginalValue == p.NewValue)
                            {
                                continue;
                            }

                            // Both the new-value branch and the cleared branch add a cell with
                            // showCell set to true. For an empty cell, that requires an original
                            // value to exist.
                            results.Add(new PlanningSubmissionCellViewModel(p, membersInCommon, true, rowOffset, colOffset));
                        }
                        else if (string.IsNullOrEmpty(excelValue as string))
                        {
                            // The cell was deleted.
                            bool showCell = p.OriginalValue != null;

                            // NewValue is cleared even when the cell is skipped, so an empty cell
                            // never keeps an earlier numeric value.
                            p.NewValue = null;

                            if (!showCell)
                            {
                                continue;
                            }

                            results.Add(new PlanningSubmissionCellViewModel(p, membersInCommon, showCell, rowOffset, colOffset));
                        }
                        else
                        {
                            // The cell was invalid.
                            p.NewValue = null;

                            // The raw worksheet text is passed along so the invalid entry can be
                            // shown. Every non-numeric, non-empty value is listed, whatever the
                            // original value was.
                            results.Add(new PlanningSubmissionCellViewModel(p, membersInCommon, true, rowOffset, colOffset, excelValue.ToString()));
                        }
                    }
                }
            }

            return results;
        }
    }
}
