/*
 * Carries a filter change in one report over to the reports linked to it in the same workbook, and
 * refreshes the linked-state text that each selection view model shows. Links come from the
 * workbook's LinkedFilterSets as identifiers that pair a worksheet with a dimension unique name,
 * and reports are matched to them by comparing worksheet COM objects. The public
 * UpdateLinkedFilters turns off Excel updates, passes each linked report to the private overload,
 * and turns updates back on in a finally block. The private overload picks the matching selection
 * view models and dispatches on the new selection's runtime type to a per-type helper, which
 * returns true when it applied the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using QuasaRia.Excel.AddIn.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.ViewModels.Selections.Variables;
using QuasaRia.Core.Extensions;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.Excel.AddIn.Helpers
{
    public static partial class LinkedFiltersHelper
    {
        public static void UpdateLinkedFilters(
            ExcelWorkbookViewModel excelWorkbookViewModel,
            ExcelReportViewModel originReportViewModel,
            ISelection newSelection)
        {
            // Identifiers for every filter linked to the changed selection of the origin report.
            IEnumerable<LinkedFilterIdentifier> linkedFilterIdentifiers =
                excelWorkbookViewModel.LinkedFilterSets.FindLinkedFiltersFor(
                    originReportViewModel,
                    newSelection);
            // Where is deferred, so this query is evaluated once for Any and again for the foreach
            // below.
            IEnumerable<ExcelReportViewModel> excelReportViewModels =
                excelWorkbookViewModel.Reports.Where(
                    ervm =>
                        linkedFilterIdentifiers.Any(
                            lfi => lfi.Worksheet == ervm.Worksheet.Resource));

            if (excelReportViewModels.Any())
            {
                // The Application reference is wrapped so that its COM object is released when the
                // using block ends.
                using (var excelApp = excelWorkbookViewModel.Workbook.Application.WithComCleanup())
                {
                    ExcelAppDisableUpdatesHelper.DisableExcelAppUpdates(excelApp);
                    try
                    {
                        foreach (ExcelReportViewModel linkedExcelReportViewModel in excelReportViewModels)
                        {
                            UpdateLinkedFilters(
                                linkedExcelReportViewModel,
                                linkedFilterIdentifiers,
                                newSelection);
                        }
                    }
                    finally
                    {
                        // Runs even when a linked update throws, such as the
                        // ArgumentOutOfRangeException for an unsupported selection type, so such
                        // an exception does not leave Excel with updates turned off.
                        ExcelAppDisableUpdatesHelper.EnableExcelAppUpdates(excelApp);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes IsLinked and LinkedFiltersInfo for every selection of every report in the
        /// workbook, and clears both when a selection has no links.
        /// </summary>
        public static void UpdateSelectionViewModelsLinkedFiltersInfo(
            ExcelWorkbookViewModel workbookViewModel)
        {
            foreach (ExcelReportViewModel reportViewModel in workbookViewModel.Reports)
            {
                foreach (SelectionViewModel selectionViewModel in reportViewModel.SelectionsViewModel.Selections)
                {
                    IEnumerable<LinkedFilterIdentifier> linkedFilterIdentifiers =
                        workbookViewModel.LinkedFilterSets.FindLinkedFiltersFor(
                            reportViewModel,
                            selectionViewModel.Selection);
                    if (linkedFilterIdentifiers.Any())
                    {
                        selectionViewModel.IsLinked = true;
                        var linkedFiltersInfo = new List<string>();
                        // This header is the first line, and each partner that resolves adds one
                        // more line. For example, "Filter is linked with:" is followed by "Region
                        // in Sheet2" for a Region dimension linked on Sheet2.
                        linkedFiltersInfo.Add("Filter is linked with:");
                        foreach (LinkedFilterIdentifier linkedFilterIdentifier in linkedFilterIdentifiers)
                        {
                            // An identifier whose worksheet has no report in the workbook adds no
                            // line.
                            ExcelReportViewModel matchingReportViewModel =
                                workbookViewModel.Reports.FirstOrDefault(
                                    ervm => linkedFilterIdentifier.Worksheet == ervm.Worksheet.Resource);
                            if (matchingReportViewModel != null)
                            {
                                // Only a selection over exactly one dimension with the
                                // identifier's unique name counts as the partner. If no partner
                                // resolves, IsLinked is still true and the text holds only the
                                // header.
                                SelectionViewModel matchingSelectionViewModel =
                                    matchingReportViewModel.SelectionsViewModel.Selections.Where(
                                        lsvm =>
                                            lsvm.Selection.Dimensions.Count() == 1
                                            &&
                                            lsvm.Selection.Dimensions.First().UniqueName ==
                                            linkedFilterIdentifier.DimensionUniqueName)
                                        .FirstOrDefault();
                                if (matchingSelectionViewModel != null)
                                {
                                    // FirstOrDefault cannot return null here, because the match
                                    // above required exactly one dimension.
                                    string dimensionCaption =
                                        matchingSelectionViewModel.Selection.Dimensions.FirstOrDefault()
                                            .Caption;
                                    linkedFiltersInfo.Add(
                                        dimensionCaption + " in " + linkedFilterIdentifier.Worksheet.Name);
                                }
                            }
                        }
                        // The lines are joined with newline characters.
                        selectionViewModel.LinkedFiltersInfo = linkedFiltersInfo.JoinNonNullOrWhitespace("\n");
                    }
                    else
                    {
                        selectionViewModel.IsLinked = false;
                        selectionViewModel.LinkedFiltersInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the new selection to one linked report. It keeps only the identifiers on this
        /// report's worksheet and updates each selection view model whose first dimension's unique
        /// name is among them.
        /// </summary>
        private static void UpdateLinkedFilters(
            ExcelReportViewModel linkedExcelReportViewModel,
            IEnumerable<LinkedFilterIdentifier> linkedFilterIdentifiers,
            ISelection newSelection)
        {
            var linkedWorksheetFilterInfo =
                linkedFilterIdentifiers.Where(lfi => lfi.Worksheet == linkedExcelReportViewModel.Worksheet.Resource)
                                       .Select(lfi => lfi.DimensionUniqueName)
                                       .ToList();
            // Each matched selection assigns this value, so the check after the loop sees only the
            // result of the last one.
            bool selectionWasUpdated = false;
            foreach (SelectionViewModel selectionViewModel in
                linkedExcelReportViewModel.SelectionsViewModel.Selections.Where(
                    svm => linkedWorksheetFilterInfo.Contains(svm.Selection.Dimensions.First().UniqueName)))
            {
                // Picks the helper by the new selection's runtime type. A helper returns false
                // when the view model is not the type it expects.
                switch (newSelection)
                {
                    case SingleDimensionSelection singleDimensionSelection:
                        selectionWasUpdated = UpdateLinkedSingleDimensionSelectionFilter(
                            selectionViewModel,
                            singleDimensionSelection);
                        break;

                    case RelatedMemberVariableSelection relatedMemberVariableSelection:
                        selectionWasUpdated = UpdateLinkedRelatedMemberVariableSelectionFilter(
                            selectionViewModel,
                            relatedMemberVariableSelection);
                        break;

                    case AsOfDateVariableSelection asOfDateVariableSelection:
                        selectionWasUpdated = UpdateAsOfDateVariableSelectionFilter(
                            selectionViewModel,
                            asOfDateVariableSelection);
                        break;

                    case BucketingFixedDateVariableSelection bucketingFixedDateVariableSelection:
                        selectionWasUpdated = UpdateBucketingFixedDateVariableSelectionFilter(
                            selectionViewModel,
                            bucketingFixedDateVariableSelection);
                        break;

                    default:
                        // Any other selection type throws, but only once a matching selection view
                        // model has been found. With no match, the loop body never runs.
                        throw new ArgumentOutOfRangeException(
                            "UpdateLinkedFilters doesn't support selections of type " +
                            newSelection.GetType().FullName + ".");
                }

                if (selectionWasUpdated)
                {
                    // Copies the updated view-model selection into the report's own Selections.
                    linkedExcelReportViewModel.Report.Selections.SetSelection(
                        selectionViewModel.Selection);
                }
            }

            if (selectionWasUpdated)
            {
                // Variable-selection visibility is refreshed and the grid is reset once, after all
                // matched selections have been processed.
                linkedExcelReportViewModel.SelectionsViewModel.UpdateVariableSelectionVisibility();
                linkedExcelReportViewModel.ResetGrid();
            }
        }

        /// <summary>
        /// Sets the as-of date only when the view model is an AsOfDateVariableSelectionViewModel.
        /// Otherwise nothing changes and false is returned.
        /// </summary>
        private static bool UpdateAsOfDateVariableSelectionFilter(
            SelectionViewModel selectionViewModel,
            AsOfDateVariableSelection newSelection)
        {
            bool changed = false;

            var aodsvm = selectionViewModel as AsOfDateVariableSelectionViewModel;

            if (aodsvm != null)
            {
                aodsvm.AsOfDate = newSelection.AsOfDateTime;
                changed = true;
            }

            return changed;
        }

        private static bool UpdateBucketingFixedDateVariableSelectionFilter(
            SelectionViewModel selectionViewModel,
            BucketingFixedDateVariableSelection newSelection)
        {
            bool changed = false;

            var bfdsvm = selectionViewModel as BucketingFixedDateDimensionSelectionViewModel;

            if (bfdsvm != null)
            {
                // This is a hard cast, so a dimension of any other type throws
                // InvalidCastException.
                var newDimension = (Core.Olap.Elements.Dimensions.Variables.BucketingFixedDateVariableDimension)newSelection.Dimension;

                // The variable member's CodeValue is read as a DateTime and becomes the fixed
                // date.
                bfdsvm.FixedDate = newDimension.VariableMember.CodeValue.GetValueAsDateTime();
                changed = true;
            }

            return changed;
        }

        private static bool UpdateLinkedRelatedMemberVariableSelectionFilter(
            SelectionViewModel selectionViewModel,
            RelatedMemberVariableSelection newSelection)
        {
            bool changed = false;

            var rmsvm = selectionViewModel as RelatedMemberDimensionSelectionViewModel;

            if (rmsvm != null)
            {
                // This is a hard cast, so a dimension of any other type throws
                // InvalidCastException.
                var newDimension = (Core.Olap.Elements.Dimensions.Variables.RelatedMemberDimension)newSelection.Dimension;

                // The origin's effective variable member is passed to the linked view model, which
                // updates its related member from it.
                rmsvm.UpdateRelatedMember(newDimension.VariableMember.EffectiveMember);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Rebuilds the origin's selected members on the linked view model's own dimension, then
        /// sets and validates them.
        /// </summary>
        private static bool UpdateLinkedSingleDimensionSelectionFilter(
            SelectionViewModel selectionViewModel,
            SingleDimensionSelection newSelection)
        {
            bool changed = false;

            var sdsvm = selectionViewModel as SingleDimensionSelectionViewModel;

            if (sdsvm != null)
            {
                var newSelectedMembers = new List<Member>();

                foreach (Member selectedMember in newSelection.SelectedMembers)
                {
                    // The new member is created by the linked view model's dimension, with the
                    // origin member's CodeValue passed for both arguments.
                    Member newSelectedMember = sdsvm.Dimension.CreateNonDatabaseMember(selectedMember.CodeValue, selectedMember.CodeValue);
                    newSelectedMembers.Add(newSelectedMember);
                }

                sdsvm.SetSelectedMembers(newSelectedMembers);
                sdsvm.Validate();
                // Returns true even when the origin has no selected members; in that case an empty
                // list is set.
                changed = true;
            }

            return changed;
        }
    }
}
