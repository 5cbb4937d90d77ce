/*
 * Runs find-and-replace over the member selections of a condition. SelectionText and Contains read
 * the unique names of members in the condition's selections. Replace walks the filter selection
 * view models and rebuilds the member list of each single-dimension selection, swapping the
 * dimension, the member or both when their names contain the find text. Replacements are looked up
 * through Report.Schema within Report.CubeUniqueName. Report and ViewModel must both be set before
 * any of these members is used.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.Helpers.FindReplace
{
    public class ConditionSearch : ISearchAndReplaceAction
    {
        /// <summary>
        /// Typed copy of ViewModel. SelectionText, Contains and Replace all read it directly.
        /// </summary>
        private ISearchableConditionViewModel viewModel;

        public OlapReport Report { get; internal set; }

        public ISearchableViewModel ViewModel
        {
            get { return viewModel; }
            internal set
            {
                // Only an ISearchableConditionViewModel passes this check, so the cast below
                // cannot yield null for a value that got through.
                Contract.Requires<System.ArgumentException>(value is ISearchableConditionViewModel,
                    "Model must be an ISearchableConditionViewModel");
                viewModel = value as ISearchableConditionViewModel;
            }
        }

        public string SelectionText
        {
            get
            {
                // Gives one comma-separated list over all selections, for example "Selection:
                // [A].[x], [B].[y]".
                return "Selection: " + string.Join(", ",
                           viewModel.Condition.OfType<ISelectionHasSelectedMembers>()
                               .SelectMany(x => x.SelectedMembers).Select(m => m.UniqueName));
            }
        }

        public bool Contains(string findText)
        {
            // Uses a case-sensitive substring test. True as soon as any selected member of any
            // selection has a matching unique name.
            return viewModel.Condition
                .OfType<ISelectionHasSelectedMembers>()
                .Any(s => s.SelectedMembers.Any(m => m.UniqueName.Contains(findText)));
        }

        public void Replace(string findText, string replaceText)
        {
            // Replace works on FilterSelectionsViewModel.Selections, not on the Condition that
            // Contains searches.
            foreach (var selectionViewModel in viewModel.FilterSelectionsViewModel.Selections)
            {
                // Selections of any other kind are skipped and left unchanged.
                var selection = selectionViewModel.Selection as SingleDimensionSelection;
                if (selection != null)
                {
                    var selectionReplaceHappened = false;
                    // Rebuilt in the original order. Members that are not replaced are carried
                    // over as they are.
                    var newMembers = new List<Member>();
                    foreach (var member in selection.SelectedMembers)
                    {
                        // Only measure, attribute and dimension members can be replaced. Other
                        // member kinds are copied unchanged.
                        if (member is MeasureMember || member is AttributeMember || member is DimensionMember)
                        {
                            var replaceHappened = false;
                            var oldMember = member;
                            var dim = member.Dimension;
                            var oldAs_UniqueName = dim.UniqueName;
                            var uniqueName = oldAs_UniqueName;
                            // Dimension step. The replaced name must resolve to a dimension of the
                            // cube, or the whole Replace throws. Selections handled before the
                            // throw keep their new members.
                            if (uniqueName.Contains(findText))
                            {
                                var replacementUniqueName = uniqueName.Replace(findText, replaceText);
                                var dimension =
                                    Report.Schema.GetDimension(Report.CubeUniqueName, replacementUniqueName);
                                if (dimension == null)
                                    throw new System.Exception("New dimension name " + replacementUniqueName +
                                                               " (replacing " + uniqueName + ") does not exist");
                                dim = dimension;
                                uniqueName = replacementUniqueName;
                                // The member is looked up again by its own code value inside the
                                // new dimension.
                                oldMember = Report.Schema.GetMemberByCode(Report.CubeUniqueName, dim,
                                    member.CodeValue, false);
                                replaceHappened = true;
                            }
                            // Member step. It tests the expression of the original member, even
                            // when the dimension was swapped above.
                            var oldName = member.ToExpression();
                            if (oldName.Contains(findText))
                            {
                                // The new code is the last "].[" segment of the replace text with
                                // "]" removed. For example, "[Product].[Bikes]" splits into
                                // "[Product" and "Bikes]", which gives "Bikes".
                                var newCode = replaceText.Split(new[] {"].["}, System.StringSplitOptions.RemoveEmptyEntries).Last().Replace("]","");
                                // dim is the replacement dimension if the dimension step matched,
                                // otherwise the member's own dimension.
                                var newMember = Report.Schema.GetMemberByCode(Report.CubeUniqueName, dim, new Variant(newCode), false);
                                if (null == newMember)
                                    throw new System.Exception("New member name " + newCode + " (replacing " + oldName + ") does not exist");
                                oldMember = newMember;
                                replaceHappened = true;
                            }

                            // Remember if there was any change to the selection
                            selectionReplaceHappened = selectionReplaceHappened || replaceHappened;

                            newMembers.Add(oldMember);
                        }
                        else
                        {
                            newMembers.Add(member);
                        }
                    }

                    // Only selections in which at least one member changed are written back.
                    if (selectionReplaceHappened)
                        ((SingleDimensionSelectionViewModel)selectionViewModel).SetSelectedMembers(newMembers);
                }
            }

            // Runs the Condition setter once, after every selection has been updated.
            viewModel.Condition = viewModel.Condition;
        }


        /// <summary>
        /// A condition has no sub-items, so no warning is ever given.
        /// </summary>
        public string SubItemsContainTextWarning(string findText)
        {
            return string.Empty;
        }
    }
}
