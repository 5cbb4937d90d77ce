/*
 * View model behind the planning scenario management screen. The constructor reads the admin claim
 * and a client setting to decide whether the clear-data and resync actions are allowed. It then
 * picks the first connection that has planning, loads descriptors for its licensed planning cubes,
 * and wraps each stored scenario in a PlanningScenarioViewModel. The add and edit actions open a
 * modal dialog, while delete and clear ask for confirmation first. Each action then calls
 * PlanningClientService synchronously and changes the observable collection only when the call
 * succeeds; failures are shown in MessagePanelViewModel. Scenario view models share the user group
 * hierarchy, the cube descriptors and a callback that lists the current scenario codes.
 */
#nullable disable
using QuasaRia.Core.Catalog.SerializedObjects.Planning;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.Planning;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Licencing;
using QuasaRia.UI.WPF.Models;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.ViewModels.Generic.UserGroups;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Planning;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.ViewModels.Planning
{
    public class PlanningScenariosViewModel : QuasaRiaViewModel
    {
        private readonly IDataProviderCollection dataProviderCollection;
        /// <summary>
        /// Set once in the constructor; true when at least one data provider exposes a
        /// PlanningDataProvider.
        /// </summary>
        private bool hasPlanningDataProviders;
        private readonly IPlanningSettingsProvider settingsProvider;
        private readonly PlanningClientService planningClientService;
        private PlanningScenarioViewModel selectedPlanningScenarioViewModel;

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        /// <summary>
        /// Collection of planning scenarios.
        /// </summary>
        public ObservableCollection<PlanningScenarioViewModel> PlanningScenarioViewModels { get; private set; } = new ObservableCollection<PlanningScenarioViewModel>();

        /// <summary>
        /// Currently selected scenario; it is reset to the first item after loading and after a
        /// delete.
        /// </summary>
        public PlanningScenarioViewModel SelectedPlanningScenarioViewModel
        {
            get
            {
                return selectedPlanningScenarioViewModel;
            }
            set
            {
                // Raises the change notification only when a different instance (or null) is
                // assigned.
                if (selectedPlanningScenarioViewModel != value)
                {
                    selectedPlanningScenarioViewModel = value;
                    RaisePropertyChanged(() => SelectedPlanningScenarioViewModel);
                }
            }
        }

        /// <summary>
        /// Stays null when no planning provider exists, because InitializeCubePlanningDescriptors
        /// is then never called.
        /// </summary>
        private IEnumerable<CubePlanningDescriptor> cubePlanningDescriptors;

        /// <summary>
        /// Checks if a planning scenario can be added at the moment
        /// </summary>
        public bool CanAddPlanningScenario
        {
            get
            {
                // The && short-circuits, so Any() is never called on the null descriptor
                // collection when there are no planning providers.
                return hasPlanningDataProviders && cubePlanningDescriptors.Any();
            }
        }

        /// <summary>
        /// Checks if the clear all planning data option can be used (allowed) at the moment.
        /// Need to have quasaRia admin claims and AdvancedFeaturesEnabled set to true in the client appsettings.
        /// </summary>
        public bool CanClearPlanningData { get; private set; }

        /// <summary>
        /// Checks if the resync master data option option can be used (allowed) at the moment
        /// Need to have quasaRia admin claims and AdvancedFeaturesEnabled set to true in the client appsettings.
        /// </summary>
        public bool CanResyncMasterData { get; private set; }

        /// <summary>
        /// ICommand used to add a new planning scenario
        /// </summary>
        public RelayCommand AddPlanningScenarioCommand { get; private set; }

        /// <summary>
        /// ICommand used to edit the planning scenario whose name is displayed on the underlying model (button)
        /// </summary>
        public RelayCommand EditPlanningScenarioCommand { get; private set; }

        /// <summary>
        /// ICommand used to delete the planning scenario whose name is displayed on the underlying model (button)
        /// </summary>
        public RelayCommand DeletePlanningScenarioCommand { get; private set; }

        /// <summary>
        /// ICommand used to clear (delete) all planning data
        /// </summary>
        public RelayCommand ClearPlanningDataCommand { get; private set; }

        /// <summary>
        /// ICommand used to resync master data
        /// </summary>
        public RelayCommand ResyncMasterDataCommand { get; private set; }

        /// <summary>
        /// Created only when planning cubes were found; otherwise it stays null and the add and
        /// edit paths would pass null to new scenario view models.
        /// </summary>
        private readonly UserGroupHierarchy userGroupHierarchy;

        public PlanningScenariosViewModel()
        {
            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            var appSettings = IocContainer.Instance.Get<IAppSettings>();
            // A missing setting counts as false, which disables both advanced actions.
            var advancedFeaturesEnabled = appSettings.Get<bool>("AdvancedFeaturesEnabled", false);
            // Computed once, so later changes to claims or settings do not affect the two flags
            // for the life of this instance.
            var isAllowed = AuthenticationHelper.IsQuasaRiaAdmin(securityInfo.ClaimsPrincipal) && advancedFeaturesEnabled;
            CanClearPlanningData = isAllowed;
            CanResyncMasterData = isAllowed;

            // Only add, clear and resync have can-execute predicates; edit and delete are always
            // enabled and rely on the bound parameter.
            AddPlanningScenarioCommand = new RelayCommand("Add Planning Scenario", new ClaimTypes().Unsecured,
                p => AddPlanningScenario(), p => CanAddPlanningScenario);

            EditPlanningScenarioCommand = new RelayCommand("Edit Planning Scenario", new ClaimTypes().Unsecured,
                p => EditPlanningScenario(p));

            DeletePlanningScenarioCommand = new RelayCommand("Delete Planning Scenario", new ClaimTypes().Unsecured,
                p => DeletePlanningScenario(p));

            ClearPlanningDataCommand = new RelayCommand("Delete All Planning Data", new ClaimTypes().Unsecured,
                p => ClearPlanningData(), p => CanClearPlanningData);

            ResyncMasterDataCommand = new RelayCommand("Resync Master Data", new ClaimTypes().Unsecured,
                p => ResyncMasterData(), p => CanResyncMasterData);

            dataProviderCollection = IocContainer.Instance.Get<IDataProviderCollection>();
            // Only the first provider with a non-null PlanningDataProvider is used, even if
            // several connections include planning.
            var planningDataProvider = dataProviderCollection.GetAll().FirstOrDefault(dp => dp.PlanningDataProvider != null)?.PlanningDataProvider;
            hasPlanningDataProviders = planningDataProvider != null;
            settingsProvider = IocContainer.Instance.Get<IPlanningSettingsProvider>();
            planningClientService = IocContainer.Instance.Get<PlanningClientService>();
            if (hasPlanningDataProviders)
            {
                using (new QuasaRiaWaitCursor())
                {
                    InitializeCubePlanningDescriptors(planningDataProvider);
                    // With no licensed planning cubes, an error box is shown and the scenario
                    // collection stays empty.
                    if (cubePlanningDescriptors.Any())
                    {
                        userGroupHierarchy = new UserGroupHierarchy();
                        InitializePlanningScenarioViewModels();
                    }
                    else
                    {
                        var uiFactory = IocContainer.Instance.Get<UIFactory>();
                        uiFactory.ShowMessageBox("No cubes which support planning were found in the catalog.", "Manage Planning Scenarios", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                uiFactory.ShowMessageBox("No connection includes planning.", "Manage Planning Scenarios", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets a collection of serializable planning scenarios.
        /// </summary>
        /// <returns>Collection of planning scenarios</returns>
        public IEnumerable<PlanningScenario> Scenarios()
        {
            // ToList takes a snapshot, so later edits to the observable collection do not change
            // the returned sequence.
            return (PlanningScenarioViewModels.Select(p => p.ToPlanningScenario())).ToList();
        }

        private void InitializeCubePlanningDescriptors(IPlanningDataProvider planningDataProvider)
        {
            // Planning descriptors are limited to the unique names of licensed cubes, so
            // unlicensed planning cubes never appear in scenarios.
            var licenced = LicenseHelper.GetLicencedCubes(planningDataProvider.Schema);
            cubePlanningDescriptors = PlanningHelper.PlanningDescriptors(planningDataProvider.PlanningCatalogProvider, licenced.Select(c => c.CubeUniqueName));
        }

        private IEnumerable<string> ExistingScenarioCodes()
        {
            // The query is built on each call and runs over the live collection, so scenario view
            // models holding this method as a callback see codes added or removed after they were
            // created.
            return from p in PlanningScenarioViewModels select p.Code;
        }

        /// <summary>
        /// Initialises the collection of planning scenarios from the planning settings provider
        /// </summary>
        private void InitializePlanningScenarioViewModels()
        {
            // Each stored scenario is wrapped with the same hierarchy, descriptors and code
            // callback used for newly added scenarios.
            var scenarios = settingsProvider.RetrievePlanningScenarios();

            foreach (var scenario in scenarios)
            {
                var p = new PlanningScenarioViewModel(userGroupHierarchy, ExistingScenarioCodes, scenario, cubePlanningDescriptors);
                PlanningScenarioViewModels.Add(p);
            }

            // Selects null when no scenarios exist.
            SelectedPlanningScenarioViewModel = PlanningScenarioViewModels.FirstOrDefault();
        }

        /// <summary>
        /// Creates a new PlanningScenarioViewModel with default values and passes it to the modal view
        /// which allows the user to define a scenario.
        /// </summary>
        private void AddPlanningScenario()
        {
            // Clears any message from an earlier action so that only this action's outcome is
            // shown.
            MessagePanelViewModel.Clear();

            using (new QuasaRiaWaitCursor())
            {
                // New scenarios start with full edit and delete rights, no right to delete
                // submissions, and limited dimensions.
                var planningScenarioViewModel = new PlanningScenarioViewModel(userGroupHierarchy, ExistingScenarioCodes, new PlanningScenario(), cubePlanningDescriptors)
                {
                    IsNewPlanningScenario = true,
                    UserCanEditScenario = true,
                    UserCanDeleteScenario = true,
                    UserCanDeleteSubmissions = false,
                    LimitDimensions = true
                };

                // True only when the user confirms and validation in the OK handler produced no
                // messages.
                var dialogResult = ShowPlanningScenarioView(planningScenarioViewModel, true);

                if (dialogResult)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        var scenario = planningScenarioViewModel.ToPlanningScenario();
                        // RunSync blocks the UI thread until the service returns, and the wait
                        // cursor covers that time.
                        var result = AsyncHelper.RunSync<EmptyResult>(() => planningClientService.CreateScenario(scenario));
                        if (result.IsSuccess)
                        {
                            // The flag is cleared and the item is added only after the server
                            // accepts it, so a failed create leaves the collection unchanged.
                            planningScenarioViewModel.IsNewPlanningScenario = false;
                            PlanningScenarioViewModels.Add(planningScenarioViewModel);
                        }
                        else
                        {
                            MessagePanelViewModel.SetError(result.ErrorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the properties of the underlying PlanningScenario to be edited to a clone model (the
        /// clone has the same properties as the underlying model). When the user clicks on the 'OK' button of 
        /// the view (of the modal window) and the properties of the clone have changed from the original,
        /// the scenario is updated through the planning service
        /// </summary>
        private void EditPlanningScenario(object parameter)
        {
            MessagePanelViewModel.Clear();

            // The command parameter must be a PlanningScenarioViewModel, or the cast throws.
            var selectedModel = (PlanningScenarioViewModel)parameter;

            using (new QuasaRiaWaitCursor())
            {
                // The dialog edits a copy, so cancelling or a failed update leaves the listed item
                // as it was.
                var planningScenarioViewModel = new PlanningScenarioViewModel(userGroupHierarchy, ExistingScenarioCodes).CopyFrom(selectedModel);
                var dialogResult = ShowPlanningScenarioView(planningScenarioViewModel, false);
                if (dialogResult)
                {
                    var originalScenario = selectedModel.ToPlanningScenario();
                    var editedScenario = planningScenarioViewModel.ToPlanningScenario();
                    // If the edited scenario is equivalent to the original, the dialog closes
                    // without any service call.
                    var modelDirty = !originalScenario.AreEquivalent(editedScenario);

                    if (modelDirty)
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            var result = AsyncHelper.RunSync<EmptyResult>(() => planningClientService.UpdateScenario(editedScenario));
                            if (result.IsSuccess)
                            {
                                // The copy's values are applied to the listed item only after the
                                // server accepts the update.
                                selectedModel.CopyFrom(planningScenarioViewModel);
                            }
                            else
                            {
                                MessagePanelViewModel.SetError(result.ErrorMessage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static because it uses only the container and its arguments; the same dialog serves both
        /// add and edit, and only the title differs.
        /// </summary>
        private static bool ShowPlanningScenarioView(PlanningScenarioViewModel planningScenarioViewModel, bool isNew)
        {
            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            var view = IocContainer.Instance.Get<PlanningScenarioView>();
            view.ViewModel = planningScenarioViewModel;

            // Runs when OK is pressed, and a.CanContinue decides whether the dialog may close.
            EventHandler<ButtonClickEventArgs> okButtonClicked = (s, a) =>
            {
                try
                {
                    var messages = view.ViewModel.Validate();
                    a.ValidationMessages = messages;
                    // Any validation message keeps the dialog open so the user can correct the
                    // input.
                    a.CanContinue = !a.HasMessage;
                }
                catch (Exception ex)
                {
                    uiFactory.ShowErrorDialog(ex);
                    // An exception during validation is shown in an error dialog and also keeps
                    // the dialog open rather than closing it.
                    a.CanContinue = false;
                }
            };

            var title = isNew ? "Add Planning Scenario" : "Edit Planning Scenario";
            return uiFactory.ShowModalView(view, title, okButtonClicked, null,
                resizeMode: System.Windows.ResizeMode.NoResize);
        }

        private void DeletePlanningScenario(object parameter)
        {
            MessagePanelViewModel.Clear();

            var selectedModel = (PlanningScenarioViewModel)parameter;
            // The scenario is converted before the prompt so its code can appear in the
            // confirmation text and be sent to the service.
            var selectedScenario = selectedModel.ToPlanningScenario();

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            var res = uiFactory.ShowMessageBox($"Are you sure you want to permanently delete the scenario with code '{selectedScenario.Code}' and all the data ever submitted for it?" +
                                                $"{Environment.NewLine}This will happen immediately and cannot be undone.",
                                                "Delete Planning Scenario", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Any answer other than Yes cancels without contacting the service.
            if (res == MessageBoxResult.Yes)
            {
                using (new QuasaRiaWaitCursor())
                {
                    var result = AsyncHelper.RunSync<EmptyResult>(() => planningClientService.DeleteScenario(selectedScenario));
                    if (result.IsSuccess)
                    {
                        PlanningScenarioViewModels.Remove(selectedModel);
                        // After removal the first remaining scenario is selected, or null if the
                        // list is now empty.
                        SelectedPlanningScenarioViewModel = PlanningScenarioViewModels.FirstOrDefault();
                    }
                    else
                    {
                        MessagePanelViewModel.SetError(result.ErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all submission data on the server after confirmation; scenarios in the
        /// collection are left untouched.
        /// </summary>
        private void ClearPlanningData()
        {
            MessagePanelViewModel.Clear();

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            var res = uiFactory.ShowMessageBox($"Are you sure you want to permanently delete all the submissions data in the planning database?" + 
                                            $"{Environment.NewLine}This will happen immediately and cannot be undone.",
                                            "Delete All Planning Data", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (res == MessageBoxResult.Yes)
            {
                using (new QuasaRiaWaitCursor())
                {
                    var result = AsyncHelper.RunSync<EmptyResult>(() => planningClientService.ClearPlanningData());
                    // Only a failure is reported; a successful clear shows no message.
                    if (result.IsError)
                    {
                        MessagePanelViewModel.SetError(result.ErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to resync master data and reports either a success notice or the first
        /// errors.
        /// </summary>
        private void ResyncMasterData()
        {
            MessagePanelViewModel.Clear();
            using (new QuasaRiaWaitCursor())
            {
                var result = AsyncHelper.RunSync(() => planningClientService.ResyncMasterData());

                // Success here means an empty Errors collection rather than an IsSuccess flag.
                if (result.Errors.Count == 0)
                {
                    MessagePanelViewModel.SetInfo("Resync completed successfully.", true);
                }
                else
                {
                    var errors = result.Errors;
                    if (errors.Count() > 3)
                    {
                        // The interpolated count is evaluated before errors is reassigned, so it
                        // is the full total. For example, 5 errors become the first 3 plus a line
                        // reading "out of 5 errors", which gives 4 lines joined by newlines.
                        errors = errors.Take(3).Append($"Showing first 3 errors out of {errors.Count()} errors in total: See log for more info.").ToList();
                    }
                    MessagePanelViewModel.SetError(string.Join(Environment.NewLine, errors));
                }
            }
        }
    }
}
