/*
 * Holds the state of the multiple-member dialog: the report, the dimension, a copy of the current
 * selection and the member filter. It also holds the search text, the inactive-members flag and
 * SelectedMembers, which the factory reads once the dialog is confirmed.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.Helpers;
using QuasaRia.SharedClientServices.MemberSelection;

namespace QuasaRia.WebReader.Components.MemberSelection.MultipleMemberSelection
{
    public class MultipleMembersSelectionViewModel
    {
        public MultipleMembersSelectionViewModel(SelectMembersSettings selectMembersSettings)
        {
            this.Report = selectMembersSettings.Report;
            this.Dimension = selectMembersSettings.Dimension;

            /* create new collection otherwise, might change the CurrentSelectedMembers collection within the ViewModel */
            this.CurrentSelectedMembers = selectMembersSettings.CurrentSelectedMembers.ToList();

            this.MemberFilter = selectMembersSettings.MemberFilter;

            // Construction throws NotSupportedException whenever a refresh override is set.
            // Settings carrying one can only go through the single or the date path of the
            // factory.
            if (selectMembersSettings.RefreshMembersOverrideAction != null)
            {
                throw new NotSupportedException("RefreshMembersOverrideAction");
            }
        }

        public OlapReport Report { get; }

        public Dimension Dimension { get; }

        public ICollection<Member> CurrentSelectedMembers { get; }

        public Func<Member, bool> MemberFilter { get; }

        /// <summary>
        /// Starts as null despite its non-nullable type. The factory hands it unchecked to the
        /// confirmed result, so it must be assigned before the dialog is confirmed.
        /// </summary>
        public ICollection<Member> SelectedMembers { get; set; } = null!;

        public string? SearchInput { get; set; }

        public bool IncludeInactiveMembers { get; set; }

        public bool ShowIncludeInactiveMembersOption => ActiveAttributeHelper.ShowIncludeInactiveMembersOption(this.Dimension);
    }
}
