/*
 * Edits a drill-through that opens another OLAP report, keeping the model's criteria list and the
 * bound Criteria collection in step. The constructor loads the target report and its dimensions
 * first, then wraps the existing criteria, because each criterion view model receives the
 * dimension lists at creation. Picking a new target through SelectTargetReport sets
 * TargetReportId, whose setter clears every criterion and builds default ones from the dimensions
 * both reports share. Server lookups go through the IoC container; load failures become
 * TargetReportErrorMessage or log entries rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.Properties;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs.Criteria;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.Views.Repository;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs
{
    public partial class DrillThroughToReportViewModel : DrillThroughViewModel
    {
        /// <summary>
        /// Dimensions used by the target report's selections, minus variable dimensions; given to
        /// every criterion view model as its target list.
        /// </summary>
        private IEnumerable<Dimension> targetReportDimensions;
        /// <summary>
        /// Every dimension the target report exposes through AvailableDimensions, not only those in
        /// its selections.
        /// </summary>
        private IEnumerable<Dimension> allAvailableTargetReportDimensions;
        private DrillThroughCriteriaViewModel selectedCriteria;
        private string targetReportPath;
        private OlapReport targetReport;
        private string targetReportErrorMessage;

        public DrillThroughToReportViewModel(OlapReport sourceReport, DrillThroughToReport drillThrough,
            IEnumerable<Dimension> sourceReportDimensions) : base(sourceReport, drillThrough, sourceReportDimensions)
        {
            // Replaces whatever the base constructor stored with the same dimensions minus
            // variable dimensions, before any criterion view model is built from it.
            SourceReportDimensions = AllowableDrillThroughDimensions(sourceReportDimensions);
            // Must run before the criteria are wrapped: CreateCriteriaViewModel reads
            // targetReportDimensions and allAvailableTargetReportDimensions, which are null until
            // this call sets them, even to empty lists.
            LoadTargetReportDimensions();
            drillThrough.Criteria.ForEach(c => Criteria.Add(CreateCriteriaViewModel(c)));
            SelectedCriteria = Criteria.FirstOrDefault();
            // Sets the path shown for an existing target directly, since the TargetReportId setter
            // is not involved when a saved drill-through is opened.
            SetReportPath();
            var unsecured = new Core.Security.ClaimTypes.ClaimTypes().Unsecured;
            AddDrillOnDimensionCriteriaCommand = new RelayCommand("Add Drill on Dimension Criteria", unsecured, delegate { AddNewCriteria(typeof(DrillThroughOnMembersCriteria)); });
            AddDrillOnExpressionCriteriaCommand = new RelayCommand("Add Drill on Expression Criteria", unsecured, delegate { AddNewCriteria(typeof(DrillThroughOnExpressionCriteria)); });
            AddOmitDimensionCriteriaCommand = new RelayCommand("Add Omit Dimension Criteria", unsecured, delegate { AddNewCriteria(typeof(DrillThroughOmitValueCriteria)); });
            AddDrillOnVariableValuesCriteriaCommand = new RelayCommand("Add Pass Variable Values Criteria", unsecured, delegate { AddNewCriteria(typeof(DrillThroughOnVariableValuesCriteria)); });
            RemoveCriteriaCommand = new RelayCommand("Remove Criteria", unsecured, delegate (object p) { RemoveCriteria(p); });
            SelectTargetReportCommand = new RelayCommand("Select Target Report", unsecured, delegate { SelectTargetReport(); });
            // Refreshing is only possible once a target report has been loaded.
            RefreshTargetReportSelectionsCommand = new RelayCommand("Refresh Target Report Selections", unsecured, delegate { RefreshTargetReportDimensions(); }, p => HasTargetReport);
        }

        /// <summary>
        /// The base class holds the drill-through as its general type; this view model is only
        /// constructed with a DrillThroughToReport, so the cast holds.
        /// </summary>
        private DrillThroughToReport DrillThroughToReport => (DrillThroughToReport)SelectedDrillThrough;
        public Guid TargetReportId
        {
            get => DrillThroughToReport.TargetReportId;
            set
            {
                if (DrillThroughToReport.TargetReportId != value)
                {
                    DrillThroughToReport.TargetReportId = value;
                    // Rebuilds all criteria for the new report before the path and property
                    // notifications, so bindings see the new criteria and the loaded report
                    // together.
                    OnChangeReport();
                    SetReportPath();
                    RaisePropertyChanged(() => TargetReportId);
                    // HasTargetReport is computed from the loaded report, so it is raised here
                    // after OnChangeReport has reloaded it.
                    RaisePropertyChanged(() => HasTargetReport);
                }
            }
        }
        /// <summary>
        /// False before a report is chosen and whenever loading or deserializing the target fails.
        /// </summary>
        public bool HasTargetReport => targetReport != null;
        public ObservableCollection<DrillThroughCriteriaViewModel> Criteria { get; } = new ObservableCollection<DrillThroughCriteriaViewModel>();

        public DrillThroughCriteriaViewModel SelectedCriteria
        {
            get => selectedCriteria;
            set
            {
                if (selectedCriteria != value)
                {
                    selectedCriteria = value;
                    RaisePropertyChanged(() => SelectedCriteria);
                }
            }
        }
        public string TargetReportPath
        {
            get => targetReportPath;
            set
            {
                if (targetReportPath != value)
                {
                    targetReportPath = value;
                    RaisePropertyChanged(() => TargetReportPath);
                }
            }
        }
        /// <summary>
        /// Null whenever no target report is loaded; refreshed by LoadTargetReportDimensions.
        /// </summary>
        public string TargetReportShortCode { get { return targetReport?.ShortCode; } }
        public Module TargetReportModule => targetReport?.Module;
        /// <summary>
        /// Stored straight on the drill-through model; this property keeps no copy of its own.
        /// </summary>
        public bool AlwaysOpenNewReport
        {
            get { return DrillThroughToReport.AlwaysOpenNewReport; }
            set
            {
                if (AlwaysOpenNewReport != value)
                {
                    DrillThroughToReport.AlwaysOpenNewReport = value;
                    RaisePropertyChanged(() => AlwaysOpenNewReport);
                }
            }
        }
        public string TargetReportErrorMessage
        {
            get => targetReportErrorMessage;
            set
            {
                if (targetReportErrorMessage != value)
                {
                    targetReportErrorMessage = value;
                    RaisePropertyChanged(() => TargetReportErrorMessage);
                    RaisePropertyChanged(() => HasTargetReportErrorMessage);
                }
            }
        }
        /// <summary>
        /// A message made only of whitespace counts as no message.
        /// </summary>
        public bool HasTargetReportErrorMessage => string.IsNullOrWhiteSpace(TargetReportErrorMessage) == false;
        public RelayCommand AddDrillOnDimensionCriteriaCommand { get; private set; }
        public RelayCommand AddDrillOnExpressionCriteriaCommand { get; private set; }
        public RelayCommand AddOmitDimensionCriteriaCommand { get; private set; }
        public RelayCommand AddDrillOnVariableValuesCriteriaCommand { get; private set; }
        public RelayCommand RemoveCriteriaCommand { get; private set; }
        public RelayCommand SelectTargetReportCommand { get; private set; }
        public RelayCommand RefreshTargetReportSelectionsCommand { get; private set; }

        public override IEnumerable<Core.Validation.ValidationMessage> Validate()
        {
            // Validation is done entirely by the model against the source report; the view model's
            // own state, such as the load error message, is not checked.
            return SelectedDrillThrough.Validate(SourceReport);
        }

        private void LoadTargetReportDimensions()
        {
            var foundTargetReport = true;
            // An empty id means no target has been chosen yet, so no server call is made.
            if (DrillThroughToReport.TargetReportId == Guid.Empty) // when the wizard is first opened
                foundTargetReport = false;
            else
            {
                LoadTargetReport();
                if (targetReport == null)
                    foundTargetReport = false;
            }
            if (foundTargetReport)
            {
                // Reached only with a deserialized report, so targetReport is not null here.
                allAvailableTargetReportDimensions = targetReport.AvailableDimensions();
                targetReportDimensions = SelectionDimensions(targetReport);
            }
            else
            {
                // Empty lists rather than null, so criterion view models built afterwards can
                // always enumerate them.
                targetReportDimensions = Enumerable.Empty<Dimension>();
                targetReport = null;
                allAvailableTargetReportDimensions = Enumerable.Empty<Dimension>();
            }
            RaisePropertyChanged(() => TargetReportModule);
            RaisePropertyChanged(() => TargetReportShortCode);
        }

        /// <summary>
        /// Fetches the target's descriptor and deserializes it into targetReport; it never throws,
        /// reporting problems through TargetReportErrorMessage instead.
        /// </summary>
        private void LoadTargetReport()
        {
            try
            {
                // Cleared first so a previous report or message never survives a failed load of a
                // different id.
                TargetReportErrorMessage = null;
                targetReport = null;
                var apiResult = IocContainer.Instance.Get<QuasaRiaServerApi>().RepositoryObjects.GetRepositoryObjectDescriptor(DrillThroughToReport.TargetReportId.ToString(), true);
                if (apiResult.ResultOk)
                {
                    var repositoryObject = apiResult.Result;
                    // The error messages and the deserialization are decided separately: a message
                    // is set for a deleted or missing object, while deserialization depends only
                    // on Exists.
                    if (repositoryObject.Deleted)
                        TargetReportErrorMessage = $"The target report {repositoryObject.Name} has been deleted.";
                    else if (repositoryObject.Exists == false)
                        TargetReportErrorMessage = "The target report does not exist in the repository or you do not have permissions to read it.";
                    if (repositoryObject.Exists)
                    {
                        var securityInfo = IocContainer.Instance.Get<Core.Security.SecurityInfo.ISecurityInfo>();
                        var serializer = new OlapReportSerializer();
                        // The discarded out value is not needed here; only the deserialized report
                        // is kept.
                        targetReport = SerializedObject.Deserialize<OlapReport>(repositoryObject.Id.ToString(), repositoryObject.Name,
                            repositoryObject.SerializedObject, serializer, securityInfo,
                            out _);
                    }
                }
                else
                {
                    TargetReportErrorMessage = apiResult.GetErrorMessage("An unexpected error occurred while retrieving the target report.");
                }
            }
            catch (CubeNotFoundException)
            {
                // A report whose cube is gone cannot be deserialized; the user gets a specific
                // message and targetReport stays null.
                TargetReportErrorMessage = $"The cube used by that report has been removed from the catalog.  The target report should be deleted from the repository.";
            }
            catch (Exception ex)
            {
                TargetReportErrorMessage = $"An unexpected error occurred while loading the DrillThrough target report.";
                // The logged text adds the target id to the message shown to the user, and the
                // exception is swallowed after logging.
                IocContainer.Instance.Get<Core.Logging.IOldLogger>().Error<DrillThroughToReportViewModel>($"{TargetReportErrorMessage}  ReportId: {DrillThroughToReport.TargetReportId}.", ex);
            }
        }

        /// <summary>
        /// Collects the dimensions of each selection in the order SelectionsInOrder returns them,
        /// then drops variable dimensions; a null report gives an empty list.
        /// </summary>
        private IEnumerable<Dimension> SelectionDimensions(OlapReport report)
        {
            var dims = new UniqueList<Dimension>();
            if (report != null)
                foreach (var selection in report.Selections.SelectionsInOrder())
                    dims.AddRange(selection.Dimensions);
            return AllowableDrillThroughDimensions(dims);
        }

        /// <summary>
        /// The parameter must be a DrillThroughCriteriaViewModel, otherwise the cast throws; the
        /// criterion is removed from the model and from the bound collection.
        /// </summary>
        public void RemoveCriteria(object parameter)
        {
            var criteriaToRemove = (DrillThroughCriteriaViewModel)parameter;
            // Read before removal so the selection can move to the neighbour that takes the
            // removed item's place.
            var removeIndex = Criteria.IndexOf(criteriaToRemove);
            DrillThroughToReport.RemoveCriteria(criteriaToRemove.DrillThroughCriteria);
            Criteria.Remove(criteriaToRemove);
            if (Criteria.Any())
            {
                // For three criteria, removing index 2 leaves two and Math.Min(2, 1) selects the
                // new last item; removing index 0 gives Math.Min(0, 1), selecting the former
                // second item.
                var index = Math.Min(removeIndex, Criteria.Count - 1);
                SelectedCriteria = Criteria.ElementAt(index);
            }
            else
                SelectedCriteria = null;
        }

        /// <summary>
        /// Wraps a criterion in the view model for its kind.
        /// </summary>
        private DrillThroughCriteriaViewModel CreateCriteriaViewModel(DrillThroughCriteria criteria)
        {
            switch (criteria)
            {
                case DrillThroughOnMembersCriteria onMembers:
                    // Only drill-on-members criteria receive the source report dimensions, since
                    // they map a source dimension to a target one.
                    return new DrillThroughOnMembersCriteriaViewModel(onMembers, targetReportDimensions, SourceReportDimensions, allAvailableTargetReportDimensions);
                case DrillThroughOmitValueCriteria omitValue:
                    return new DrillThroughOmitValueCriteriaViewModel(omitValue, targetReportDimensions, allAvailableTargetReportDimensions);
                case DrillThroughOnExpressionCriteria onExpression:
                    return new DrillThroughOnExpressionCriteriaViewModel(onExpression, targetReportDimensions, allAvailableTargetReportDimensions);
                case DrillThroughOnVariableValuesCriteria _:
                    return new DrillThroughOnVariableValuesCriteriaViewModel(criteria, targetReportDimensions, allAvailableTargetReportDimensions);
                default:
                    // Any criterion type not listed above still gets the general view model, so
                    // every criterion in the model appears in the list.
                    return new DrillThroughCriteriaViewModel(criteria, targetReportDimensions, allAvailableTargetReportDimensions);
            }
        }

        /// <summary>
        /// The parameter must be a Type deriving from DrillThroughCriteria with a public
        /// parameterless constructor; the new criterion is added to the model before its view
        /// model, and the new row becomes the selection.
        /// </summary>
        private void AddNewCriteria(object parameter)
        {
            DrillThroughCriteria criteria = (DrillThroughCriteria)Activator.CreateInstance((Type)parameter);
            DrillThroughToReport.AddCriteria(criteria);
            DrillThroughCriteriaViewModel criteriaViewModel = CreateCriteriaViewModel(criteria);
            Criteria.Add(criteriaViewModel);
            SelectedCriteria = criteriaViewModel;
        }

        /// <summary>
        /// Discards every existing criterion and creates defaults for the current target:
        /// drill-on-members for target dimensions also found among the source dimensions, and
        /// omit-value for measures dimensions.
        /// </summary>
        private void OnChangeReport()
        {
            try
            {
                using (new QuasaRiaWaitCursor())
                {
                    Criteria.Clear();
                    // Both lists are cleared together so the model and the bound collection stay
                    // one to one.
                    DrillThroughToReport.ClearCriteria();
                    if (DrillThroughToReport.TargetReportId != Guid.Empty)
                    {
                        LoadTargetReportDimensions();
                        if (HasTargetReport)
                        {
                            List<Dimension> remainingDimensions = new List<Dimension>();
                            // Measures dimensions are set aside here; they never get member
                            // criteria and are given omit-value criteria further down.
                            remainingDimensions.AddRange(targetReportDimensions.OfType<MeasuresDimension>());
                            foreach (var targetReportDimension in targetReportDimensions.Except(remainingDimensions))
                            {
                                // Matching uses Dimension equality, not unique names. For example,
                                // target dimensions Measures, Time and Product with source
                                // dimensions Time and Region give a member criterion for Time, an
                                // omit criterion for Measures and nothing for Product.
                                Dimension srcDim = SourceReportDimensions.FirstOrDefault(d => d == targetReportDimension);
                                if (srcDim != null)
                                {
                                    var sourceReportDimension = new DrillThroughOnMembersCriteria
                                    {
                                        SourceDimensionUniqueName = srcDim.UniqueName,
                                        TargetDimensionUniqueName = targetReportDimension.UniqueName
                                    };
                                    DrillThroughToReport.AddCriteria(sourceReportDimension);
                                    var drillOnDimensionRow = new DrillThroughOnMembersCriteriaViewModel(sourceReportDimension,
                                        targetReportDimensions, SourceReportDimensions, allAvailableTargetReportDimensions);
                                    Criteria.Add(drillOnDimensionRow);
                                }
                            }
                            // Runs after the member loop, so omit-value rows always follow the
                            // member rows in the list.
                            foreach (Dimension unusedDim in remainingDimensions)
                            {
                                DrillThroughOmitValueCriteria unmatchedDim = new DrillThroughOmitValueCriteria()
                                {
                                    TargetDimensionUniqueName = unusedDim.UniqueName
                                };
                                DrillThroughToReport.AddCriteria(unmatchedDim);
                                var omitValueCriteria = new DrillThroughOmitValueCriteriaViewModel(unmatchedDim, targetReportDimensions,
                                    allAvailableTargetReportDimensions);
                                Criteria.Add(omitValueCriteria);
                            }
                            // A caption the user already set is kept; otherwise the drill-through
                            // takes the target report's name.
                            if (CaptionSet == false)
                            {
                                SelectedDrillThrough.Caption = targetReport.Name;
                                RaisePropertyChanged(() => Caption);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and also shown to the user in a dialog; any criteria created
                // before the failure are kept.
                IocContainer.Instance.Get<Core.Logging.IOldLogger>().Error<DrillThroughToReportViewModel>("An error occurred when selecting a report for drill through.", ex);
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Lets the user pick the target report in the report folders; OK closes the dialog only
        /// when exactly one report is selected.
        /// </summary>
        private void SelectTargetReport()
        {
            var view = IocContainer.Instance.Get<RepositoryView>();
            // Restores and saves the last folder visited under the Reports preference key, so the
            // next dialog opens where this one left off.
            view.ViewModel.CurrentFolderPreferenceKey = CurrentFolderKey.Reports;
            view.ViewModel.TopFolders = IocContainer.Instance.Get<SpecialRepositoryFolders>()
                .SpecialFolders(new[] { FolderType.Reports, FolderType.UserReports, FolderType.UserData })
                .Select(f => new RepositoryFolderViewModel(f, view.ViewModel, null)).ToList();
            // Only objects whose type name is that of OlapReport are listed, so the selected id
            // always refers to a report.
            view.ViewModel.Filter = d => d.Type == typeof(OlapReport).FullName;

            EventHandler<ButtonClickEventArgs> okClicked = (s, a) =>
            {
                a.CanContinue = view.ViewModel.SelectedItems.Count() == 1;
                if (!a.CanContinue)
                {
                    view.ViewModel.MessagePanelViewModel.SetInfo("Please select one report.", closeAutomatically: true);
                }
            };

            if (IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Select Target Report", okClicked))
            {
                view.ViewModel.SaveCurrentFolder();
                // Assigning through the property reloads the target and rebuilds the criteria;
                // choosing the same report again leaves the criteria unchanged, because the setter
                // ignores an unchanged id.
                TargetReportId = view.ViewModel.SelectedItems.First().Id;
            }
        }

        /// <summary>
        /// Builds TargetReportPath from the target's folder path and name; every failure is only
        /// logged, and the previous path stays in place.
        /// </summary>
        private void SetReportPath()
        {
            var logger = IocContainer.Instance.Get<Core.Logging.IOldLogger>();
            try
            {
                // need to get the report path
                if (TargetReportId != Guid.Empty)
                {
                    var api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                    var repositoryApiResult = api.RepositoryObjects.GetRepositoryObjectDescriptor(TargetReportId.ToString(), false);
                    if (repositoryApiResult.ResultOk)
                    {
                        var targetReportDescriptor = repositoryApiResult.Result;
                        // A missing or deleted target produces no path and no log entry.
                        if (targetReportDescriptor != null && targetReportDescriptor.Exists && targetReportDescriptor.Deleted == false)
                        {
                            var folderApiResult = api.Folders.Get(targetReportDescriptor.FolderId.ToString());
                            if (folderApiResult.ResultOk)
                            {
                                RepositoryFolderModel folder = folderApiResult.Result;
                                // The path is the folder's full path, a slash, then the report
                                // name.
                                TargetReportPath = folder.FullPath() + "/" + targetReportDescriptor.Name;
                            }
                            else
                            {
                                var folderApiErrorMessage = folderApiResult.GetErrorMessage("An unexpected error occurred while trying to set the report path.");
                                logger.Error<DrillThroughToReportViewModel>(folderApiErrorMessage, null);
                            }
                        }
                    }
                    else
                    {
                        var repositoryObjectErrorMessage = repositoryApiResult.GetErrorMessage("An unexpected error occurred while trying to set the report path.");
                        logger.Error<DrillThroughToReportViewModel>(repositoryObjectErrorMessage, null);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error<DrillThroughToReportViewModel>("An unexpected error occurred while trying to set the report path.", ex);
            }
        }
        /// <summary>
        /// Reloads the target and pushes its current selection dimensions into every existing
        /// criterion without clearing or recreating them, unlike OnChangeReport.
        /// </summary>
        private void RefreshTargetReportDimensions()
        {
            LoadTargetReport();
            targetReportDimensions = SelectionDimensions(targetReport);
            foreach (var crit in Criteria)
                crit.RefreshTargetReportDimensions(targetReportDimensions);
        }

        /// <summary>
        /// Except also removes duplicates, so each non-variable dimension appears once; the result
        /// is copied into a List so later enumerations see a fixed set.
        /// </summary>
        private IEnumerable<Dimension> AllowableDrillThroughDimensions(IEnumerable<Dimension> dimensions)
        {
            var variables = dimensions.OfType<VariableDimension>();
            return new List<Dimension>(dimensions.Except(variables));
        }
    }
}
