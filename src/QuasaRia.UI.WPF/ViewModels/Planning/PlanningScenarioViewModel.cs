/*
 * Edits one planning scenario for the planning settings screen: its code, caption, description,
 * submission switch, target cube, dimension limit and its list of restriction scopes. One
 * constructor sets defaults for a blank scenario, and the other loads a stored PlanningScenario.
 * The loading constructor works out the current user's rights, builds an OLAP report for the
 * chosen cube and wraps each stored scope against that report. Validate checks and trims the text
 * fields, and ToPlanningScenario turns the state back into the stored form. Two commands open the
 * scope editor dialog or delete every submission for the scenario on the server and reset its
 * fixed dimensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using QuasaRia.Core.Catalog.SerializedObjects.Planning;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.ViewModels.Generic.UserGroups;
using QuasaRia.UI.WPF.Views.Planning;
using Humanizer;

namespace QuasaRia.UI.WPF.ViewModels.Planning
{
    [DebuggerDisplay("Code = {Code}, Caption = {Caption}")]
    [Description("Scenario")]
    public class PlanningScenarioViewModel : QuasaRiaViewModel, INameable
    {
        public Guid Id { get; set; }
        public string Code
        {
            get { return code; }
            set
            {
                // Invalid characters are stripped using the stricter set, and null becomes an
                // empty string, so Code is never null once assigned through this setter. The
                // change check compares the pruned value, so assigning text that differs only by
                // removed characters raises no event.
                string pruned = (value != null ? NameUtils.RemoveInvalidCharacters(value, NameUtils.InvalidCharacterSetCategory.Stricter) : null) ?? string.Empty;

                if (code != pruned)
                {
                    code = pruned;
                    RaisePropertyChanged(() => Code);
                }
            }
        }

        /// <summary>
        /// Exposes the code as the INameable name; ToPlanningScenario also writes the same value to
        /// both Code and Name.
        /// </summary>
        public string Name
        {
            get { return Code; }
        }

        public string Caption
        {
            get { return caption; }
            set
            {
                if (caption != value)
                {
                    caption = value;
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public bool AllowSubmission
        {
            get { return allowSubmission; }
            set
            {
                if (allowSubmission != value)
                {
                    allowSubmission = value;
                    RaisePropertyChanged(() => AllowSubmission);
                    // Turning submissions off also takes away scope editing, because
                    // UpdateUserCanEditScope requires allowSubmission.
                    UpdateUserCanEditScope();
                }
            }
        }

        public List<PlanningScopeViewModel> Scopes { get { return scopes; } }

        public string CreatedBy { get; set; }

        public bool IsNewPlanningScenario
        {
            get { return isNewPlanningScenario; }
            set
            {
                if (isNewPlanningScenario != value)
                {
                    isNewPlanningScenario = value;
                    RaisePropertyChanged(() => IsNewPlanningScenario);
                    // UserCanEditScope is recomputed here and is false whenever this flag is true.
                    UpdateUserCanEditScope();
                }
            }
        }

        public bool UserCanDeleteScenario
        {
            get { return userCanDeleteScenario; }
            set
            {
                if (userCanDeleteScenario != value)
                {
                    userCanDeleteScenario = value;
                    RaisePropertyChanged(() => UserCanDeleteScenario);
                }
            }
        }

        public bool UserCanEditScenario
        {
            get { return userCanEditScenario; }
            set
            {
                if (userCanEditScenario != value)
                {
                    userCanEditScenario = value;
                    RaisePropertyChanged(() => UserCanEditScenario);
                }
            }
        }

        public bool UserCanEditScope
        {
            get { return userCanEditScope; }
            set
            {
                if (userCanEditScope != value)
                {
                    userCanEditScope = value;
                    RaisePropertyChanged(() => UserCanEditScope);
                }
            }
        }

        public bool UserCanDeleteSubmissions
        {
            get { return userCanDeleteSubmissions; }
            set
            {
                if (userCanDeleteSubmissions != value)
                {
                    userCanDeleteSubmissions = value;
                    RaisePropertyChanged(() => UserCanDeleteSubmissions);
                }
            }
        }

        public IEnumerable<CubePlanningDescriptor> AvailableCubes
        {
            get { return availableCubes; }
            set
            {
                availableCubes = value;
                RaisePropertyChanged(() => AvailableCubes);
            }
        }

        public CubePlanningDescriptor SelectedCube
        {
            get { return selectedCube; }
            set
            {
                if (selectedCube != value)
                {
                    selectedCube = value;
                    RaisePropertyChanged(() => SelectedCube);
                    // CubeCaption is derived from selectedCube, so its binding has to be notified
                    // here as well.
                    RaisePropertyChanged(() => CubeCaption);
                }
            }
        }

        public string CubeCaption
        {
            get { return selectedCube?.Caption; }
        }

        public bool CanChooseCube
        {
            // Cube choice is offered only for a new scenario and only when more than one cube is
            // available; a loaded scenario keeps its cube.
            get { return AvailableCubes.Count() > 1 && IsNewPlanningScenario; }
        }

        public bool LimitDimensions
        {
            get { return limitDimensions; }
            set
            {
                if (limitDimensions != value)
                {
                    limitDimensions = value;
                    RaisePropertyChanged(() => LimitDimensions);
                    // The caption text depends on both limitDimensions and dimensionsLimited, so
                    // it is rebuilt on each change of this option.
                    UpdateDimensionCaptions();
                }
            }
        }

        public string DimensionCaptions
        {
            get { return dimensionCaptions; }
            set
            {
                if (dimensionCaptions != value)
                {
                    dimensionCaptions = value;
                    RaisePropertyChanged(() => DimensionCaptions);
                }
            }
        }

        private void UpdateDimensionCaptions()
        {
            // There are three cases. Both flags true shows the captions loaded from the stored
            // dimensions. Limiting on but no dimensions fixed yet shows the first-submission note.
            // Limiting off shows the not-limited note whatever dimensionsLimited is. For example,
            // limitDimensions true and dimensionsLimited false gives the first-submission note.
            DimensionCaptions = limitDimensions && dimensionsLimited
                ? originalDimensionCaptions
                : limitDimensions && !dimensionsLimited
                    ? "(Dimensions set on first submission)"
                    : "(Dimensions not limited)";
        }

        private void UpdateUserCanEditScope()
        {
            // Scope editing needs all three conditions: owner or admin, submissions allowed, and a
            // scenario that is not new. For example, an admin opening a stored scenario with
            // AllowSubmission false gets false.
            UserCanEditScope = isOwnerOrAdmin && allowSubmission && !isNewPlanningScenario;
        }

        /// <summary>
        /// Resolves services from the container and prepares an empty scenario. The report, cube
        /// list and dimensions stay unset, so the scope command builds the report on first use.
        /// </summary>
        public PlanningScenarioViewModel(UserGroupHierarchy userGroupHierarchy, ExistingScenarioCodesCallBack existingScenarioCodes)
        {
            securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            dataProviderCollection = IocContainer.Instance.Get<IDataProviderCollection>();
            planningClientService = IocContainer.Instance.Get<PlanningClientService>();
            this.userGroupHierarchy = userGroupHierarchy;
            this.existingScenarioCodes = existingScenarioCodes;
            AllowSubmission = true;
            // Setting AllowSubmission above ran UpdateUserCanEditScope while isOwnerOrAdmin was
            // still false, which left UserCanEditScope false. This line turns it back on, and it
            // stays on until a later setter such as IsNewPlanningScenario recomputes it.
            UserCanEditScope = true;
            scopes = new List<PlanningScopeViewModel>();

            // Deleting submissions can run only while UserCanDeleteSubmissions is true, and scope
            // editing only while UserCanEditScope is true.
            DeleteSubmissionsForPlanningScenarioCommand = new RelayCommand(
                "Delete Submissions for Planning Scenario",
                new ClaimTypes().Unsecured,
                p => DeleteSubmissionsForScenario(p),
                p => UserCanDeleteSubmissions
            );

            EditScopeForPlanningScenarioCommand = new RelayCommand(
                "Edit Restrictions for Planning Scenario",
                new ClaimTypes().Unsecured,
                p => EditScopeForPlanningScenario(p),
                p => UserCanEditScope
            );
        }

        /// <summary>
        /// Loads a stored scenario. The statements below are ordered because later steps read state
        /// set by earlier ones.
        /// </summary>
        public PlanningScenarioViewModel(UserGroupHierarchy userGroupHierarchy, ExistingScenarioCodesCallBack existingScenarioCodes, PlanningScenario planningScenario, IEnumerable<CubePlanningDescriptor> cubePlanningDescriptors)
            : this(userGroupHierarchy, existingScenarioCodes)
        {
            Id = planningScenario.Id;
            Code = planningScenario.Code;
            Caption = planningScenario.Caption;
            Description = planningScenario.Description;
            AllowSubmission = planningScenario.AllowSubmission;
            // A blank stored creator falls back to the current user for display and saving. The
            // ownership test on the next line compares against the stored value, so a blank
            // creator grants rights only to an administrator.
            CreatedBy = planningScenario.CreatedBy ?? securityInfo.Username;
            isOwnerOrAdmin = (securityInfo.Username == planningScenario.CreatedBy) || AuthenticationHelper.IsQuasaRiaAdmin(securityInfo.ClaimsPrincipal);
            UserCanEditScenario = isOwnerOrAdmin;
            UserCanDeleteScenario = isOwnerOrAdmin;
            UserCanDeleteSubmissions = isOwnerOrAdmin;
            UpdateUserCanEditScope();
            AvailableCubes = cubePlanningDescriptors;
            // Picks the cube whose name matches the stored one, otherwise the first descriptor.
            // The list must hold at least one descriptor, since First throws on an empty sequence.
            SelectedCube = cubePlanningDescriptors.FirstOrDefault(c => c.CubeName == planningScenario.CubeName) ?? cubePlanningDescriptors.First();
            // The report is built from SelectedCube, so it must come after the cube is chosen; the
            // scope view models on the next line are bound to this report.
            report = CreateReportForCurrentCube();
            scopes = CreatePlanningScopeViewModels(planningScenario.Scopes);

            // Each stored dimension is looked up in the report's schema, and one not found there
            // gives null. The next line falls back to the stored Name for a null entry, and
            // Humanize joins the texts, so Region and Product become "Region and Product".
            var localOriginalDimensions = planningScenario.Dimensions.Select(d => report.Schema.GetDimension(report.CubeUniqueName, d.UniqueName)).ToList();
            originalDimensionCaptions = localOriginalDimensions.Select((d, i) => d == null ? planningScenario.Dimensions[i].Name : d.Caption).Humanize();
            // dimensionsLimited is set before LimitDimensions because the LimitDimensions setter
            // rebuilds DimensionCaptions from dimensionsLimited and originalDimensionCaptions when
            // its value changes.
            dimensionsLimited = planningScenario.DimensionsLimited;
            LimitDimensions = planningScenario.LimitDimensions;
            dimensions = planningScenario.Dimensions;
        }

        /// <summary>
        /// Checks stop at the first failing rule, so at most one message is returned. The
        /// duplicate-code test runs only for new scenarios and calls the callback on each
        /// validation. Code, Caption and Description are trimmed only when every check passes,
        /// which raises change events if whitespace was removed.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();

            if (string.IsNullOrWhiteSpace(Code))
            {
                validationMessages.Add(ValidationMessage.Error("The planning scenario needs a non-blank code."));
            }
            else if (Code == "ERP")
            {
                validationMessages.Add(ValidationMessage.Error("The code 'ERP' is reserved and cannot be used by a planning scenario."));
            }
            else if (string.IsNullOrWhiteSpace(Caption))
            {
                validationMessages.Add(ValidationMessage.Error("The planning scenario needs a non-blank caption."));
            }
            else if (IsNewPlanningScenario && existingScenarioCodes().Contains(Code))
            {
                validationMessages.Add(ValidationMessage.Error($"The planning scenario code '{Code}' is already in use by an existing scenario."));
            }
            else
            {
                Code = Code.Trim();
                Caption = Caption.Trim();
                Description = Description?.Trim();
            }

            // Each message points back at this scenario, so the caller can tell which scenario
            // failed.
            validationMessages.ForEach(
                vm =>
                    {
                        vm.ValidatedObject = this;
                    }
                );

            return validationMessages;
        }

        public PlanningScenario ToPlanningScenario()
        {
            // Code is written to both Code and Name, and SelectedCube must be set or this throws.
            // The dimensions list is passed by reference, so clearing it later also clears it in
            // the returned object.
            return new PlanningScenario
            {
                Id = this.Id,
                Code = this.code,
                Name = this.code,
                Caption = this.caption,
                Description = this.description,
                AllowSubmission = this.AllowSubmission,
                CreatedBy = this.CreatedBy,
                CubeName = SelectedCube.CubeName,
                Scopes = this.scopes.Select(s => s.ToPlanningScope()).ToList(),
                LimitDimensions = this.LimitDimensions,
                DimensionsLimited = this.dimensionsLimited,
                Dimensions = dimensions,
            };
        }

        /// <summary>
        /// Copies another scenario's state into this instance and returns this instance. Scopes are
        /// rebuilt against the shared report, so edits here do not change the source's scope
        /// objects. Permissions are taken from the source.
        /// </summary>
        public PlanningScenarioViewModel CopyFrom(PlanningScenarioViewModel planningScenario)
        {
            Id = planningScenario.Id;
            Code = planningScenario.Code;
            Caption = planningScenario.Caption;
            Description = planningScenario.Description;
            AllowSubmission = planningScenario.AllowSubmission;
            report = planningScenario.report;
            scopes = planningScenario.scopes.Select(s => new PlanningScopeViewModel(this.report, s)).ToList();
            CreatedBy = planningScenario.CreatedBy;
            IsNewPlanningScenario = planningScenario.IsNewPlanningScenario;
            // The copy keeps the source's rights. A scenario added in this session was given them
            // when it was added, although its stored creator was still blank at load.
            isOwnerOrAdmin = planningScenario.isOwnerOrAdmin || planningScenario.UserCanEditScenario;
            UserCanEditScenario = isOwnerOrAdmin;
            UserCanDeleteScenario = isOwnerOrAdmin;
            UserCanDeleteSubmissions = isOwnerOrAdmin;
            UpdateUserCanEditScope();
            AvailableCubes = planningScenario.AvailableCubes;
            // Falls back to the first available cube when the source has none selected, or null if
            // the list is empty.
            SelectedCube = planningScenario.SelectedCube ?? AvailableCubes.FirstOrDefault();
            originalDimensionCaptions = planningScenario.originalDimensionCaptions;
            // DimensionCaptions is copied directly because the LimitDimensions setter below
            // rebuilds the text only when the value changes.
            DimensionCaptions = planningScenario.dimensionCaptions;
            dimensionsLimited = planningScenario.dimensionsLimited;
            LimitDimensions = planningScenario.LimitDimensions;
            dimensions = planningScenario.dimensions;

            return this;
        }

        private OlapReport CreateReportForCurrentCube()
        {
            // Uses the first data provider that has a planning provider and the first module of
            // its schema; First throws if either is missing.
            var ieCubeDataProvider = dataProviderCollection.GetAll().First(dp => dp.PlanningDataProvider != null);
            var schemaIdentifiers = new[] { SchemaIdentifier.From(ieCubeDataProvider.ConnectionMember.SchemaIdentifier) };
            var report = new OlapReport(SelectedCube.CubeName, ieCubeDataProvider.Schema.GetAllModules().First().Name, schemaIdentifiers, dataProviderCollection, securityInfo);
            // Runs the dimension security reset for this new report with the current security info
            // before the report is returned.
            report.DimensionSecurity.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(report, securityInfo));

            return report;
        }

        private List<PlanningScopeViewModel> CreatePlanningScopeViewModels(List<PlanningScope> scopes)
        {
            var scopeViewModels = new List<PlanningScopeViewModel>();

            // A null stored list yields an empty list, so the scopes list is never null after
            // loading.
            if (scopes != null)
            {
                foreach (var scope in scopes)
                {
                    var scopeViewModel = new PlanningScopeViewModel(report, userGroupHierarchy, scope);
                    scopeViewModels.Add(scopeViewModel);
                }
            }

            return scopeViewModels;
        }

        private void EditScopeForPlanningScenario(object obj)
        {
            using (new QuasaRiaWaitCursor())
            {
                // A scenario made with the first constructor has no report yet, so one is built
                // here from SelectedCube.
                if (report == null)
                {
                    report = CreateReportForCurrentCube();
                }

                var factory = IocContainer.Instance.Get<UIFactory>();
                var scopesView = IocContainer.Instance.Get<PlanningScopesView>();
                // The dialog works on copies of the current scopes. The list here is replaced only
                // when the dialog returns true, so cancelling leaves it untouched.
                scopesView.ViewModel.Initialize(report, userGroupHierarchy, this);

                if (factory.ShowModalView(scopesView, "Edit Planning Restrictions"))
                {
                    scopes = scopesView.ViewModel.PlanningScopeViewModels.ToList();
                    RaisePropertyChanged(() => Scopes);
                }
            }
        }

        /// <summary>
        /// Returns the codes of existing scenarios; Validate calls it only for a new scenario, at
        /// validation time.
        /// </summary>
        public delegate IEnumerable<string> ExistingScenarioCodesCallBack();

        private void DeleteSubmissionsForScenario(object obj)
        {
            var dialogResult = IocContainer.Instance.Get<UIFactory>().ShowMessageBox($"Are you sure you want to permanently delete all the data ever submitted for the scenario with code '{Code}'?" + Environment.NewLine + "This will happen immediately and cannot be undone.", "Delete Submissions for Planning Scenario", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (dialogResult == MessageBoxResult.Yes)
            {
                // A snapshot of the current state is sent to the server for the delete.
                var scenario = ToPlanningScenario();

                AsyncHelper.RunSync(() => planningClientService.DeleteSubmissionsForScenario(scenario)).EnsureSuccess();

                var scenarios = IocContainer.Instance.Get<IPlanningSettingsProvider>().RetrievePlanningScenarios();
                // The stored copy is fetched again and matched by code, and First throws if no
                // stored scenario has this code. Its fixed dimensions are cleared and saved, which
                // puts the scenario back in the state where dimensions are set on first
                // submission.
                var scenarioToUpdate = scenarios.First(s => s.Code == scenario.Code);

                scenarioToUpdate.DimensionsLimited = false;
                scenarioToUpdate.Dimensions.Clear();
                AsyncHelper.RunSync(() => planningClientService.UpdateScenario(scenarioToUpdate)).EnsureSuccess();

                // The local state is reset to match, so the caption switches to the
                // first-submission note when limiting is on.
                dimensionsLimited = false;
                dimensions.Clear();
                UpdateDimensionCaptions();
            }
        }

        public RelayCommand EditScopeForPlanningScenarioCommand { get; private set; }

        public RelayCommand DeleteSubmissionsForPlanningScenarioCommand { get; private set; }

        private readonly ISecurityInfo securityInfo;
        private readonly IDataProviderCollection dataProviderCollection;
        private readonly PlanningClientService planningClientService;
        private IEnumerable<CubePlanningDescriptor> availableCubes;
        private CubePlanningDescriptor selectedCube;
        private readonly UserGroupHierarchy userGroupHierarchy;
        private OlapReport report;
        private ExistingScenarioCodesCallBack existingScenarioCodes;
        private string code;
        private string caption;
        private string description;
        private bool allowSubmission;
        private List<PlanningScopeViewModel> scopes;
        private bool isNewPlanningScenario;
        private bool userCanDeleteScenario;
        private bool userCanEditScenario;
        private bool userCanEditScope;
        private bool userCanDeleteSubmissions;
        /// <summary>
        /// True when the current user created the scenario or is an administrator; the rights flags
        /// are set from it.
        /// </summary>
        private bool isOwnerOrAdmin;
        private bool limitDimensions;
        /// <summary>
        /// limitDimensions is the user's option, while this flag records that the dimension list
        /// held in dimensions has been fixed.
        /// </summary>
        private bool dimensionsLimited;
        private List<Dimension> dimensions;
        /// <summary>
        /// Caption text built once at load from the stored dimensions and reused whenever both
        /// dimension flags are true.
        /// </summary>
        private string originalDimensionCaptions;
        private string dimensionCaptions;
    }
}
