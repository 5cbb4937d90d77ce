/*
 * Edits a planning scope, which pairs a set of user-group ids with a compound selection on a
 * report. User groups are shown through a UserGroupHierarchy whose checked state follows
 * UserGroupIds. Save copies the checked groups back into UserGroupIds, and Validate requires at
 * least one checked group plus a valid selection. Both constructors and CopyFrom clone the source
 * selection before wrapping it, so the wrapped selection is a separate object from the source's.
 * ToPlanningScope turns the current state back into a PlanningScope.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Generic.UserGroups;
using QuasaRia.UI.WPF.ViewModels.Selections;
using System;
using System.Linq;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.ViewModels.Planning
{
    public class PlanningScopeViewModel : QuasaRiaViewModel
	{
		private GroupViewModel rootGroup;
		public GroupViewModel RootGroup
		{
			get
			{
				return rootGroup; 
			}
			set
			{
				if (value != rootGroup)
				{
					rootGroup = value;
					RaisePropertyChanged("rootGroup");
				}
			}
		}

        private List<Guid> userGroupIds;
        public List<Guid> UserGroupIds
        {
            get
            {
                return userGroupIds;
            }
            set
            {
                userGroupIds = value;
                // Requires userGroupHierarchy to be assigned first, which is why each constructor
                // sets it before UserGroupIds.
                userGroupHierarchy.UpdateIsChecked(userGroupIds);
                RaisePropertyChanged(() => UserGroupIds);
                RaisePropertyChanged(() => UserGroupNamesDisplay);
            }
        }
        /// <summary>
        /// Ids are mapped to groups and sorted, then their names are joined with ", "; an id that
        /// resolves to no group gives a null name, which is passed on to the join.
        /// </summary>
        public string UserGroupNamesDisplay { get { return userGroupIds.Select(id => userGroupHierarchy.UserGroupForId(id)).OrderBy(ug => ug).Select(ug=>ug?.Name).JoinNonNullOrWhitespace(", "); } }

        private CompoundSelectionViewModel selection;
        public CompoundSelectionViewModel Selection
        {
            get
            {
                return selection;
            }
            set
            {
                selection = value;
                RaisePropertyChanged(() => Selection);
                RaisePropertyChanged(()=>SelectionsDisplay);
            }
        }

        private SelectionsViewModel selections;

        public SelectionsViewModel Selections
        {
            get
            {
                return selections;
            }

            set
            {
                selections = value;
                RaisePropertyChanged(() => this.Selections);
            }
        }
        public string SelectionsDisplay
        {
            get
            {
                return selection != null ? this.selection.ToString() : "None";
            }
        }
        private readonly UserGroupHierarchy userGroupHierarchy;
        private OlapReport report;

        public PlanningScopeViewModel(OlapReport report, PlanningScopeViewModel copyMe)
		{
			// The hierarchy is shared with copyMe, not copied, so checking a group through either
			// view model changes the same hierarchy.
			this.userGroupHierarchy = copyMe.userGroupHierarchy;
			RootGroup = userGroupHierarchy.RootGroup;
			// Assigns the same list instance that copyMe holds.
			this.UserGroupIds = copyMe.UserGroupIds;
            var sel = (CompoundSelection)copyMe.Selection.Selection?.Clone() ?? new CompoundSelection();
            this.InitializeSelection(report, sel);
		}

        public PlanningScopeViewModel(OlapReport report, UserGroupHierarchy userGroupHierarchy, PlanningScope planningScope)
        {
            this.userGroupHierarchy = userGroupHierarchy;
            RootGroup = userGroupHierarchy.RootGroup;
            this.UserGroupIds = new List<Guid>(planningScope.UserGroupIds);
            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            var eventArgs = new OlapResetNonPersistablesEventArgs(report, securityInfo);
            var sel = (CompoundSelection) planningScope.Selection?.Clone();
            // The scope's selection is replaced by an empty one when it is missing or when
            // ResetNonPersistables returns false for this report and the current security info.
            if (sel == null || !sel.ResetNonPersistables(eventArgs))
            {
                sel = new CompoundSelection();
            }
            InitializeSelection(report, sel);
        }

        public PlanningScopeViewModel CopyFrom(PlanningScopeViewModel original)
        {
            this.UserGroupIds = original.UserGroupIds;
            // Clones the original's selection into a new selection view model and list, and does not
            // re-check the hierarchy from the selection.
            var sel = (CompoundSelection)original.Selection.Selection?.Clone() ?? new CompoundSelection();
            // The report used here is the one stored by the earlier InitializeSelection call from
            // a constructor.
            this.InitializeSelection(report, sel);
            RaisePropertyChanged(() => Selection);
            RaisePropertyChanged(() => SelectionsDisplay);
            return this;
        }

        public PlanningScope ToPlanningScope()
        {
            // Hands out the live list and selection objects without copying them.
            return new PlanningScope{UserGroupIds = UserGroupIds, Selection = Selection.Selection};
        }
        public IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> errMsgs = new List<ValidationMessage>();
            // Reads the hierarchy's checked state rather than UserGroupIds, so checks that have
            // not been saved yet are counted.
            if (!userGroupHierarchy.CheckedUserGroups.Any())
            {
                errMsgs.Add(ValidationMessage.Error("At least one user or group must be selected."));

            }
            // Validate must run before HasValidationErrors is read.
            Selection.Validate();
            if (Selection.HasValidationErrors)
            {
                errMsgs.AddRange(Selection.ValidationErrors.Select(s=>ValidationMessage.Error(s)));
            }
            return errMsgs;
        }

        public void Save()
        {
            // Writes the field instead of using the setter, so UpdateIsChecked is not run again
            // against the hierarchy this list was just read from.
            userGroupIds = userGroupHierarchy.CheckedUserGroups.Select(ug => ug.Id).ToList();
            RaisePropertyChanged(() => UserGroupIds);
            RaisePropertyChanged(() => UserGroupNamesDisplay);
        }

        private void InitializeSelection(OlapReport report, ISelection sel)
        {
            this.report = report;
            // Assigns the field directly and raises no notification; CopyFrom raises the Selection
            // and SelectionsDisplay notifications itself afterwards.
            this.selection = (CompoundSelectionViewModel)SelectionViewModel.Create(sel,
                report, Core.Controls.ControlType.ActualsController);
            var availableDims = report.AvailableDimensions();
            selection.UpdateAvailableDimensions(availableDims);
            selection.IsRoot = true;
            // A new SelectionsViewModel holding only this root selection replaces any previous
            // one.
            Selections =
                new SelectionsViewModel(report, true)
                    {
                        CanEditVariables = false,
                        CanModifySelectionOrder = false
                    };
            Selections.Selections.Add(selection);
        }

    }
}
