/*
 * Edits a related-member variable, whose model member stores a related member, a shift value and a
 * set of offset members to skip, and resolves from these an effective member. Changing the related
 * member, the shift or the skip selection makes the VariablesPlugin recompute the effective
 * member, then recursively updates every dependent related-member variable in the same dimension
 * view model, using a visited set so that cycles end. The view model also validates the name and
 * the related member, tracks library subscription against its state at construction, and builds
 * the selection dialog's list from the related-member dimension plus sibling variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.SharedClientServices;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions;
using ApplicationInfo = QuasaRia.Core.CommonInterfaces.Application.ApplicationInfo;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
public class RelatedMemberVariableViewModel : VariableMemberViewModel, INameable, ILibraryObjectViewModel
{
    #region Private fields

    /// <summary>
    /// The model member this view model reads from and writes to; most properties pass straight
    /// through to it.
    /// </summary>
    private RelatedMemberVariableMember member;
    private OlapReport report;
    private MemberViewModel relatedMember;
    private string relatedMemberValidationMessage;
    private VariablesPlugin variablesPlugin;
    /// <summary>
    /// Edits the member's OffsetMembersToSkip; its SelectionChanged event triggers a recompute of
    /// the effective member.
    /// </summary>
    private TextBoxSelectionViewModel offsetMembersToSkipSelection;
    /// <summary>
    /// Presents the model member as a library object for ILibraryObjectViewModel.
    /// </summary>
    private RelatedMemberDimension libraryObject;
    /// <summary>
    /// Snapshot of isSubscribedFromLibrary taken at construction; SubscriptionStatusChanged
    /// compares against it.
    /// </summary>
    private bool wasOriginallySubscribed;
    private bool isSubscribedFromLibrary;

    #endregion Private fields

    #region Public properties

    public MemberViewModel RelatedMember
    {
        get { return relatedMember; }
        set
        {
            if (relatedMember != value)
            {
                // The order matters: the model is updated and validated, and the effective member
                // is recomputed, before any notification, so bindings read the new
                // EffectiveMember. UpdateEffectiveMember also swaps the field for a fresh wrapper
                // built from member.RelatedMember.
                relatedMember = value;
                member.RelatedMember = value?.Member;
                ValidateRelatedMember();
                UpdateEffectiveMember(new HashSet<RelatedMemberVariableMember>());
                RaisePropertyChanged(() => RelatedMember);
                RaisePropertyChanged(() => RelatedMembersMember);
                RaisePropertyChanged(() => HasRelatedMembersMember);
                RaisePropertyChanged(() => EffectiveMember);
                RaisePropertyChanged(() => ShowResultPanel);
                // These flags all depend on whether the related member is itself a related-member
                // variable, so they must refresh together.
                RaisePropertyChanged(() => VisibleInSimpleVariablesView);
                RaisePropertyChanged(() => CanBeVisibleInSimpleVariablesView);
                RaisePropertyChanged(() => VisibleInSimpleVariablesViewToolTip);
                RaisePropertyChanged(() => EditableInSelections);
                RaisePropertyChanged(() => CanBeEditableInSelections);
                RaisePropertyChanged(() => EditableInSelectionsToolTip);
            }
        }
    }

    public Member RelatedMembersMember
    {
        get { return RelatedMember?.Member; }
    }

    public bool HasRelatedMembersMember
    {
        get { return RelatedMembersMember != null; }
    }

    public override string Name
    {
        get { return member.Name; }
        set
        {
            // Invalid characters are stripped, and null becomes an empty string.
            var tmpName = (value != null ? NameUtils.RemoveInvalidCharacters(value) : null) ?? string.Empty;

            if (Name != tmpName)
            {
                // The caption follows the name only while it is null or still equals the old name.
                // For example, with name "Prev" and caption "Prev", renaming to "Last" sets
                // caption "Last"; a caption of "Previous month" would be kept.
                if (Caption == null || Caption == base.Name)
                    Caption = tmpName;

                base.Name = tmpName;
                member.Name = member.CodeValue.ToString();
                
                ValidateName();
                RaisePropertyChanged(() => Name);
                // Raised so that bindings which show the related member pick up the rename.
                RaisePropertyChanged(() => RelatedMember);
            }
        }
    }

    public string Caption
    {
        get { return this.member.Caption; }
        set
        {
            if (Caption != value)
            {
                member.Caption = value;
                ValidateCaption();
                RaisePropertyChanged(() => Caption);
            }
        }
    }

    public string RelatedMemberValidationMessage
    {
        get { return relatedMemberValidationMessage; }
        set
        {
            // No equality check, so every assignment also raises Error and HasError, since Error
            // includes this message.
            relatedMemberValidationMessage = value;
            RaisePropertyChanged(() => RelatedMemberValidationMessage);
            RaisePropertyChanged(() => Error);
            RaisePropertyChanged(() => HasError);
        }
    }

    public int MemberShiftValue
    {
        get { return member.MemberShiftValue; }
        set
        {
            // No equality check, so each assignment, even of the same value, recomputes the
            // effective member and its dependents.
            member.MemberShiftValue = value;
            UpdateEffectiveMember(new HashSet<RelatedMemberVariableMember>());
            RaisePropertyChanged(() => MemberShiftValue);
            RaisePropertyChanged(() => HasMemberShiftValue);
        }
    }

    public TextBoxSelectionViewModel OffsetMembersToSkipSelection
    {
        get { return offsetMembersToSkipSelection; }
    }

    public bool VisibleInSimpleVariablesView
    {
        get
        {
            // The stored flag is kept but reported as false while the variable depends on another
            // variable.
            return member.VisibleInSimpleVariablesView && CanBeVisibleInSimpleVariablesView;
        }
        set
        {
            if (VisibleInSimpleVariablesView != value)
            {
                member.VisibleInSimpleVariablesView = value;
                RaisePropertyChanged(() => VisibleInSimpleVariablesView);
            }
        }
    }

    public bool CanBeVisibleInSimpleVariablesView
    {
        get
        {
            // False only when the related member is a related-member variable; true when no
            // related member is set.
            return !(RelatedMember?.Member is RelatedMemberVariableMember);
        }
    }

    public string VisibleInSimpleVariablesViewToolTip
    {
        get 
        {
            if (!CanBeVisibleInSimpleVariablesView)
                return "Variable value is based on another variable, so cannot be changed independently.";
            return null;
        }
    }

    public bool EditableInSelections
    {
        get
        {
            return member.EditableInSelections && CanBeEditableInSelections;
        }
        set
        {
            if (EditableInSelections != value)
            {
                member.EditableInSelections = value;
                RaisePropertyChanged(() => EditableInSelections);
            }
        }
    }

    public bool CanBeEditableInSelections
    {
        get
        {
            return !(RelatedMember?.Member is RelatedMemberVariableMember);
        }
    }

    public string EditableInSelectionsToolTip
    {
        get
        {
            if (!CanBeEditableInSelections)
                return "Variable value is based on another variable, so cannot be changed independently.";
            return null;
        }
    }

    public bool ShowResultPanel
    {
        // Reads the field directly and uses the same condition as the CanBe properties, only
        // inverted.
        get { return relatedMember?.Member is RelatedMemberVariableMember; }
    }

    public Member EffectiveMember
    {
        get 
        {
            return member?.EffectiveMember;
        }
    }

    public Member DisplayValue
    {
        get
        {
            return EffectiveMember;
        }
    }

    public bool HasMemberShiftValue
    {
        // Zero means the effective member is not shifted.
        get { return MemberShiftValue != 0; }
    }

    public override string Error
    {
        get
        {
            // Joins the base error and the related-member message with a newline and skips any
            // that are null or whitespace.
            return new[] { base.Error, RelatedMemberValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);
        }
    }

    /// <summary>
    /// Per-column error lookup: the RelatedMember column gets its own message, and every other
    /// column goes to the base.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            string message = null;

            if (columnName == nameof(RelatedMember))
                message = RelatedMemberValidationMessage;
            else
                message = base[columnName];

            return message;
        }
    }

    // Commands

    public RelayCommand SelectMembersCommand { get; private set; }

    // From IDimensionDependent

    public VariableMembersGroupedByDimensionViewModel DimensionViewModel { get; set; }

    #endregion Public properties

    #region Constructors

    public RelatedMemberVariableViewModel(RelatedMemberVariableMember member, VariableMembersGroupedByDimensionViewModel dimensionViewModel, OlapReport report) : base(member, dimensionViewModel.Dimension)
    {
        Contract.RequiresNotNull(report, "report");
        Contract.RequiresNotNull(dimensionViewModel, "dimensionViewModel");

        this.report = report;
        this.DimensionViewModel = dimensionViewModel;
        variablesPlugin = report.PluginManager.GetIfExists<VariablesPlugin>();
        if (variablesPlugin == null)
        {
            var securityInfo = IocContainer.Instance.Get<QuasaRia.Core.Security.SecurityInfo.ISecurityInfo>();

            variablesPlugin = new VariablesPlugin(report, securityInfo);
        }

        this.member = member;

        // Assigning through the property runs validation and UpdateEffectiveMember, which use
        // member, variablesPlugin and DimensionViewModel, so these must already be set. When there
        // is no related member the setter is skipped, and the validation message stays null until
        // Validate runs.
        if (member.RelatedMember != null)
            RelatedMember = new MemberViewModel(member.RelatedMember);

        libraryObject = new RelatedMemberDimension { VariableMember = member };

        offsetMembersToSkipSelection = new TextBoxSelectionViewModel(member.OffsetMembersToSkip, report, false);
        offsetMembersToSkipSelection.SelectionChanged += OnOffsetSkipMembersChanged;
        // Calculated, rollup and scoped members, and related-member variables, cannot be chosen as
        // members to skip.
        offsetMembersToSkipSelection.MemberFilter = (m => !(m is CalculatedMember || m is RollupMember || m is ScopedMember || m is RelatedMemberVariableMember));

        // Command initiation

        SelectMembersCommand = new RelayCommand("Select Member", new ClaimTypes().Unsecured, p => SelectRelatedMember());

        // Library info initialisation
        isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(member.Id, report);
        // Taken after the subscription lookup, so SubscriptionStatusChanged starts false.
        wasOriginallySubscribed = isSubscribedFromLibrary;
    }

    #endregion Constructors

    #region Public methods

    public bool SelectRelatedMember()
    {
        var updated = false;

        // The current related member is preselected; the array holds null when none is set. The
        // dialog's list comes from RefreshMembers rather than the dimension's default members.
        var selectMembersSettings = new SelectMembersSettings(report, Dimension, new[] { RelatedMember?.Member }, 
                QuasaRia.Core.Olap.Selections.SelectionMode.Single)
        {
            RefreshMembersOverrideAction = RefreshMembers
        };

        // Readers get no advisory. Planner users get an extra line pointing to the Edit Variables
        // dialog.
        if (isSubscribedFromLibrary && !ApplicationInfo.Instance.IsReader)
        {
            var message = "This variable is subscribed from the library, so it will always revert to its library value whenever the report is opened.";
            if (ApplicationInfo.Instance.ApplicationCode == Core.Applications.QuasaRiaApplication.Planner)
                message += Environment.NewLine + "Go to the Edit Variables dialog to change its library value or to unsubscribe.";

            selectMembersSettings.AdvisoryMessages.Add(new Tuple<string, string>("Variable is subscribed from the library.", message));
        }

        if (MemberSelectionHelper.SelectMembersWithDialog(selectMembersSettings, out IEnumerable<Member> members))
        {
            var member = members.FirstOrDefault();
            if (member != null)
            {
                // Goes through the property setter so that validation, the effective-member
                // recompute and notifications all run.
                RelatedMember = new MemberViewModel(member);

                // If a CaptionsPlugin is registered and returns a caption for the chosen member,
                // that caption is set as the caption override.
                var captionPlugin = report.PluginManager.GetIfExists<CaptionsPlugin>();

                // Setting the caption pulls in the caption from the related member if it has one.
                if (captionPlugin != null)
                {
                    var caption = captionPlugin.GetElementCaption(member);
                    if (caption != null)
                        this.member.SetCaptionOverride(caption);
                }

                // True only when the dialog was confirmed and returned a member.
                updated = true;
            }
        }

        return updated;
    }

    /// <summary>
    /// Fills the dialog with members of the related-member dimension for the report, plus the
    /// member of each sibling view model except this one and member-set variables, then adds them
    /// all sorted by CodeValue. Leaving this one out stops a variable from being related to itself.
    /// </summary>
    private void RefreshMembers(RefreshMembersEventArgs refreshMembersEventArgs)
    {
        var membersToAdd = new List<Member>();

        membersToAdd.AddRange(MemberHelper.GetMembersFromRelatedMemberDimensionForReport(report, Dimension, refreshMembersEventArgs.AllowReadCache, refreshMembersEventArgs.CancellationToken));
        membersToAdd.AddRange(DimensionViewModel.Members.Where(m => m != this && !(m is MemberSetVariableMemberViewModel)).Select(m => (Member)m.Member));

        membersToAdd.OrderBy(m => m.CodeValue).ForEach(m => refreshMembersEventArgs.MembersInDimension.Add(m));
    }

    /// <summary>
    /// doneMembers makes sure each variable is updated at most once per chain. For example, if A
    /// relates to B and B to A, updating A marks A, then updates B; A then appears again as B's
    /// dependent and is skipped, so the recursion ends.
    /// </summary>
    public void UpdateEffectiveMember(HashSet<RelatedMemberVariableMember> doneMembers)
    {
        if (!doneMembers.Contains(member))
        {
            doneMembers.Add(member);

            // The plugin first stores this variable's effective member on the model, so that
            // dependents updated below compute from the new value.
            variablesPlugin.SetEffectiveMember(member);

            // Sets the field rather than the property, which avoids rerunning the setter and
            // recursing; notifications are raised at the end.
            relatedMember = member.RelatedMember != null ? new MemberViewModel(member.RelatedMember) : null;
            // Keyed by model member, so each view model must wrap a distinct member, because
            // ToDictionary throws on duplicate keys.
            var variableViewModels = DimensionViewModel.AllMembers.OfType<RelatedMemberVariableViewModel>().ToDictionary(m => m.member);
            var dependencyCalc = new Core.Olap.Reports.Variables.RelatedMemberVariableDependencyCalculator(variableViewModels.Keys);
            foreach (var dependent in dependencyCalc.Dependents(member))
                variableViewModels[dependent].UpdateEffectiveMember(doneMembers);

            RaisePropertyChanged(() => DisplayValue);
            RaisePropertyChanged(() => RelatedMember);
            RaisePropertyChanged(() => RelatedMembersMember);
        }
    }

    public override IEnumerable<ValidationMessage> Validate(IEnumerable<VariableMemberViewModel> allVariableMembers)
    {
        // Adds the related-member check, run against the full variable list, to the base messages
        // as an error.
        var messages = base.Validate(allVariableMembers).ToList();

        ValidateRelatedMember(allVariableMembers);
        if (!string.IsNullOrWhiteSpace(RelatedMemberValidationMessage))
        {
            messages.Add(new ValidationMessage
            {
                Level = ValidationLevel.Error,
                Message = RelatedMemberValidationMessage,
                ValidatedObject = this,
            });
        }

        return messages.AsEnumerable();
    }

    public override bool ValidateVariantType(VariantType variantType)
    {
        return true;
    }

    public override bool IsSubscribedFromLibrary
    {
        get { return isSubscribedFromLibrary; }
        set
        {
            if (IsSubscribedFromLibrary != value)
            {
                isSubscribedFromLibrary = value;
                RaisePropertyChanged(() => IsSubscribedFromLibrary);
            }
        }
    }

    public bool SubscriptionStatusChanged
    {
        get
        {
            return wasOriginallySubscribed != isSubscribedFromLibrary;
        }
    }

    public Guid Id
    {
        get { return member.Id; }
    }

    public Core.Olap.Library.ILibraryObject LibraryObject
    {
        get { return libraryObject; }
    }

    public void RegenerateLibraryObjectId()
    {
        // Does nothing when the member is null.
        member?.RegenerateLibraryObjectId();
    }

    private void ValidateRelatedMember()
    {
        if (RelatedMember == null)
        {
            RelatedMemberValidationMessage = "The related member is required.";
        }
        else
        {
            RelatedMemberValidationMessage = null;
        }
    }

    /// <summary>
    /// Runs the required-member check first, and only then checks variable references.
    /// </summary>
    private void ValidateRelatedMember(IEnumerable<VariableMemberViewModel> allVariableMembers)
    {
        ValidateRelatedMember();
        if (RelatedMemberValidationMessage == null)
        {
            // Not null here, because the message is null only when RelatedMember is set.
            var other = RelatedMember.Member;
            var otherVar = other as RelatedMemberVariableMember;

            if (otherVar != null)
            {
                // Now check if the related member exists in the rest of the dimension. Can happen if we've renamed a related member in the list.
                var foundVar = allVariableMembers.Any(vm => vm.Member.UniqueName == otherVar.UniqueName);
                if (!foundVar)
                {
                    RelatedMemberValidationMessage = "Variable '" + Name + "' depends on variable member '" + otherVar.Name + "' which has been deleted or renamed.";
                }
            }
        }
    }

    protected override void ValidateName()
    {
        base.ValidateName();

        // The space rule is applied only when base validation passed, so a base message always
        // takes precedence.
        if (string.IsNullOrEmpty(NameValidationMessage))
        {
            if (Name.StartsWith(" ") || Name.EndsWith(" "))
            {
                NameValidationMessage = "Spaces are not allowed at the start or end of variable names.";
            }
        }
    }

    private void ValidateCaption()
    {
    }

    private void OnOffsetSkipMembersChanged(object sender, SelectionChangedEventArgs e)
    {
        // Any change to the members to skip recomputes the effective member of this variable and
        // of its dependents.
        UpdateEffectiveMember(new HashSet<RelatedMemberVariableMember>());
    }

    #endregion Public methods
}
