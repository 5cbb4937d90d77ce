/*
 * Backs the dialog that edits a scenario's restrictions. Initialize must run first: it stores the
 * report and user group hierarchy used by the add command and fills PlanningScopeViewModels with
 * copies of the scenario's scopes. The add, edit and delete commands change only that collection.
 * Each add or edit goes through a modal dialog that validates on its button click, and the owning
 * scenario takes the collection when the outer dialog is confirmed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.UserGroups;
using QuasaRia.UI.WPF.Views.Planning;

namespace QuasaRia.UI.WPF.ViewModels.Planning
{
    public class PlanningScopesViewModel : QuasaRiaViewModel
    {
        public PlanningScopeViewModel SelectedPlanningScopeViewModel
        {
            get { return selectedPlanningScopeViewModel; }
            set
            {
                if (selectedPlanningScopeViewModel != value)
                {
                    selectedPlanningScopeViewModel = value;
                    RaisePropertyChanged(() => SelectedPlanningScopeViewModel);
                }
            }
        }

        public RelayCommand AddPlanningScopeCommand { get; private set; }
        public RelayCommand EditPlanningScopeCommand { get; private set; }
        public RelayCommand DeletePlanningScopeCommand { get; private set; }
        /// <summary>
        /// Starts empty; Initialize appends to it rather than replacing it.
        /// </summary>
        public ObservableCollection<PlanningScopeViewModel> PlanningScopeViewModels { get; private set; } = new ObservableCollection<PlanningScopeViewModel>();

        public PlanningScopesViewModel()
        {
            AddPlanningScopeCommand = new RelayCommand("Add Restriction", new ClaimTypes().Unsecured, p => AddPlanningScope());
            EditPlanningScopeCommand = new RelayCommand("Edit Restriction", new ClaimTypes().Unsecured, p => EditPlanningScope(p));
            DeletePlanningScopeCommand = new RelayCommand("Delete Restriction", new ClaimTypes().Unsecured, p => DeletePlanningScope(p));
        }

        public void Initialize(OlapReport report, UserGroupHierarchy userGroupHierarchy, PlanningScenarioViewModel scenario)
        {
            this.report = report;
            this.userGroupHierarchy = userGroupHierarchy;

            foreach (var scopeViewModel in scenario.Scopes)
            {
                var scope = new PlanningScopeViewModel(report, scopeViewModel);
                PlanningScopeViewModels.Add(scope);
            }

            // Selects the first scope, or null when the scenario has none.
            SelectedPlanningScopeViewModel = PlanningScopeViewModels.FirstOrDefault();
        }

        private void AddPlanningScope()
        {
            using (new QuasaRiaWaitCursor())
            {
                // A new scope is added to the list only when its dialog is confirmed.
                var planningScopeViewModel = new PlanningScopeViewModel(report, userGroupHierarchy, new PlanningScope());

                if (ShowPlanningScopeView(planningScopeViewModel, true))
                {
                    PlanningScopeViewModels.Add(planningScopeViewModel);
                }
            }
        }

        private void EditPlanningScope(object parameter)
        {
            using (new QuasaRiaWaitCursor())
            {
                var planningScopeViewModel = (PlanningScopeViewModel)parameter;
                // The dialog edits a copy, so cancelling leaves the listed scope unchanged. On OK,
                // the result is copied back only when AreEquivalent finds it differs from the
                // original.
                var editablePlanningScopeViewModel = new PlanningScopeViewModel(report, planningScopeViewModel);
                if (ShowPlanningScopeView(editablePlanningScopeViewModel, false))
                {
                    var originalPlanningScope = planningScopeViewModel.ToPlanningScope();
                    var newPlanningScope = editablePlanningScopeViewModel.ToPlanningScope();
                    if (!originalPlanningScope.AreEquivalent(newPlanningScope))
                    {
                        planningScopeViewModel.CopyFrom(editablePlanningScopeViewModel);
                    }
                }
            }
        }

        private void DeletePlanningScope(object parameter)
        {
            var planningScopeViewModel = (PlanningScopeViewModel)parameter;
            PlanningScopeViewModels.Remove(planningScopeViewModel);
            // Selection moves to the first remaining scope, or null when the list is empty.
            SelectedPlanningScopeViewModel = PlanningScopeViewModels.FirstOrDefault();
        }

        private static bool ShowPlanningScopeView(PlanningScopeViewModel planningScopeViewModel, bool isNew)
        {
            var factory = IocContainer.Instance.Get<UIFactory>();
            var view = IocContainer.Instance.Get<PlanningScopeView>();
            view.ViewModel = planningScopeViewModel;
            var title = isNew ? "Add Restriction" : "Edit Restriction";

            // Runs on the dialog's button click. Any validation message keeps the dialog open, and
            // an exception from Validate is shown and also keeps it open.
            void HandleButtonClick(object s, ButtonClickEventArgs a)
            {
                try
                {
                    a.ValidationMessages = view.ViewModel.Validate();
                    a.CanContinue = !a.HasMessage;
                }
                catch (System.Exception ex)
                {
                    factory.ShowErrorDialog(ex, null);
                    a.CanContinue = false;
                }
            }

            var okApplied = factory.ShowModalView(view, title, HandleButtonClick);

            // Save runs only on OK, after validation has passed.
            if (okApplied)
            {
                planningScopeViewModel.Save();
            }

            return okApplied;
        }

        private QuasaRia.Core.Reports.Olap.OlapReport report;
        private UserGroupHierarchy userGroupHierarchy;
        private PlanningScopeViewModel selectedPlanningScopeViewModel;
    }
}
