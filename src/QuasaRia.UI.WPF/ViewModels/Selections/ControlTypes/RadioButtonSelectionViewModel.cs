/*
 * Shows a dimension's members as radio buttons and keeps the underlying single-dimension selection
 * holding at most the one checked member. The constructor asks the report schema for the members,
 * passing the cube, this dimension and the report's selections in order. It wraps each member in a
 * checkable view model, listens for its check changes and then checks a starting member. A checked
 * member reaches SelectedMember through OnCheckChanged, and that setter rewrites the selection and
 * raises the change notifications.
 */
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes
{
    public class RadioButtonSelectionViewModel : SingleDimensionSelectionViewModel
    {
        private CheckableMemberViewModel selectedMember;

        public RadioButtonSelectionViewModel(SingleDimensionSelection selection, OlapReport report) : base(selection, report)
        {
            if (dimension != null)
            {
                var args = new GetMembersArgs(report.CubeUniqueName, this.dimension, report.Selections.SelectionsInOrder());
                foreach (var member in report.Schema.GetMembers(args))
                {
                    CheckableMemberViewModel viewModel = new CheckableMemberViewModel(member);
                    viewModel.IsCheckedChanged += OnCheckChanged;
                    this.Members.Add(viewModel);
                }

                CheckableMemberViewModel memberToSelect = null;
                // A SQL variable dimension with an empty selection starts on its default member;
                // every other case, including a SQL variable dimension that already has a
                // selection, starts on the first selected member.
                if (dimension is SqlVariableDimension && selection.IsEmpty)
                {
                    VariableMember defaultMember = (dimension as SqlVariableDimension).DefaultMember;
                    if (defaultMember != null)
                    {
                        // Matched with ==; if no wrapped member matches, memberToSelect stays null
                        // and nothing is checked.
                        memberToSelect = Members.FirstOrDefault(m => m.Member == defaultMember);
                    }
                }
                else
                {
                    Member selectionMember = selection.SelectedMembers.FirstOrDefault();
                    if (selectionMember != null)
                    {
                        memberToSelect = Members.FirstOrDefault(m => m.Member == selectionMember);
                    }
                }

                if (memberToSelect != null)
                {
                    // This only sets the flag; SelectedMember and the selection change through
                    // OnCheckChanged when IsCheckedChanged fires.
                    memberToSelect.IsChecked = true;
                }
            }
        }

        public CheckableMemberViewModel SelectedMember
        {
            get { return selectedMember; }
            set
            {
                // The selection is cleared even when the new value is null, but Expression and the
                // selection-changed notice are raised only when a member is added.
                if (this.selectedMember != value)
                {
                    selectedMember = value;

                    this.Selection.Clear();
                    if (selectedMember != null)
                    {
                        this.selection.Add(selectedMember.Member, RelatedMemberVariableComparison.Exact);
                        RaisePropertyChanged(() => this.Expression);
                        NotifySelectionChanged();
                    }
                    RaisePropertyChanged(() => this.SelectedMember);
                }
            }
        }

        /// <summary>
        /// Every instance returns the same group name.
        /// </summary>
        public string GroupName { get { return "Radio"; } }
        public ObservableCollection<CheckableMemberViewModel> Members { get; } = new ObservableCollection<CheckableMemberViewModel>();

        public override void Validate()
        {
        }

        private void OnCheckChanged(object sender, EventArgs e)
        {
            // Unchecking is ignored, so SelectedMember changes only when another member becomes
            // checked.
            CheckableMemberViewModel member = (CheckableMemberViewModel)sender;
            if (member.IsChecked)
            {
                this.SelectedMember = member;
            }
        }
    }
}
