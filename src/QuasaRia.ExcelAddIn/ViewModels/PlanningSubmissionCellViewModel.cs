/*
 * Builds one row of the planning submission review from a PlanningCell. The row holds a category,
 * an address shifted by row and column offsets, formatted old and new values, and the cell's tuple
 * members minus those passed in as common to all cells. ToBeSubmitted marks the rows whose
 * category sends data.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    internal class PlanningSubmissionCellViewModel : QuasaRiaViewModel
    {
        public PlanningSubmissionCellViewModel(PlanningCell planningCell, IEnumerable<Member> membersInCommon, bool hasChanged, int rowOffset, int colOffset, string invalidValue = null)
        {
            PlanningCell = planningCell;
            // Category is chosen as follows. Unchanged cells are UnchangedValues. Changed cells
            // with a new value are ValuesToSubmit. Changed cells without a new value are
            // ValuesToClear, or InvalidValues when invalidValue is given. A changed cell that has
            // a new value and also an invalidValue is still ValuesToSubmit, though NewValue shows
            // the invalid text.
            Category = hasChanged ? planningCell.NewValue.HasValue ? SubmissionCategory.ValuesToSubmit : invalidValue == null ? SubmissionCategory.ValuesToClear : SubmissionCategory.InvalidValues : SubmissionCategory.UnchangedValues;
            CategoryDescription = Category.ToDescription();
            // Location.X is shifted by colOffset and Location.Y by rowOffset. For example,
            // Location (2,4) with colOffset 3 and rowOffset 5 gives Point(5,9).
            LocationAsExcel = ExcelCellReferenceConverter.ToExcelA1StyleReference(new Point(planningCell.Location.X + colOffset, planningCell.Location.Y + rowOffset));
            // An invalidValue takes precedence over the cell value. Otherwise the value is
            // formatted as "#,##0.00", so 1234.5 gives "1,234.50" under a culture using those
            // separators. A missing value gives an empty string.
            NewValue = invalidValue ?? (planningCell.NewValue.HasValue ? planningCell.NewValue.Value.ToString("#,##0.00") : string.Empty);
            OldValue = planningCell.OriginalValue.HasValue ? planningCell.OriginalValue.Value.ToString("#,##0.00") : string.Empty;
            // Except removes members found in membersInCommon and also drops repeated members.
            // Each remaining member is written as "Caption: CodeValue".
            LocationAsTuple = planningCell.Tuple.OfType<Member>().Except(membersInCommon).Select(m => $"{m.Dimension.Caption}: {m.CodeValue}").JoinNonNullOrWhitespace(", ");
        }

        public enum SubmissionCategory
        {
            [Description("Invalid Values")]
            InvalidValues,
            [Description("Values to Submit")]
            ValuesToSubmit,
            [Description("Values to Clear")]
            ValuesToClear,
            [Description("Unchanged Values")]
            UnchangedValues
        }

        public PlanningCell PlanningCell { get; private set; }

        public SubmissionCategory Category { get; private set; }

        public string CategoryDescription { get; private set; }

        public string LocationAsExcel { get; private set; }

        public string NewValue { get; private set; }

        public string OldValue { get; private set; }

        public string LocationAsTuple { get; private set; }

        public string MembersInCommon { get; set; }

        /// <summary>
        /// Rows to submit and rows to clear both send data; invalid and unchanged rows do not.
        /// </summary>
        public bool ToBeSubmitted => Category == SubmissionCategory.ValuesToSubmit || Category == SubmissionCategory.ValuesToClear;
    }
}
