/*
 * Backs a two-list picker dialog for choosing members of one OLAP dimension in a report. The view
 * fills the available list through RefreshMembersCommand, the user highlights entries there
 * (SelectedAvailableMembers) and moves them into SelectedMembers by command or double-click, then
 * can reorder or remove them. SelectedMembers is the state that the add, remove and move commands
 * edit, and GetSelectedMembers reads it back as plain members. MemberSelectionMode decides whether
 * adding replaces the current choice or appends to it, and MemberFilter, when set, narrows what a
 * refresh loads. Validate gives a one-time hint when the user highlighted something but never
 * moved it across.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.Models.Selections.Members;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Selections;
using Humanizer;
using SelectionMode = QuasaRia.Core.Olap.Selections.SelectionMode;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    public class MemberSelectionViewModel : QuasaRiaViewModel, ISelectMembersViewModel
    {
        #region Data

        /// <summary>
        /// Report and dimension the picker works on; the constructor rejects null for both, and
        /// they feed the titles, the advisory check and member loading.
        /// </summary>
        protected OlapReport report;
        protected Dimension dimension;

        private DimensionViewModel dimensionVM;
        private IEnumerable<MemberViewModel> selectedAvailableMembers = new List<MemberViewModel>();

        /// <summary>
        /// Count of non-null members passed to the constructor; Validate only gives its hint when
        /// this started at zero.
        /// </summary>
        private int numberOfInitialSelections;
        /// <summary>
        /// Set once the hint has been produced, so Validate returns it at most once per instance.
        /// </summary>
        private bool helpDisplayed;

        #endregion Data

        /// <summary>
        /// Single makes AddMember clear SelectedMembers before adding, so a new pick replaces the
        /// previous one; other modes append.
        /// </summary>
        public SelectionMode MemberSelectionMode { get; set; }

        public bool ValueColumnFilteringOnThisDim { get; set; }

        public ObservableCollection<IMemberSelectionModel> SelectedMembers { get; private set; }

        /// <summary>
        /// Entries highlighted in the available list; SelectMembersCommand can execute only while
        /// this sequence is non-empty.
        /// </summary>
        public IEnumerable<MemberViewModel> SelectedAvailableMembers
        {
            get => selectedAvailableMembers;
            set
            {
                if (selectedAvailableMembers != value)
                {
                    selectedAvailableMembers = value;
                    RaisePropertyChanged(() => SelectedAvailableMembers);
                }
            }
        }

        /// <summary>
        /// Pluralizes the caption with Humanizer, so a dimension captioned "Product" gives
        /// "Available Products".
        /// </summary>
        public string AvailableMembersTitle
        {
            get { return "Available " + dimension.Caption.Pluralize(); }
        }

        public string SelectedMembersTitle
        {
            get { return "Selected " + dimension.Caption.Pluralize(); }
        }

        public RelayCommand RemoveMemberCommand { get; private set; }
        public RelayCommand RemoveAllMembersCommand { get; private set; }

        public RelayCommand MemberDoubleClickedCommand { get; private set; }

        public RelayCommand RefreshMembersCommand { get; set; }

        public RelayCommand SelectMembersCommand { get; private set; }

        public RelayCommand MoveMembersUpCommand { get; private set; }
        public RelayCommand MoveMembersDownCommand { get; private set; }

        public DimensionViewModel DimensionVM
        {
            get => dimensionVM;

            set
            {
                if (dimensionVM != value)
                {
                    dimensionVM = value;
                    RaisePropertyChanged(() => DimensionVM);
                }
            }
        }

        public OlapReport ReportVM => report;

        /// <summary>
        /// Optional predicate handed to member loading on each refresh; null is passed on as is.
        /// </summary>
        public System.Func<Member, bool> MemberFilter { get; set; }

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        /// <summary>
        /// Reads and writes the flag on the preference object resolved from the IoC container at
        /// every access, so the value is held there and not in this view model.
        /// </summary>
        public bool DisplayCalculationExpressions
        {
            get => IocContainer.Instance.Get<DisplayCalculationExpressionPreference>().DisplayCalcuationExpressions;
            set
            {
                if (DisplayCalculationExpressions != value)
                {
                    IocContainer.Instance.Get<DisplayCalculationExpressionPreference>()
                        .DisplayCalcuationExpressions = value;
                    RaisePropertyChanged(() => DisplayCalculationExpressions);
                }
            }
        }

        /// <summary>
        /// Each tuple holds a short heading and its longer text; AnyAdvisoryMessages is computed on
        /// read and raises no change notification of its own.
        /// </summary>
        public ObservableCollection<System.Tuple<string, string>> AdvisoryMessages { get; set; } =
            new ObservableCollection<System.Tuple<string, string>>();

        public bool AnyAdvisoryMessages => AdvisoryMessages.Any();

        public MemberSelectionViewModel(OlapReport report, Dimension dimension,
            IEnumerable<Member> selectedMembers)
        {
            Contract.RequiresNotNull(report, "report");
            Contract.RequiresNotNull(dimension, "dimension");
            Contract.RequiresNotNull(selectedMembers, "selectedMembers");

            this.report = report;
            this.dimension = dimension;

            DimensionVM = DimensionViewModel.Create(dimension, false);

            // When the dimension is among the across axis's allowed column dimensions, picked
            // members may be hidden by allowable value column rules, so a warning is added; the
            // Web application's wording points to a dialog tab, other applications get a general
            // note.
            if (report.AcrossAxis.AllowedColumns.Dimensions.Contains(dimension))
            {
                string advisoryMessage = ApplicationInfo.Instance.ApplicationCode == Core.Applications.QuasaRiaApplication.Web ?
                    $"If some selections don't appear on the grid as columns, go to the 'Allowable Value Columns' tab{System.Environment.NewLine}" +
                    "of the 'Rows and Columns' dialog to see if they are being filtered out." :
                    "If some selections don't appear on the grid as columns, they might be being filtered out by Allowable Value Columns rules.";
                AdvisoryMessages.Add(new System.Tuple<string, string>("Check allowable value column rules.", advisoryMessage));
            }

            // OfType drops nulls, so this matches the number of models the loop below creates.
            numberOfInitialSelections = selectedMembers.OfType<Member>().Count();

            SelectedMembers = new ObservableCollection<IMemberSelectionModel>();
            foreach (var member in selectedMembers)
            {
                if (member != null)
                {
                    SelectedMembers.Add(MemberSelectionModel.CreateSelectionModel(member));
                }
            }

            var claimType = new ClaimTypes().Unsecured;

            RemoveMemberCommand = new RelayCommand("Remove Member", claimType,
                p => RemoveSelectedMember((IMemberSelectionModel) p),
                p => CanRemoveSelectedMember((IMemberSelectionModel) p));
            RemoveAllMembersCommand = new RelayCommand("Remove All Members", claimType, p => RemoveAllSelectedMembers());
            RefreshMembersCommand = new RelayCommand("Refresh Members", claimType,
                p => RefreshMembersInSelectedDimension((RefreshMembersEventArgs) p));
            MemberDoubleClickedCommand =
                new RelayCommand("Member DoubleClicked", claimType, p => MemberDoubleClicked(p));
            SelectMembersCommand = new RelayCommand("Select Members", claimType, p => AddSelectedMembers(),
                p => SelectedAvailableMembers.Any());

            // Move commands act on right-hand entries flagged IsSelected and are enabled whenever
            // at least one is flagged.
            MoveMembersUpCommand = new RelayCommand("Move Members Up", claimType,
                p => MoveExpressionsUp(SelectedSelectedMembers()),
                p => { var members = SelectedSelectedMembers(); return members != null && members.Any(); });
            MoveMembersDownCommand = new RelayCommand("Move Members Down", claimType,
                p => MoveExpressionsDown(SelectedSelectedMembers()),
                p => { var members = SelectedSelectedMembers(); return members != null && members.Any(); });
        }

        public void AddSelectedMembers()
        {
            AddMembers(SelectedAvailableMembers);
        }

        public bool CanMoveExpressionsUp(IEnumerable<IMemberSelectionModel> members)
        {
            return SelectedMembers.CanMoveUp(members);
        }

        public void MoveExpressionsUp(IEnumerable<IMemberSelectionModel> members)
        {
            SelectedMembers.MoveUp(members);
        }

        public bool CanMoveExpressionsDown(IEnumerable<IMemberSelectionModel> members)
        {
            return SelectedMembers.CanMoveDown(members);
        }

        public void MoveExpressionsDown(IEnumerable<IMemberSelectionModel> members)
        {
            SelectedMembers.MoveDown(members);
        }

        public bool CanAddMembers()
        {
            return selectedAvailableMembers.Any();
        }

        /// <summary>
        /// Copies the input first, so a lazy sequence such as GetSelectedMembers, which reads
        /// SelectedMembers, is not enumerated while SelectedMembers grows. Unlike AddMember, this
        /// adds with no duplicate check and ignores MemberSelectionMode.
        /// </summary>
        public void SelectMembers(IEnumerable<Member> members)
        {
            foreach (var member in new List<Member>(members))
            {
                SelectedMembers.Add(MemberSelectionModel.CreateSelectionModel(member));
            }
        }

        public void RemoveSelectedMember(IMemberSelectionModel memberModel)
        {
            Contract.RequiresNotNull(memberModel, "memberModel");

            SelectedMembers.Remove(memberModel);
        }

        /// <summary>
        /// Removes one item at a time instead of calling Clear, so the collection raises a Remove
        /// notification per item rather than a single Reset.
        /// </summary>
        public void RemoveAllSelectedMembers()
        {
            // Iterate over a copy, because we're modifying the SelectedMembers collection.
            foreach (var memberModel in new List<IMemberSelectionModel>(SelectedMembers))
            {
                SelectedMembers.Remove(memberModel);
            }
        }

        /// <summary>
        /// Lets the available list hide members already picked: a member is unavailable when any
        /// selected model's Member contains it under exact related-variable comparison.
        /// </summary>
        public bool IsAvailable(Member member)
        {
            // Member is not available if it's already been selected
            return !SelectedMembers.Any(s => s.Member.Contains(member, RelatedMemberVariableComparison.Exact));
        }

        /// <summary>
        /// Example: a dialog opened with no members, nothing moved across and one entry highlighted
        /// on the left yields one Info message; the next call yields none because helpDisplayed is
        /// now true.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();
            if (!helpDisplayed && numberOfInitialSelections == 0 && SelectedMembers.Count() == 0 &&
                SelectedAvailableMembers.Count() > 0)
            {
                validationMessages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Info,
                    Message =
                        "If you meant to make a selection, move the chosen item on the left hand side to the right hand side."
                });
                helpDisplayed = true;
            }

            return validationMessages.AsEnumerable();
        }

        public UserControl CreateUserControl()
        {
            return new MemberSelectionView(this);
        }

        /// <summary>
        /// For a dimension captioned "Region", Single mode gives "Select an item for Region" and
        /// any other mode gives "Select items for Region".
        /// </summary>
        public string GetDialogTitle()
        {
            return MemberSelectionMode == SelectionMode.Single ? "Select an item for " + dimension.Caption
                : "Select items for " + dimension.Caption;
        }

        /// <summary>
        /// Returns a lazy projection, so enumerating it later reflects SelectedMembers as it is at
        /// that time.
        /// </summary>
        public IEnumerable<Member> GetSelectedMembers()
        {
            return SelectedMembers.Select(x => x.Member);
        }

        #region Helper methods

        private bool CanRemoveSelectedMember(IMemberSelectionModel selectedMember)
        {
            return selectedMember != null;
        }

        /// <summary>
        /// Fills the caller's MembersInDimension collection in place with the dimension's members
        /// for this report, passing on the inactive-member, cache and cancellation options from the
        /// args plus MemberFilter. The message panel is cleared first so an earlier error
        /// disappears; any exception is logged and shown in the panel instead of propagating, and
        /// members added before a failure are not removed.
        /// </summary>
        private void RefreshMembersInSelectedDimension(RefreshMembersEventArgs args)
        {
            try
            {
                MessagePanelViewModel.Clear();

                var membersInDimension = args.MembersInDimension;

                // Add all the members to the list
                MemberHelper
                    .GetMembersFromDimensionForReport(report, dimension, args.ExcludeInactiveMembers,
                                                      args.AllowReadCache, args.CancellationToken, MemberFilter)
                    .ForEach(m => membersInDimension.Add(m));
            }
            catch (Core.Olap.Schema.SchemaInterceptorException ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<MemberSelectionViewModel>(ex.Message, ex);
                MessagePanelViewModel.SetError(new[] {ex}, "An unexpected error occurred while fetching the items.");
            }
            catch (System.Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<MemberSelectionViewModel>(ex.Message, ex);
                MessagePanelViewModel.SetError(new[] {ex}, "An unexpected error occurred while fetching the items.");
            }
        }

        /// <summary>
        /// The double-click parameter must be a sequence of MemberViewModel; it goes through the
        /// same AddMembers path as the select command.
        /// </summary>
        private void MemberDoubleClicked(object parameter)
        {
            var members = (IEnumerable<MemberViewModel>) parameter;
            AddMembers(members);
        }

        /// <summary>
        /// Lazy filter of right-hand entries the view has flagged IsSelected; null only while
        /// SelectedMembers is unset.
        /// </summary>
        private IEnumerable<IMemberSelectionModel> SelectedSelectedMembers()
        {
            var selectedMembers = SelectedMembers;
            return selectedMembers?.Where(s => s.IsSelected);
        }

        /// <summary>
        /// In Single mode only the first entry is added, and an empty sequence makes First throw;
        /// otherwise each entry goes through AddMember and its duplicate check.
        /// </summary>
        private void AddMembers(IEnumerable<MemberViewModel> members)
        {
            if (MemberSelectionMode == SelectionMode.Single)
            {
                AddMember(members.First().Member);
            }
            else
            {
                members.ForEach(m => AddMember(m.Member));
            }
        }

        /// <summary>
        /// A member counts as already present when an existing entry has the same selection member
        /// and the same runtime type, so the same selection member under a different Member
        /// subclass becomes a separate entry. A duplicate leaves the list untouched even in Single
        /// mode.
        /// </summary>
        private void AddMember(Member member)
        {
            Contract.RequiresNotNull(member, "member");

            var selectionMember = member.SelectionMember();
            // Add the member to selected list if it is not already there.
            if (!SelectedMembers.Any(m => m.Member.SelectionMember() == selectionMember &&
                                          m.Member.GetType() == member.GetType()))
            {
                if (MemberSelectionMode == SelectionMode.Single)
                {
                    // Clear the collection, so there is only one member.
                    SelectedMembers.Clear();
                }

                // Add the member.
                SelectedMembers.Add(MemberSelectionModel.CreateSelectionModel(member));
            }
        }

        #endregion Helper methods
    }
}
