/*
 * Groups the related-member and member-set variables of one dimension. AllMembers holds every
 * member view model, while the base Members collection holds only those shown: all of them in
 * design mode, and otherwise only the related members flagged visible in the simple view. Save
 * outside design mode copies AllMembers into Members. Adding through the AddMember override
 * replaces an entry with the same non-empty name and refreshes the subscription flags, which are
 * derived from AllMembers. Validate checks each shown member's name against the dimension's schema
 * members, leaving out the variable members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Validation;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;

namespace QuasaRia.UI.WPF.ViewModels.Variables
{
    public class VariableMembersGroupedByDimensionViewModel : VariableDimensionViewModel
    {
        public RelayCommand AddNewMemberSetCommand { get; private set; }

        /// <summary>
        /// One validator instance is reused for every Validate call.
        /// </summary>
        private UniqueNameValidator uniqueNameValidator = new UniqueNameValidator();
        private bool designMode;

        /// <summary>
        /// Holds every member, a superset of Members; library objects and Save read this list.
        /// </summary>
        public List<VariableMemberViewModel> AllMembers { get; } = new List<VariableMemberViewModel>();

        public override bool IsSubscribedFromLibrary
        {
            // An empty list counts as not subscribed, whereas All on an empty sequence would
            // return true.
            get { return AllMembers.Any() ? AllMembers.All(m => m.IsSubscribedFromLibrary) : false; }
            // Subscription is toggled per member, so setting it for the dimension throws
            // NotImplementedException.
            set { throw new NotImplementedException("Can only be set for each member not for the dimension."); }
        }

        public override bool IsPartiallySubscribedFromLibrary
        {
            // Partial means some member differs from the first one. For example, [true, false] is
            // partial, while [true, true] and an empty list are not.
            get { return AllMembers.Any() && AllMembers.Any(m => m.IsSubscribedFromLibrary != AllMembers[0].IsSubscribedFromLibrary); }
        }

        public VariableMembersGroupedByDimensionViewModel(OlapReport report, Dimension dimension, bool designMode) : base(report)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Dimension = dimension;
            this.designMode = designMode;
            fcClipboardItemType = "Related";

            var claimsTypes = new VariableClaimTypes();
            AddNewMemberSetCommand = new RelayCommand("Add Member Set", claimsTypes.AddVariableMember, (p) => AddNewSetVariableMember());
        }

        public VariableMembersGroupedByDimensionViewModel(
            OlapReport report,
            Dimension dimension,
            IEnumerable<IVariableMember> members,
            bool designMode)
            : base(report, dimension, members)
        {
            this.designMode = designMode;
            fcClipboardItemType = "Related";
            // Each member passes through the AddMember override below, so outside design mode only
            // visible related members reach Members.
            members.ForEach((m) => AddMember(m));

            var claimsTypes = new VariableClaimTypes();
            AddNewMemberSetCommand = new RelayCommand("Add Member Set", claimsTypes.AddVariableMember, (p) => AddNewSetVariableMember());
        }

        public override void Save()
        {
            // In design mode Members already holds every member, so nothing is copied.
            if (!designMode)
            {
                Members.Clear();
                AllMembers.ForEach((m) => Members.Add(m));
            }
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            var messages = base.Validate().ToList();

            // Schema members of this dimension are fetched under the report's current selections
            // in order.
            var selections = report.Selections.SelectionsInOrder();
            var args = new GetMembersArgs(report.CubeUniqueName, Dimension, selections);
            var schemaMembers = report.Schema.GetMembers(args);

            var relatedMemberVariables = schemaMembers
                .Where(m => m is RelatedMemberVariableMember || m is MemberSetVariableMember)
                .ToList();

            // Variable members are removed so that each name is checked only against schema
            // members, not against other variables.
            schemaMembers = schemaMembers.Except(relatedMemberVariables).ToList();

            foreach (var member in Members)
            {
                // Expects every shown member to be either a RelatedMemberVariableViewModel or a
                // MemberSetVariableMemberViewModel. Only Members is checked here, not AllMembers.
                Member variableMember = (Member)((member as RelatedMemberVariableViewModel)?.Member ??
                                                (member as MemberSetVariableMemberViewModel).Member);
                var validMember = uniqueNameValidator.Validate(member.Name, variableMember, schemaMembers);
                if (!string.IsNullOrWhiteSpace(validMember))
                {
                    messages.Add(new ValidationMessage()
                    {
                        Level = ValidationLevel.Error,
                        Message = validMember,
                        ValidatedObject = member
                    });
                }
            }

            return messages.AsEnumerable<ValidationMessage>();
        }

        public bool SelectNewRelatedMember()
        {
            bool selected = false;

            var member = CreateBlankRelatedViewModel();
            // The blank member is kept only if SelectRelatedMember returns true; otherwise it is
            // dropped and false is returned.
            if (member.SelectRelatedMember())
            {
                // Uses the view-model overload and adds to AllMembers directly, so the
                // name-replacement and visibility rules of the override do not apply.
                AddMember(member);
                AllMembers.Add(member);
                SelectedMember = member;
                selected = true;
            }
            return selected;
        }

        /// <summary>
        /// A new blank related member is shown even outside design mode, since it skips the
        /// visibility check of the override.
        /// </summary>
        public override void AddNewVariableMember()
        {
            var member = CreateBlankRelatedViewModel();
            AddMember(member);
            AllMembers.Add(member);
            SelectedMember = member;
            RaiseIsSubscribedPropertyChanged();
        }

        public void AddNewSetVariableMember()
        {
            var member = CreateBlankSetViewModel();
            AddMember(member);
            AllMembers.Add(member);
            SelectedMember = member;
            RaiseIsSubscribedPropertyChanged();
        }

        public override void Dispose()
        {
            if (!disposed)
            {
                // Clears each shown related member's reference back to this view model before the
                // base disposal runs.
                foreach (var relMember in Members.OfType<RelatedMemberVariableViewModel>())
                {
                    relMember.DimensionViewModel = null;
                }
                base.Dispose();
            }
        }

        public override VariableMemberViewModel AddMember(IVariableMember member)
        {
            VariableMemberViewModel memberVm;
            var relMember = member as RelatedMemberVariableMember;
            if (relMember != null)
            {
                memberVm = new RelatedMemberVariableViewModel(relMember, this, report);
            }
            else
            {
                // Any member that is not a related member is cast to MemberSetVariableMember, and
                // the cast throws for other types.
                var setMember = (MemberSetVariableMember)member;
                memberVm = new MemberSetVariableMemberViewModel(setMember, Dimension, report);
            }

            // Matching is by name. Adding a "Region" member while AllMembers holds one puts the
            // new view model in that slot, and an empty name is always appended.
            var oldMember = AllMembers.FirstOrDefault(m => m.Name == memberVm.Name);
            bool replacedOldMember = !string.IsNullOrEmpty(memberVm.Name) && oldMember != null;
            if (replacedOldMember)
            {
                var index = AllMembers.IndexOf(oldMember);
                AllMembers[index] = memberVm;
            }
            else
            {
                AllMembers.Add(memberVm);
            }

            // A member is shown in design mode, or when it is a related member flagged
            // VisibleInSimpleVariablesView; member-set members outside design mode stay only in
            // AllMembers.
            if (designMode || relMember?.VisibleInSimpleVariablesView == true)
            {
                if (replacedOldMember)
                {
                    // The old view model leaves the shown list only here, when its replacement is
                    // itself shown.
                    RemoveMember(oldMember);
                }
                AddMember(memberVm);
                SelectedMember = memberVm;
            }

            RaiseIsSubscribedPropertyChanged();
            return memberVm;
        }

        public override IEnumerable<ILibraryObjectViewModel> LibraryObjectViewModels()
        {
            // The cast throws InvalidCastException for any member view model that does not
            // implement ILibraryObjectViewModel.
            return AllMembers.Cast<ILibraryObjectViewModel>();
        }

        /// <summary>
        /// The strings must match the property names. This runs after every add and delete because
        /// both flags derive from AllMembers.
        /// </summary>
        public void RaiseIsSubscribedPropertyChanged()
        {
            RaisePropertyChanged("IsSubscribedFromLibrary");
            RaisePropertyChanged("IsPartiallySubscribedFromLibrary");
        }

        protected override void DeleteVariableMember(VariableMemberViewModel viewModel)
        {
            base.DeleteVariableMember(viewModel);
            // The view model is removed from both lists, and then the flags are refreshed.
            AllMembers.Remove(viewModel);
            RaiseIsSubscribedPropertyChanged();
        }

        private RelatedMemberVariableViewModel CreateBlankRelatedViewModel()
        {
            // Blank members start with an empty name, so AddMember never treats them as replacing
            // an existing entry.
            var blankMember = new RelatedMemberVariableMember()
            {
                Dimension = Dimension,
                Name = string.Empty
            };

            return new RelatedMemberVariableViewModel(blankMember, this, report);
        }

        private MemberSetVariableMemberViewModel CreateBlankSetViewModel()
        {
            var blankMember = new MemberSetVariableMember()
            {
                Dimension = Dimension,
                Name = string.Empty,
            };

            return new MemberSetVariableMemberViewModel(blankMember, Dimension, report);
        }
    }
}
