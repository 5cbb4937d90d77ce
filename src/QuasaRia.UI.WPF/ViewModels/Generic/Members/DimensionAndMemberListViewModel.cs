/*
 * Backs a two-part picker in which the user chooses a dimension of an OLAP report and then browses
 * its members. Initialise stores the report and fills AvailableDimensions. Choosing a dimension
 * clears SelectedMembers, and the view runs RefreshMembersCommand with RefreshMembersEventArgs to
 * load that dimension's members, filtered by the report's other selections. A double-click hands
 * the first selected member to SelectionAction. Initialise must run before the commands, because
 * the member query reads the stored report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Members
{
    public class DimensionAndMemberListViewModel : QuasaRiaViewModel
    {
        private OlapReport report;
        private DimensionViewModel selectedDimension;
        protected IEnumerable<MemberViewModel> selectedMembers;
        /// <summary>
        /// Callback invoked on a member double-click; while it is null, double-clicks do nothing.
        /// </summary>
        private Action<Member> selectionAction;
        private bool visible;

        public ObservableCollection<DimensionViewModel> AvailableDimensions { get; } = new ObservableCollection<DimensionViewModel>();

        public OlapReport Report
        {
            get => report;
            set
            {
                if (report != value)
                {
                    report = value;
                    RaisePropertyChanged(() => Report);
                }
            }
        }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    RaisePropertyChanged(() => Visible);
                }
            }
        }

        public DimensionViewModel SelectedDimension
        {
            get => selectedDimension;
            set
            {
                if (selectedDimension != value)
                {
                    selectedDimension = value;
                    // Members of the previous dimension never carry over: every change, including
                    // a change to null, replaces the selection with a fresh empty list.
                    SelectedMembers = new List<MemberViewModel>();
                    RaisePropertyChanged(() => SelectedDimension);
                }
            }
        }

        public IEnumerable<MemberViewModel> SelectedMembers
        {
            get => selectedMembers;
            set
            {
                if (selectedMembers != value)
                {
                    selectedMembers = value;
                    RaisePropertyChanged(() => SelectedMembers);
                }
            }
        }

        public RelayCommand RefreshMembersCommand { get; private set; }

        public RelayCommand MemberDoubleClickedCommand { get; private set; }

        public Action<Member> SelectionAction
        {
            get => selectionAction;
            set => selectionAction = value;
        }

        public DimensionAndMemberListViewModel()
        {
            var claimTypes = new ClaimTypes();
            // Refresh can only execute while a dimension is selected; the double-click command has
            // no can-execute check.
            RefreshMembersCommand = new RelayCommand("Refresh Members", claimTypes.Unsecured, p => RefreshMembersInSelectedDimension(p), p => SelectedDimension != null);
            MemberDoubleClickedCommand = new RelayCommand("Member DoubleClicked", claimTypes.Unsecured, p => MemberDoubleClicked(p), null);
        }

        public void Initialise(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));

            Report = report;

            PopulateAvailableDimensions();
        }

        public void PopulateAvailableDimensions()
        {
            var availableDimensions = GetDimensionList(report);

            AvailableDimensions.Clear();
            foreach (var dimension in availableDimensions)
            {
                var dimensionViewModel = DimensionViewModel.Create(dimension, false, null);
                AvailableDimensions.Add(dimensionViewModel);
            }
        }

        public void RefreshMemberList()
        {
            // The setter ignores an unchanged value, so the dimension is cleared and then
            // restored. This gives bound views two change notifications and an emptied member
            // selection.
            DimensionViewModel existingTreeDimension = SelectedDimension;
            SelectedDimension = null;
            SelectedDimension = existingTreeDimension;
        }

        protected virtual IEnumerable<Dimension> GetDimensionList(OlapReport report)
        {
            return report.AvailableDimensions();
        }

        protected virtual List<Member> GetMemberList(List<Core.Olap.Selections.ISelection> selections, CancellationToken cancellationToken)
        {
            // Reads the stored report and selectedDimension, so Initialise and a dimension choice
            // must come first; the cancellation token is passed through to the schema query.
            var getMembersArgs = new GetMembersArgs(report.CubeUniqueName, selectedDimension.Dimension, selections, cancellationToken);
            List<Member> allMembersInDimension = report.Schema.GetMembers(getMembersArgs).ToList();

            MemberHelper.HandleConstantMembers(allMembersInDimension, selectedDimension.Dimension);

            // Only visible members are returned, ordered by CodeValue; hidden members are still
            // passed through the constant-member handling above.
            return allMembersInDimension.Where(m => m.Visible).OrderBy(m => m.CodeValue).ToList();
        }

        private void RefreshMembersInSelectedDimension(object parameter)
        {
            // The command parameter must be a RefreshMembersEventArgs that carries the target
            // collection and the cancellation token.
            var args = (RefreshMembersEventArgs)parameter;

            try
            {
                var allSelectionsToApply = report.Selections.SelectionsInOrder().ToList();
                if (SelectedDimension != null)
                {
                    // Selections on the chosen dimension itself are dropped, so its list is
                    // filtered only by the other dimensions. For example, with selections on
                    // Region and Product and Region chosen, only the Product selection applies.
                    allSelectionsToApply.RemoveAll(s => s.ContainsDimension(SelectedDimension.Dimension));
                    var newMemberList = new List<Member>(GetMemberList(allSelectionsToApply, args.CancellationToken));
                    // Members are appended to the collection supplied by the caller, not to a
                    // property of this view model.
                    newMemberList.ForEach(m => args.MembersInDimension.Add(m));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and then rethrown unchanged, so the caller still sees it.
                IocContainer.Instance.Get<IOldLogger>().Error<DimensionAndMemberListViewModel>(ex.Message, ex);
                throw;
            }
        }

        private void MemberDoubleClicked(object parameter)
        {
            var selectedMembers = (IEnumerable<MemberViewModel>)parameter;

            // An empty selection or a missing SelectionAction makes the double-click a no-op.
            if (selectedMembers.Any() && selectionAction != null)
            {
                DoSelectionAction(selectedMembers);
            }
        }

        private void DoSelectionAction(IEnumerable<MemberViewModel> selectedMembers)
        {
            // Only the first member of a multiple selection is passed on.
            selectionAction(selectedMembers.First().Member);
        }
    }
}
