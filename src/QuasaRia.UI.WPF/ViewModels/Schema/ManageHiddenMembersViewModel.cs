/*
 * Backs a dialog for hiding and unhiding a report's dimension members. SetReport loads the
 * report's data, measures and lookup dimensions, plus the members its SchemaPlugin already hides.
 * The user then moves members between the selected dimension's visible list and HiddenMembers, and
 * Save hands the hidden set back to the plugin. A refresh builds the visible list from the schema
 * plus the members unhidden in this session, minus anything hidden. Each single hide or unhide
 * raises OnVisibleMembersChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Schema
{
    public class ManageHiddenMembersViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Members unhidden during this session, grouped by dimension. RefreshVisibleMembers unions
        /// them into the schema's list, and HideMember takes them out again.
        /// </summary>
        private readonly MultiValueDictionary<Dimension, Member> visibleMembersByDimension = new MultiValueDictionary<Dimension, Member>();
        private OlapReport report;
        private DimensionViewModel selectedDimension;
        private Member selectedHiddenMember;
        public ObservableCollection<DimensionViewModel> ReportDimensions { get; } = new ObservableCollection<DimensionViewModel>();
        public ObservableCollection<MemberViewModel> VisibleMembersInDimension { get; } = new ObservableCollection<MemberViewModel>();
        public OlapReport Report => report;
        public ObservableCollection<Member> HiddenMembers { get; } = new ObservableCollection<Member>();
        /// <summary>
        /// Raised once per member moved, so hiding a list of three members raises it three times.
        /// </summary>
        public event EventHandler OnVisibleMembersChanged;

        public IEnumerable<MemberViewModel> SelectedVisibleMembers { get; set; }

        public bool HasSelectedDimension => selectedDimension != null;
        public DimensionViewModel SelectedDimension
        {
            get => selectedDimension;
            set
            {
                if (selectedDimension != value)
                {
                    this.selectedDimension = value;
                    this.RaisePropertyChanged(() => SelectedDimension);
                    this.RaisePropertyChanged(() => HasSelectedDimension);
                }
            }
        }
        #region Public Methods

        /// <summary>
        /// Only the "Dimension" column is handled; any other name leaves the list unchanged. Within
        /// one caption, members stay in ascending CodeValue order in either direction.
        /// </summary>
        internal void Sort(string column, ListSortDirection newDir)
        {
            if (column == "Dimension")
            {
                var sorted = newDir == ListSortDirection.Ascending
                    ? HiddenMembers.OrderBy(m => m.Dimension.Caption).ThenBy(m => m.CodeValue)
                    : HiddenMembers.OrderByDescending(m => m.Dimension.Caption).ThenBy(m => m.CodeValue);

                // The query is lazy over HiddenMembers, so it is materialised before Clear.
                // Otherwise clearing would empty the source, and nothing would be added back.
                var sortedItems = sorted.ToList();

                HiddenMembers.Clear();
                sortedItems.ForEach(HiddenMembers.Add);
            }
        }
        #endregion

        public bool HasSelectedHiddenMember => selectedHiddenMember != null;
        public Member SelectedHiddenMember
        {
            get => selectedHiddenMember;
            set
            {
                if (selectedHiddenMember != value)
                {
                    this.selectedHiddenMember = value;
                    this.RaisePropertyChanged(() => SelectedHiddenMember);
                    this.RaisePropertyChanged(() => HasSelectedHiddenMember);
                }
            }
        }
        public RelayCommand UnhideMemberCommand { get; private set; }
        public RelayCommand HideMembersCommand { get; private set; }
        public RelayCommand RefreshVisibleMembersCommand { get; private set; }
        public RelayCommand MemberDoubleClickedCommand { get; private set; }

        public ManageHiddenMembersViewModel()
        {
            var entireReport = new ClaimTypes().Unsecured;
            this.UnhideMemberCommand = new RelayCommand(toolTip: "Unhide Member", claimType: entireReport, execute: UnhideMember);
            this.HideMembersCommand = new RelayCommand(toolTip: "Hide Members", claimType: entireReport, execute: p => HideMembers());
            this.RefreshVisibleMembersCommand = new RelayCommand(toolTip: "Refresh Members", claimType: entireReport, execute: RefreshVisibleMembers, canExecute: p => HasSelectedDimension);
            this.MemberDoubleClickedCommand = new RelayCommand(toolTip: "Hide Member", claimType: entireReport, execute: MemberDoubleClicked);
        }

        /// <summary>
        /// Only DataDimension, MeasuresDimension and LookupDimension instances are offered, sorted
        /// by caption. Hidden members are read from the SchemaPlugin only if one exists; without
        /// it, the hidden list starts empty.
        /// </summary>
        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, "report");

            this.report = report;
            this.ReportDimensions.Clear();
            var dimensions = report.AvailableDimensions().ToList();

            var schemaPlugin = report.PluginManager.GetIfExists<SchemaPlugin>();

            var visibleDimensions = dimensions
                .Where(d => d is DataDimension || d is MeasuresDimension || d is LookupDimension)
                .OrderBy(d => d.Caption);

            this.ReportDimensions.AddRange(visibleDimensions.Select(d => DimensionViewModel.Create(d, false, null)));

            this.HiddenMembers.Clear();
            if (schemaPlugin != null)
            {
                var hiddenMembers = schemaPlugin.HiddenMembers.OrderBy(m => m.Dimension.Caption);

                foreach (var member in hiddenMembers)
                {
                    this.HiddenMembers.Add(member);
                }
            }
        }

        /// <summary>
        /// With hidden members, Get is used to obtain the plugin; with none, GetIfExists is used.
        /// An existing plugin therefore still receives the empty list, and nothing is called when
        /// there is no plugin.
        /// </summary>
        public void Save()
        {
            var plugin = (HiddenMembers.Any() ? report.PluginManager.Get<SchemaPlugin>() : report.PluginManager.GetIfExists<SchemaPlugin>());
            plugin?.HideMembers(HiddenMembers);
        }

        /// <summary>
        /// Does nothing without a selection. The selection is copied to a list first so that
        /// removals made by HideMember during the loop do not disturb the enumeration.
        /// </summary>
        private void HideMembers()
        {
            var visibleMembers = SelectedVisibleMembers;
            if (visibleMembers == null)
                return;

            visibleMembers.ToList().ForEach(m => HideMember(m));
        }

        /// <summary>
        /// Moves one member. Its view model leaves the visible pane, the member joins
        /// HiddenMembers, and it is dropped from the session's unhidden set so a later refresh does
        /// not add it back.
        /// </summary>
        private void HideMember(MemberViewModel memberViewModel)
        {
            var member = memberViewModel.Member;
            this.VisibleMembersInDimension.Remove(memberViewModel);

            this.HiddenMembers.Add(member);
            visibleMembersByDimension.Remove(member.Dimension, member);

            this.OnVisibleMembersChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Command entry point. The parameter must be a Member, because the cast throws for any
        /// other type.
        /// </summary>
        private void UnhideMember(object parameter)
        {
            UnhideMember((Member)parameter);
        }

        /// <summary>
        /// Reverse of HideMember. The member leaves HiddenMembers, gets a new view model in the
        /// visible pane, and is recorded so that refreshes keep it even if the schema query does
        /// not return it.
        /// </summary>
        private void UnhideMember(Member member)
        {
            this.HiddenMembers.Remove(member);
            this.VisibleMembersInDimension.Add(new MemberViewModel(member));
            visibleMembersByDimension.Add(member.Dimension, member);

            this.OnVisibleMembersChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Accepts a single MemberViewModel or a List of them; other parameter types are ignored.
        /// The list is copied before looping so that changes made while hiding do not disturb the
        /// enumeration.
        /// </summary>
        private void MemberDoubleClicked(object parameter)
        {
            if (parameter is MemberViewModel memberToHide)
                HideMember(memberToHide);

            if (parameter is List<MemberViewModel> memberListToHide)
            {
                foreach (MemberViewModel item in memberListToHide.ToList())
                    HideMember(item);
            }
        }

        /// <summary>
        /// Fills args.MembersInDimension for the selected dimension and does nothing without one.
        /// The parameter must be RefreshMembersEventArgs. Its cancellation token and AllowReadCache
        /// flag are passed into the member query, which uses no selections.
        /// </summary>
        private void RefreshVisibleMembers(object parameter)
        {
            RefreshMembersEventArgs args = (RefreshMembersEventArgs)parameter;

            if (SelectedDimension != null)
            {
                var visibleMembers = visibleMembersByDimension[SelectedDimension.Dimension];
                var getArgs = new GetMembersArgs(report.CubeUniqueName, selectedDimension.Dimension, Enumerable.Empty<QuasaRia.Core.Olap.Selections.ISelection>(), args.CancellationToken)
                {
                    AllowReadCache = args.AllowReadCache
                };

                var allMembers = new List<Member>();
                // Union drops duplicates when the schema also returns a member that was unhidden
                // in this session.
                allMembers.AddRange(report.Schema.GetMembers(getArgs).Union(visibleMembers));

                // Applied to the merged list before hidden members are removed.
                QuasaRia.SharedClientServices.MemberSelection.MemberHelper.HandleConstantMembers(allMembers, selectedDimension.Dimension);

                // Matches by CodeValue rather than by instance and removes every match, so a
                // hidden member is filtered out even when the schema returns a different object
                // for it.
                foreach (var member in HiddenMembers)
                {
                    var membersToRemove = new List<Member>(allMembers.Where(m => m.CodeValue == member.CodeValue));
                    membersToRemove.ForEach(m => allMembers.Remove(m));
                }

                // Only dimension, attribute and measure members are added, in CodeValue order.
                // Anything else left in the list by the query or by HandleConstantMembers is
                // skipped.
                allMembers.OrderBy(m => m.CodeValue).Where(m => m is DimensionMember || m is AttributeMember || m is MeasureMember)
                    .ForEach(m => args.MembersInDimension.Add(m));
            }
        }
    }
}
