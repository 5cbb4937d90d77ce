/*
 * Builds the view models for the report filter panel from a selection collection: editable models
 * carrying member-picker settings, and collapsed models for non-empty selections only. The picker
 * settings are chosen by the selection's runtime type and are always built against the report held
 * by IActiveReportService. AnyHiddenFiltersOverridden joins SelectionOverrideService's override
 * list with the active report's hidden selections to tell whether an override targets a filter the
 * user cannot see. Every method that reads activeReportService.Report needs a report to be open.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Reports.Olap.Selections;
using QuasaRia.SharedClientServices.MemberSelection;
using Microsoft.AspNetCore.Components;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Web.Core.Reports.Selections;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.ReportFilters.CollapsedReportFilters;
using QuasaRia.WebReader.Components.Helpers;

namespace QuasaRia.WebReader.Components.ReportFilters
{
    public class ReportFiltersViewModelFactory
    {
        private readonly IActiveReportService activeReportService;
        private readonly SelectionOverrideService selectionOverrideService;

        public ReportFiltersViewModelFactory(IActiveReportService activeReportService, SelectionOverrideService selectionOverrideService)
        {
            this.activeReportService = activeReportService;
            this.selectionOverrideService = selectionOverrideService;
        }

        public IEnumerable<SelectionReportFilterViewModel> CreateEditableReportFiltersViewModel(SelectionCollection selectionCollection)
        {
            // ToList builds the view models once, so enumerating the result again does not create
            // new models or new picker settings.
            return selectionCollection.Selections.Select(x => CreateEditableReportFilterViewModel(x)).ToList();
        }

        public bool AnyHiddenFiltersOverridden()
        {
            // The query is deferred, so both the Any check below and the final Intersect call
            // GetSelectionOverrides, and with it the URL parsing, again.
            var overriddenSelections = selectionOverrideService.GetSelectionOverrides()
                .Select(x => x.Key)
                .OfType<ISelectionHasSingleDimension>()
                .Select(x => x.Dimension);

            if (!overriddenSelections.Any())
            {
                return false;
            }
        
            // Selections are matched by Dimension, not by the selection objects. For example, an
            // override on the Company dimension combined with a hidden Company selection gives
            // true, while overrides that only touch visible selections give false.
            var hiddenSelections = activeReportService.Report.Selections.Selections
                .Where(x => x.Visible == false)
                .OfType<ISelectionHasSingleDimension>()
                .Select(x => x.Dimension).ToList();

            if (!hiddenSelections.Any())
            {
                return false;
            }
        
            return hiddenSelections.Intersect(overriddenSelections).Any();
        }
    
        private SelectionReportFilterViewModel CreateEditableReportFilterViewModel(ISelection selection)
        {
            if (selection is ISelectionHasSingleDimension singleDimensionSelection)
            {
                var selectMembersSettings = CreateSelectMembersSettings(singleDimensionSelection);

                // The view model defaults Visible to true, so it is copied here from the
                // selection.
                return new SelectionReportFilterViewModel(singleDimensionSelection, selectMembersSettings)
                {
                    Visible = selection.Visible
                };
            }

            throw new NotImplementedException();
        }
    
        /// <summary>
        /// Picks the settings by selection type, and the first matching branch wins. Any other
        /// type, such as an as-of-date variable, returns null, and the view model then holds no
        /// picker settings.
        /// </summary>
        private SelectMembersSettings CreateSelectMembersSettings(ISelectionHasSingleDimension selection)
        {
            var report = activeReportService.Report;
            var selectionDimension = selection.Dimension;

            SelectMembersSettings selectMembersSettings;
            if (selection is RelatedMemberVariableSelection relatedMemberVariableSelection)
            {
                // The cast assumes a related member variable always has a RelatedMemberDimension
                // and throws InvalidCastException otherwise.
                var relatedVariableMemberDimension = (RelatedMemberDimension)relatedMemberVariableSelection.Dimension;
                // The picker works on the dimension of the variable's effective member, not on the
                // selection's own dimension. That member is the single preselected value, in
                // Single mode.
                var selectedMembers = new[] { relatedVariableMemberDimension.VariableMember.EffectiveMember };

                selectMembersSettings = new SelectMembersSettings(report,
                relatedVariableMemberDimension.VariableMember.EffectiveMember.Dimension,
                    selectedMembers, SelectionMode.Single)
                {
                    RefreshMembersOverrideAction = refreshMembersEventArgs =>
                    {
                        // Replaces the default member loading: members come from the related
                        // dimension, use the cache flag and cancellation token from the event
                        // args, and are sorted by CodeValue.
                        refreshMembersEventArgs.MembersInDimension = MemberHelper
                            .GetMembersFromRelatedMemberDimensionForReport(report, relatedMemberVariableSelection.RelatedDimension, refreshMembersEventArgs.AllowReadCache, refreshMembersEventArgs.CancellationToken)
                            .OrderBy(m => m.CodeValue)
                            .ToList();
                    }
                    
                };
            }
            else if (selection is SingleDimensionSelection singleDimensionSelection)
            {
                // A new list, so the settings hold their own collection instead of the selection's
                // SelectedMembers. This branch also keeps the selection's own SelectionMode.
                var selectedMembers = new List<Member>(singleDimensionSelection.SelectedMembers);

                selectMembersSettings = new SelectMembersSettings(report, selectionDimension,
                    selectedMembers, singleDimensionSelection.SelectionMode)
                {
                    MemberFilter = MemberFilters.ReportSelectionsMemberFilter
                };
            }
            else if (selection is BOMPartVariableSelection)
            {
                // The picker offers the part dimension of the variable and preselects the
                // variable's current part member, in Single mode.
                var partVariableDimension = (BOMPartVariableDimension)selectionDimension;
                var selectedPart = new[] { partVariableDimension.VariableMember.PartMember };
               
                selectMembersSettings = new SelectMembersSettings(
                    report, partVariableDimension.PartDimension,
                    selectedPart, SelectionMode.Single);
            }
            else
            {
                return null;
            }

            return selectMembersSettings;
        }
    
        public IEnumerable<CollapsedReportFilterViewModel> CreateCollapsedReportFiltersViewModel(SelectionCollection selectionCollection)
        {
            // Empty selections are skipped, so the collapsed list can hold fewer entries than the
            // editable list for the same collection.
            return selectionCollection.Selections
                .Where(x => !x.IsEmpty)
                .Select(x => CreateCollapsedReportFilterViewModel(x))
                .ToList();
        }

        private static CollapsedReportFilterViewModel CreateCollapsedReportFilterViewModel(ISelection selection)
        {
            if (selection is ISelectionHasSingleDimension singleDimensionSelection)
            {
                // Despite its name, this variable holds the collapsed view model, which needs only
                // the selection.
                var selectMembersSettings = new CollapsedReportFilterViewModel(singleDimensionSelection);

                return selectMembersSettings;
            }
            
            throw new NotImplementedException();
        }
    }
}
