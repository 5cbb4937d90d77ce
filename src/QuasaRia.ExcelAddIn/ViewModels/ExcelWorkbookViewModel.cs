/*
 * Keeps the report models that sit on one Excel workbook's worksheets and carries them through the
 * workbook's life. InitialiseWorkbook matches the reports serialized in the workbook against
 * repository descriptors and lets the user decide what to do with deleted, modified or missing
 * ones. It then rebuilds each report model with its saved selections, wires up linked filters and
 * offers updates to library-subscribed variables. OpenReport, the drill-through methods,
 * CloseReport and CleanupClosedReports add to or take from the shared openReports list, which
 * OnWorkbookBeforeSave hands to the serializer. Two flags set during opening gate saving: a save
 * is cancelled while opening runs, and serialization is skipped until the loading pass has
 * finished after a successful descriptor fetch.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VSTOContrib.Core.Extensions;
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Selections;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Repository.ModifiedObjects;
using QuasaRia.UI.WPF.ViewModels.Selections.Variables;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF;
using QuasaRia.UI.WPF.Views.Repository;
using QuasaRia.UI.WPF.Views.Validation;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.Excel.AddIn.Helpers;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using QuasaRia.Excel.AddIn.Serialization;
using QuasaRia.Excel.AddIn.Views;
using QuasaRia.SharedClientServices.Reports;
using QuasaRia.UI.WPF.Views.Home;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Olap.Reports.Plugins;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    public class ExcelWorkbookViewModel : QuasaRiaViewModel, IDisposable
    {
        private readonly ILogger logger;

        /// <summary>
        /// Resolved from the IoC container in the constructor; every modal view, message box and
        /// error dialog in this class goes through it.
        /// </summary>
        private readonly UIFactory uiFactory;
        /// <summary>
        /// The report models bound to this workbook, in the order they were opened or loaded.
        /// FindExistingTargetReportIfOpen relies on this order when choosing a drill-through
        /// target. Reports exposes this same list, not a copy.
        /// </summary>
        private readonly List<ExcelReportViewModel> openReports = new List<ExcelReportViewModel>();
        /// <summary>
        /// Makes Dispose run its work only once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// True only while InitialiseWorkbook runs, and reset in its finally block.
        /// OnWorkbookBeforeSave cancels any save requested during that window.
        /// </summary>
        private bool workbookOpenInProgress = false;
        /// <summary>
        /// Starts true so a workbook that never went through InitialiseWorkbook can still be
        /// serialized. InitialiseWorkbook sets it false at the start and back to true only after
        /// the descriptor fetch succeeded and the loading pass ended. After a failed fetch it stays
        /// false, so saves skip serialization rather than writing the partial openReports list.
        /// </summary>
        private bool reportsLoadedSuccessfully = true;

        /// <summary>
        /// Wrapper around the Excel application COM object, shared with every report model created
        /// here. Dispose sets it to null, so members that reach the active sheet, cell or window
        /// cannot be used afterwards.
        /// </summary>
        private ComObjectWrapper<Microsoft.Office.Interop.Excel.Application> excelApplication;

        /// <summary>
        /// Written into the workbook with the reports on save.
        /// ShowFiltersOfSoleReportOnEveryWorksheet also changes how ActiveReport picks its report.
        /// </summary>
        private ExcelAddInWorkbookOptions options = new ExcelAddInWorkbookOptions();

        /// <summary>
        /// Links between filters of reports on different worksheets. Worksheet references are
        /// filled in after loading, reports are pruned from it in DisposeReport, and it is
        /// serialized with the reports.
        /// </summary>
        private LinkedFilterSets linkedFilterSets = new LinkedFilterSets();

        /// <summary>
        /// Re-entrancy guard for UpdateLinkedFilters.
        /// </summary>
        private bool updatingLinkedFilters;

        /// <summary>
        /// Returns the live list, so enumerating it while a report is opened or closed throws, as
        /// any List enumeration does when the list changes.
        /// </summary>
        public IEnumerable<ExcelReportViewModel> Reports => openReports;

        public Workbook Workbook { get; private set; }

        /// <summary>
        /// With the sole-report option on and exactly one report open, that report is returned
        /// whatever sheet is active. Otherwise each report's worksheet COM reference is compared
        /// with the application's active sheet. If no report matches, the result is null; if
        /// several share the active sheet, the last one in openReports wins because the loop does
        /// not stop at the first match.
        /// </summary>
        public ExcelReportViewModel ActiveReport
        {
            get
            {
                ExcelReportViewModel report = null;
                if (this.options.ShowFiltersOfSoleReportOnEveryWorksheet && this.openReports.Count == 1)
                {
                    report = this.openReports.First();
                }
                else
                {
                    // The active sheet is wrapped so its COM reference is released once the
                    // comparison loop ends.
                    using (ComObjectWrapper<Worksheet> activeWorksheet = ((Worksheet)this.excelApplication.Resource.ActiveSheet).WithComCleanup())
                    {
                        foreach (ExcelReportViewModel openReport in this.openReports)
                        {
                            if (openReport.Worksheet.Resource == activeWorksheet.Resource)
                            {
                                report = openReport;
                            }
                        }
                    }
                }

                return report;
            }
        }

        /// <summary>
        /// Set by DetectSavedToCloud from the workbook path.
        /// </summary>
        public bool IsSavedToCloud { get; set; }

        public ExcelAddInWorkbookOptions Options
        {
            get => options;
            set
            {
                options = value;
            }
        }

        public LinkedFilterSets LinkedFilterSets
        {
            get => linkedFilterSets;
            set
            {
                linkedFilterSets = value;
            }
        }

        public bool WorkbookClosing { get; set; }

        /// <summary>
        /// Only stores the workbook and application wrapper and resolves its services. No reports
        /// exist until InitialiseWorkbook or OpenReport fills openReports.
        /// </summary>
        public ExcelWorkbookViewModel(Workbook workbook, ComObjectWrapper<Microsoft.Office.Interop.Excel.Application> excelApplication)
        {
            this.Workbook = workbook;
            this.excelApplication = excelApplication;
            this.logger = IocContainer.Instance.Get<ILogger<ExcelWorkbookViewModel>>();
            this.uiFactory = IocContainer.Instance.Get<UIFactory>();
        }

        /// <summary>
        /// Finds or opens the drill's target report, lets the source report prepare the drill
        /// arguments, activates the target sheet and runs the drill on the target. It returns true
        /// only when a target report was found or opened and the drill was executed, even if that
        /// drill produced validation messages. Messages from opening and from the drill are
        /// gathered into one list and logged together at the end.
        /// </summary>
        public bool ExecuteDrillThroughToReport(
            DrillThroughToReport drillThrough,
            DrillThroughEventArgs args,
            ComObjectWrapper<CustomTaskPaneCollection> taskPanes,
            List<ExcelWorkbookViewModel> openWorkbooks,
            Func<ExcelWorkbookViewModel> createNewWorkbook)
        {
            bool reportFound = false;
            // The drill always starts from the report on the active sheet, as chosen by
            // ActiveReport.
            ExcelReportViewModel sourceReport = this.ActiveReport;

            List<ValidationMessage> validationMessages = new List<ValidationMessage>();

            ExcelReportViewModel targetReport = null;
            // This one setting decides both where a newly opened target goes and whether other
            // open workbooks are searched for an existing target.
            bool openInNewWorkbook = SettingsHelper.DrillToReportDestination == DrillToReportDestination.NewWorkbook;

            if (!drillThrough.AlwaysOpenNewReport)
            {
                // Identify an open report matching the target report id - other workbooks are only searched when drilling to a new workbook.
                List<ExcelWorkbookViewModel> workbooksToSearch = openInNewWorkbook
                    ? openWorkbooks.Except(this.Yield()).ToList()
                    : new List<ExcelWorkbookViewModel>();

                // With a same-workbook destination the list is empty, so only this workbook's
                // reports are considered.
                targetReport = this.FindExistingTargetReportIfOpen(sourceReport, drillThrough.TargetReportId, workbooksToSearch);
            }

            // If no open report was found or we need to open a new report...
            if (drillThrough.AlwaysOpenNewReport || targetReport is null)
            {
                // Shows the wait cursor while the repository is queried and the target grid is
                // built.
                using (new QuasaRiaWaitCursor())
                {
                    if (openInNewWorkbook)
                    {
                        // The caller supplies the new workbook. If it returns null, targetReport
                        // stays null and the method ends up logging messages and returning false.
                        ExcelWorkbookViewModel newWorkbook = createNewWorkbook.Invoke();

                        if (!(newWorkbook is null))
                        {
                            // No extra worksheet is added here because the fresh workbook's active
                            // sheet is used as it is.
                            targetReport = newWorkbook.OpenDrillThroughTargetReport(
                                drillThrough.TargetReportId, false, taskPanes, validationMessages
                            );
                        }
                    }
                    else
                    {
                        // Open the target report to a new worksheet.
                        targetReport = this.OpenDrillThroughTargetReport(drillThrough.TargetReportId, true, taskPanes, validationMessages);
                    }
                }
            }

            if (!(targetReport is null))
            {
                // Order matters: the arguments are given the target report first, then the source
                // report fills in its side of the drill, and only then is the target sheet brought
                // to the front.
                using (new QuasaRiaWaitCursor())
                {
                    args.SetTargetReport(targetReport.Report);
                    sourceReport.PrepareForDrillThroughToReport(args);
                    targetReport.Worksheet.Resource.Activate();
                }

                // Invoke a drill on the source report model now that all the details are in place for a drill to the target report.
                IEnumerable<ValidationMessage> drillValidationMessages = targetReport.ExecuteDrillThroughFromReport(args);
                // Set after the drill call, so an exception thrown by the drill leaves the method
                // without returning.
                reportFound = true;

                if (drillValidationMessages.IsNotNullOrEmpty())
                {
                    validationMessages.AddRange(drillValidationMessages);
                }
            }

            // Runs on every path, including when no target was found; the logger tolerates a null
            // target.
            this.LogDrillThroughValidationMessages(sourceReport, targetReport, validationMessages);

            return reportFound;
        }

        /// <summary>
        /// Runs when a workbook holding serialized reports is opened; progressCallback receives
        /// status text for each stage. It fetches all descriptors in one call, classifies deleted,
        /// modified and missing reports and asks the user about them. Each report found in the
        /// repository is then rebuilt, missing ones marked for removal have their grids cleared,
        /// and linked filters and library variables are refreshed. A failed descriptor fetch shows
        /// an error and loads nothing.
        /// </summary>
        public bool InitialiseWorkbook(IEnumerable<SerializedExcelReport> serializedReports, ComObjectWrapper<CustomTaskPaneCollection> taskPanes, Action<String> progressCallback)
        {
            bool success = true;
            // Ends up holding the DateLastSavedInExcel of the last serialized report that was
            // found in the repository, because each found report overwrites it. For example, with
            // reports saved at dates A, B and C where the second is missing, it holds C; if none
            // are found it stays MinValue.
            DateTime dateSerialized = DateTime.MinValue;

            try
            {
                // Both flags are set before any server call, so a save triggered while this method
                // runs is cancelled and serialization stays disabled until loading completes.
                this.reportsLoadedSuccessfully = false;
                this.workbookOpenInProgress = true;

                QuasaRiaServerRepositoryObjectsApi repositoryApi = IocContainer.Instance.Get<QuasaRiaServerRepositoryObjectsApi>();

                List<ValidationMessage> validationMessages = new List<ValidationMessage>();
                ReportLoadActions reportLoadActions = new ReportLoadActions();

                // Get the descriptors of all reports serialized in the workbook.
                IEnumerable<string> reportIds = serializedReports.Select(r => r.ReportId.ToString());

                progressCallback("Retrieving report details...");
                var repostoryObjectDescriptorsResult = repositoryApi.GetRepositoryObjectDescriptors(reportIds, false);
                if (repostoryObjectDescriptorsResult.ResultOk)
                {
                    // Keyed by report id so each serialized report can be matched by its ReportId
                    // in the passes below.
                    Dictionary<Guid, RepositoryObjectDescriptorModel> descriptors = repostoryObjectDescriptorsResult.Result.ToUniqueDictionary(d => d.Id);

                    // Identify deleted, modified and missing reports.
                    IdentifyDeletedModifiedMissingReports(descriptors, serializedReports, reportLoadActions);

                    // If we have deleted/modified/missing reports ask the user what actions they
                    // would like to take for each.
                    if (reportLoadActions.Any)
                    {
                        // The dialog can overwrite the default action chosen for each report, and
                        // those choices drive the per-report handling in the loop.
                        this.AskUserForReportLoadActions(reportLoadActions);
                    }

                    // One-based and incremented for every serialized report, found or not, so the
                    // "n of m" progress text stays aligned with the total count.
                    int counter = 1;

                    IReportDeserializationService reportDeserializationService = IocContainer.Instance.Get<IReportDeserializationService>();

                    foreach (SerializedExcelReport serializedReport in serializedReports)
                    {
                        if (descriptors.TryGetValue(serializedReport.ReportId, out RepositoryObjectDescriptorModel descriptor))
                        {
                            // Report can be found in the repository.
                            progressCallback($"Loading report {descriptor.Name} ({counter} of {serializedReports.Count()})...");

                            this.logger.LogDebug($"OnWorkbookOpen: Loading report : {descriptor.Name}, Id: {descriptor.Id}.");

                            // Builds the report model and applies the user's choice for a deleted
                            // or modified report.
                            this.InitialiseReport(serializedReport, descriptor, taskPanes, validationMessages, reportLoadActions, reportDeserializationService);

                            // Null save dates become MinValue.
                            dateSerialized = serializedReport.DateLastSavedInExcel ?? DateTime.MinValue;
                        }
                        else
                        {
                            // We don't have a descriptor, so check to see whether the report was missing and
                            // the user wasn't prompted (i.e. chose to remove)...
                            descriptor = reportLoadActions.MissingReports.Keys.FirstOrDefault(m => m.Id == serializedReport.ReportId);
                            // Only missing reports whose action is still Remove get their grid
                            // cleared. A missing report given any other action is left on the
                            // sheet as it is, with no report model created for it.
                            if (!(descriptor is null) && reportLoadActions.MissingReports[descriptor] == MissingObjectViewModel.Actions.Remove)
                            {
                                this.logger.LogDebug($"OnWorkbookOpen: Removing missing report : {descriptor.Name}, Id: {descriptor.Id}.");

                                // GetWorksheet can return null for a sheet that has since been
                                // renamed or deleted; this branch checks for that, as
                                // InitialiseReport does.
                                var reportWorksheet = WorkbookUtils.GetWorksheet(serializedReport.WorksheetName, this.Workbook);
                                if (reportWorksheet != null)
                                {
                                    // The report's sheet is made active before its grid cells are
                                    // removed.
                                    reportWorksheet.Activate();

                                    var gridDisplayHelper = new GridDisplayHelper();
                                    gridDisplayHelper.RemoveReport(serializedReport.Location, reportWorksheet);
                                }
                            }
                        }

                        counter++;
                    }

                    // Build the collection of linked filters now the worksheet references are in place.
                    this.LinkedFilterSets.PopulateWorksheetReferences(this.Workbook);

                    // Initiialise the linked filters for each selection view model.
                    LinkedFiltersHelper.UpdateSelectionViewModelsLinkedFiltersInfo(this);

                    // If loaded a serialized date, check against library to see if any subscribed variables have been updated.
                    this.CheckForUpdatesToSubscribedVariables(dateSerialized);

                    // Enable running all reports from the server.
                    this.reportsLoadedSuccessfully = true;

                    // Only error messages open the dialog. Lower levels are collected but not
                    // shown here.
                    if (validationMessages.Any(m => m.Level == ValidationLevel.Error))
                    {
                        // Show any validation messages that were generated during opening.
                        ValidationMessagesView validationMessagesView = new ValidationMessagesView(validationMessages);
                        // Shows every collected message, not only the errors, once the dialog
                        // opens.
                        this.uiFactory.ShowModalView(validationMessagesView, "Report Opening");
                    }
                }
                else
                {
                    // An error occurred while retrieving descriptors...
                    string message = repostoryObjectDescriptorsResult.GetErrorMessage("An unexpected error occurred while retrieving the reports from QuasaRia Server.");
                    // reportsLoadedSuccessfully stays false on this path, so later saves of this
                    // workbook skip serialization.
                    this.logger.LogError(message);
                    this.uiFactory.ShowMessageBox(message, "QuasaRia Server Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Cleared even when an exception escapes, so saving is not blocked for the rest of
                // the session.
                this.workbookOpenInProgress = false;
            }

            return success;
        }

        private static void IdentifyDeletedModifiedMissingReports(Dictionary<Guid, RepositoryObjectDescriptorModel> descriptors, IEnumerable<SerializedExcelReport> serializedReports, ReportLoadActions reportLoadActions)
        {
            foreach (SerializedExcelReport serializedReport in serializedReports)
            {
                if (descriptors.TryGetValue(serializedReport.ReportId, out RepositoryObjectDescriptorModel descriptor))
                {
                    if (descriptor.Deleted)
                    {
                        // Report in the repository is deleted.
                        reportLoadActions.DeletedReports[descriptor] = DeletedObjectViewModel.Actions.Leave;
                    }
                    else if (descriptor.Version > serializedReport.ReportVersion)
                    {
                        // Report in the repository is newer than on on the workbook.
                        reportLoadActions.ModifiedReports[descriptor] = ModifiedObjectViewModel.Actions.Reload;
                    }
                }
                else if (!reportLoadActions.MissingReports.Keys.Any(d => d.Id == serializedReport.ReportId))
                {
                    // The report cannot be found in the repository (and we haven't already added it).
                    // Sometimes reports can go missing if the user was creating them when the excel file
                    // was saved - generally a new grid reports - but not always.  If the user opens an
                    // older copy of the file then we want to retain the report, but still let them
                    // decide what to do with it.
                    descriptor = new RepositoryObjectDescriptorModel();
                    // Falls back to the worksheet name when no report name was serialized, so the
                    // dialog still has something to show.
                    descriptor.Name = serializedReport.ReportName ?? serializedReport.WorksheetName;
                    descriptor.Id = serializedReport.ReportId;
                    descriptor.Type = typeof(QuasaRia.Core.Reports.Olap.OlapReport).FullName;

                    reportLoadActions.MissingReports[descriptor] = MissingObjectViewModel.Actions.Remove;
                }
            }
        }

        /// <summary>
        /// Shows the modified-objects dialog with the three descriptor sets, then copies each row's
        /// final action back into the matching dictionary. Later steps read only the dictionaries,
        /// so whatever the user chose there is what InitialiseWorkbook and InitialiseReport act on.
        /// </summary>
        private void AskUserForReportLoadActions(ReportLoadActions reportLoadActions)
        {
            ModifiedObjectsView view = IocContainer.Instance.Get<ModifiedObjectsView>();

            view.ViewModel.SetObjects(
                reportLoadActions.DeletedReports.Keys,
                reportLoadActions.ModifiedReports.Keys,
                reportLoadActions.MissingReports.Keys);

            view.ViewModel.ObjectTypes = "Reports";
            view.ViewModel.ObjectIconSource = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/Files/file-o.ico";

            this.uiFactory.ShowModalView(view, "Reports Modified in QuasaRia");

            // Update the reportLoadActions dictionaries - so that we know what the user has chosen for each action.
            view.ViewModel.DeletedObjects.ForEach(vm => reportLoadActions.DeletedReports[vm.Descriptor] = vm.Action);
            view.ViewModel.MissingObjects.ForEach(vm => reportLoadActions.MissingReports[vm.Descriptor] = vm.Action);
            view.ViewModel.ModifiedObjects.ForEach(vm => reportLoadActions.ModifiedReports[vm.Descriptor] = vm.Action);
        }

        /// <summary>
        /// Does nothing when the serialized worksheet can no longer be found or the report model
        /// cannot be created; no message is added in either case. Otherwise the model joins
        /// openReports before any action is applied, so the close and dispose paths can remove it.
        /// For a modified report, Reload rebuilds the grid from the repository version without
        /// restoring the workbook selections, and DetachReport disposes the model but leaves its
        /// cells on the sheet. A deleted report marked Remove is closed with its grid cleared.
        /// Every other report has its serialized selections restored and its planning cells locked
        /// again.
        /// </summary>
        private void InitialiseReport(SerializedExcelReport serializedReport, RepositoryObjectDescriptorModel descriptor, ComObjectWrapper<CustomTaskPaneCollection> taskPanes, List<ValidationMessage> validationMessages, ReportLoadActions reportLoadActions, IReportDeserializationService reportDeserializationService)
        {
            Worksheet worksheet = WorkbookUtils.GetWorksheet(serializedReport.WorksheetName, Workbook);
            if (worksheet != null)
            {
                ExcelReportViewModel reportModel = this.CreateReportModel(worksheet, descriptor, serializedReport.Location, taskPanes, reportDeserializationService);
                if (reportModel != null)
                {
                    this.openReports.Add(reportModel);

                    // Restores the control pane layout and run-all flag exactly as they were
                    // serialized.
                    reportModel.ReportControlPaneLocation = serializedReport.ReportControlPaneLocation;
                    reportModel.ReportControlPaneHeight = serializedReport.ReportControlPaneHeight;
                    reportModel.ReportControlPaneWidth = serializedReport.ReportControlPaneWidth;
                    reportModel.IsIncludedInRunAll = serializedReport.IsIncludedInRunAll;
                    // Replaced with an empty instance when nothing was serialized, because
                    // InitialiseReportSelections later resets the planning data's
                    // non-persistables.
                    reportModel.PlanningData = serializedReport.PlanningData ?? new PlanningData();

                    // Messages from deserializing the repository report are added whichever action
                    // follows.
                    validationMessages.AddRange(reportModel.ValidationMessages);

                    if (reportLoadActions.ModifiedReports.TryGetValue(descriptor, out ModifiedObjectViewModel.Actions action))
                    {
                        // The reports in the repository has been modified after the version that was last serialized to the workbook.
                        if (action == ModifiedObjectViewModel.Actions.Reload)
                        {
                            //  The user chose to reset the grid - so activate the report worksheet and refresh the grid.
                            this.logger.LogDebug($"OnWorkbookOpen: Resetting modified report : {descriptor.Name}, Id: {descriptor.Id}.");

                            // The report's sheet is activated before the grid is rebuilt, as in
                            // the other paths here that rebuild a grid on the active sheet.
                            reportModel.Worksheet.Resource.Activate();
                            reportModel.ResetGrid();
                        }
                        else if (action == ModifiedObjectViewModel.Actions.DetachReport)
                        {
                            // The user chose to detach the report from the workbook.
                            this.logger.LogDebug($"OnWorkbookOpen: Detaching modified report : {descriptor.Name}, Id: {descriptor.Id}.");

                            // Removes the task pane and linked filters and disposes the model; the
                            // grid values stay on the worksheet.
                            this.DisposeReport(reportModel, taskPanes);
                        }
                    }
                    else
                    {
                        // Check to see if the user chose to close the deleted report...
                        bool closed = false;
                        if (reportLoadActions.DeletedReports.TryGetValue(descriptor, out DeletedObjectViewModel.Actions deletedAction))
                        {
                            if (deletedAction == DeletedObjectViewModel.Actions.Remove)
                            {
                                // The user chose to close the report because it has been deleted in the repository.
                                this.logger.LogDebug($"OnWorkbookOpen: Closing report which was deleted in QuasaRia: {reportModel.Report.Name}, Id: {reportModel.Report.Id}.");

                                reportModel.Worksheet.Resource.Activate();
                                // Passing true also unlocks and clears the grid cells and
                                // unfreezes the active window's top row.
                                this.CloseReport(reportModel, taskPanes, true);
                                closed = true;
                            }
                            else
                            {
                                // User chose to detach - note that this report was deleted in QuasaRia.
                                // We use the information about whether a report is deleted in QuasaRia
                                // when deciding whether to show a dialog box during Save As, i.e. to prompt
                                // the user to either save the reports first or disconnect the reports
                                // before doing the save as.
                                reportModel.WasDeletedInQuasaRia = true;
                            }
                        }

                        // If the report wasn't close we need to re-set its selections...
                        if (!closed)
                        {
                            //  Fetch the report and selections from the server and initialise the grid.
                            IEnumerable<ValidationMessage> selectionValidationMessages = InitialiseReportSelections(serializedReport, reportModel);

                            validationMessages.AddRange(selectionValidationMessages);

                            // Unlocking first and then locking reapplies the planning cell locks
                            // from a cleared state for the restored grid.
                            reportModel.UnlockCellsForPlanning();
                            reportModel.LockCellsForPlanning();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the workbook's saved selections against the freshly loaded report, then pushes
        /// only the selections that differ from the report's own into the report. All of them go to
        /// the selections view model. Related-member variables, the variables plugin and the
        /// planning data are then refreshed. The same event args instance collects messages from
        /// every reset step, and its messages are what the method returns.
        /// </summary>
        private static IEnumerable<ValidationMessage> InitialiseReportSelections(SerializedExcelReport serializedReport, ExcelReportViewModel reportModel)
        {
            SelectionCollection selectionCollection = serializedReport.Selections;

            ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();

            OlapResetNonPersistablesEventArgs olapEventArgs = new OlapResetNonPersistablesEventArgs(reportModel.Report, securityInfo);
            olapEventArgs.PreserveVariableMembers = true;

            selectionCollection.ResetConnectionSelectionNonPersistables(olapEventArgs);
            selectionCollection.ResetNonPersistables(olapEventArgs);

            // The selections in their defined order, used both for the comparison and for the view
            // model.
            IEnumerable<ISelection> excelSelections = selectionCollection.SelectionsInOrder();

            List<ISelection> changedSelections = ChangedSelections(reportModel, excelSelections);

            // Update changed selections - variable selections cannot be persisted between sessions as the
            // related member could be another variable so we must go back to the library.
            if (changedSelections.Any())
            {
                // Only differing selections are applied, so the report keeps its repository
                // selections for dimensions whose saved selection is equivalent.
                reportModel.Report.Selections.SetSelections(changedSelections, false);
            }

            // Update selections view model with all them so that the UI is updated.
            reportModel.SelectionsViewModel.SetSelections(excelSelections);

            // Update any variables that have been changed since last serialized to the workbook.
            IEnumerable<RelatedMemberVariableMember> relatedMemberVariableMembers = excelSelections.OfType<RelatedMemberVariableSelection>().Select(s => ((RelatedMemberDimension)s.Dimension).VariableMember);
            if (relatedMemberVariableMembers.Any())
            {
                reportModel.Report.Selections.UpdateVariables(relatedMemberVariableMembers);
            }

            // Update report's variables plugin - so that selections code knows to check with variables first before the dimension members.
            VariablesPlugin variablesPlugin = reportModel.Report.PluginManager.GetIfExists<VariablesPlugin>();
            // Reports without a variables plugin skip this step.
            variablesPlugin?.UpdateVariablesInReport();

            // Update the planning data.
            reportModel.PlanningData.ResetNonPersistables(olapEventArgs);

            return olapEventArgs.ValidationMessages;
        }

        /// <summary>
        /// Pairs each workbook selection with the report's selection over the same dimensions,
        /// compared in order, and keeps the workbook selection when the two are not equivalent.
        /// Workbook selections with no counterpart are dropped, not added. For example, if the
        /// report has selections on [Time] and [Product] and the workbook has [Time] changed,
        /// [Product] unchanged and [Region], only the workbook's [Time] selection is returned.
        /// </summary>
        private static List<ISelection> ChangedSelections(ExcelReportViewModel reportModel, IEnumerable<ISelection> excelSelections)
        {
            List<ISelection> changedSelections = new List<ISelection>();

            List<ISelection> existingSelections = reportModel.Report.Selections.SelectionsInOrder().ToList();

            foreach (ISelection excelSelection in excelSelections)
            {
                // SequenceEqual is order-sensitive, so the same dimensions listed in a different
                // order do not match.
                ISelection existingSelection = existingSelections.FirstOrDefault(r => r.Dimensions.SequenceEqual(excelSelection.Dimensions));
                if (existingSelection != null)
                {
                    if (!existingSelection.AreEquivalent(excelSelection))
                    {
                        changedSelections.Add(excelSelection);
                    }
                }
            }

            return changedSelections;
        }

        /// <summary>
        /// Runs the discover, ask and apply steps in turn. The dialog opens only when at least one
        /// subscribed variable has a library version, and updates are applied only for the
        /// variables the user ticked.
        /// </summary>
        private void CheckForUpdatesToSubscribedVariables(DateTime dateSerialized)
        {
            List<UpdatedSubscribedVariableViewModel> updatedVariables = this.DiscoverUpdatedVariables(dateSerialized);
            if (updatedVariables.Any())
            {
                List<UpdatedSubscribedVariableViewModel> variablesToUpdate = this.AskUserForVariableUpdateActions(updatedVariables);
                if (variablesToUpdate.Any())
                {
                    UpdateVariablesInReports(variablesToUpdate);
                }
            }
        }

        /// <summary>
        /// For each open report that has a library plugin, each related-member variable selection
        /// subscribed in the library is looked up as of dateSerialized; a non-null library
        /// dimension is recorded as an update. Updates whose selection is linked by a linked filter
        /// to an earlier-recorded update on another sheet are grouped under that earlier one, which
        /// becomes their primary. For example, with reports A on Sheet1 and B on Sheet2 linked on
        /// dimension X, A is recorded first, and B is added to A's LinkedViewModels with A as its
        /// primary. Both A and B stay in the flat list that is returned.
        /// </summary>
        private List<UpdatedSubscribedVariableViewModel> DiscoverUpdatedVariables(DateTime dateSerialized)
        {
            List<UpdatedSubscribedVariableViewModel> updatedVariables = new List<UpdatedSubscribedVariableViewModel>();
            IEnumerable<ValidationMessage> validationMessages = null;

            foreach (ExcelReportViewModel openReport in this.openReports)
            {
                LibraryPlugin libraryPlugin = openReport.Report.PluginManager.GetIfExists<LibraryPlugin>();
                if (libraryPlugin != null)
                {
                    // If the report selections are subscribed to a library, we need to see if they have a newer version in the library.
                    foreach (RelatedMemberVariableSelection variableSelection in openReport.Report.Selections.Selections.OfType<RelatedMemberVariableSelection>())
                    {
                        // The cast assumes every RelatedMemberVariableSelection's dimension is a
                        // RelatedMemberDimension.
                        RelatedMemberDimension excelVariableDimension = (RelatedMemberDimension)variableSelection.Dimension;
                        if (libraryPlugin.IsSubscribed(excelVariableDimension.VariableMember.Id))
                        {
                            // validationMessages is an out argument never read afterwards, so
                            // any messages from the library are dropped.
                            RelatedMemberDimension libraryVariableDimension = (RelatedMemberDimension)libraryPlugin.GetLibraryObject(excelVariableDimension.VariableMember.Id, dateSerialized, out validationMessages);
                            if (libraryVariableDimension != null)
                            {
                                UpdatedSubscribedVariableViewModel updatedVariableViewModel = new UpdatedSubscribedVariableViewModel
                                {
                                    Report = openReport,
                                    ExcelVariableDimension = excelVariableDimension,
                                    LibraryVariableDimension = libraryVariableDimension
                                };

                                IEnumerable<LinkedFilterIdentifier> linkedFilters = LinkedFilterSets
                                    .SelectMany(lfs => lfs.FindLinkedFiltersFor(openReport, variableSelection));

                                // The primary is the first update already recorded whose dimension
                                // unique name and worksheet match any of this selection's linked
                                // filters. An update found earlier in the loop can therefore never
                                // point at one found later.
                                UpdatedSubscribedVariableViewModel primaryLinkedViewModel =
                                    updatedVariables.FirstOrDefault(
                                        vm => linkedFilters.Any(lf =>
                                            lf.DimensionUniqueName == vm.ExcelVariableDimension.UniqueName &&
                                            lf.Worksheet == vm.Report.Worksheet.Resource)
                                    );

                                if (primaryLinkedViewModel != null)
                                {
                                    primaryLinkedViewModel.LinkedViewModels.Add(updatedVariableViewModel);
                                    updatedVariableViewModel.PrimaryLinkedViewModel = primaryLinkedViewModel;
                                }

                                updatedVariables.Add(updatedVariableViewModel);
                            }
                        }
                    }
                }
            }

            return updatedVariables;
        }

        /// <summary>
        /// The result of the modal view is not checked, so the updates returned are those whose
        /// UpdateExcelWithLibrary flag is set when the dialog closes, in list order.
        /// </summary>
        private List<UpdatedSubscribedVariableViewModel> AskUserForVariableUpdateActions(List<UpdatedSubscribedVariableViewModel> updatedVariables)
        {
            UpdatedVariableActionsView view = IocContainer.Instance.Get<UpdatedVariableActionsView>();
            view.ViewModel.Updates.AddRange(updatedVariables);
            this.uiFactory.ShowModalView(view, "Shared Variables Updated in Library");
            return view.ViewModel.Updates.Where(u => u.UpdateExcelWithLibrary).ToList();
        }

        /// <summary>
        /// For each chosen update, the library dimension is first reset against the target report.
        /// Only when that reset returns true are the report's variables replaced and the matching
        /// selection view model shown the new related member. Each affected report's grid is then
        /// rebuilt once through the set; for example, two updates in report A and one in report B
        /// give one ResetGrid each for A and B. If no selection view model matches, only the UI
        /// update is skipped.
        /// </summary>
        private static void UpdateVariablesInReports(List<UpdatedSubscribedVariableViewModel> variablesToUpdate)
        {
            if (variablesToUpdate.Count > 0)
            {
                HashSet<ExcelReportViewModel> reportsToBeRefreshed = new HashSet<ExcelReportViewModel>();

                foreach (UpdatedSubscribedVariableViewModel variableToUpdate in variablesToUpdate)
                {
                    ExcelReportViewModel reportModel = variableToUpdate.Report;

                    ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();

                    OlapResetNonPersistablesEventArgs olapEventArgs = new OlapResetNonPersistablesEventArgs(reportModel.Report, securityInfo);
                    if (variableToUpdate.LibraryVariableDimension.ResetNonPersistables(olapEventArgs))
                    {
                        // Update the report's variable members with the updated one from the library...
                        RelatedMemberVariableMember relatedMemberVariable = variableToUpdate.LibraryVariableDimension.VariableMember;
                        // The report's variable list is updated with this single library variable
                        // member.
                        reportModel.Report.UpdateVariables(relatedMemberVariable.Yield());

                        // Update the selections view model to indicate the new related member so that the UI updates to show it.
                        RelatedMemberDimensionSelectionViewModel relatedMemberSelectionViewModel = reportModel.SelectionsViewModel.Selections
                            .OfType<RelatedMemberDimensionSelectionViewModel>()
                            .FirstOrDefault(s => s.Dimension == variableToUpdate.ExcelVariableDimension);

                        relatedMemberSelectionViewModel?.UpdateRelatedMember(relatedMemberVariable.RelatedMember);

                        reportsToBeRefreshed.Add(reportModel);
                    }
                }

                foreach (ExcelReportViewModel reportToBeRefreshed in reportsToBeRefreshed)
                {
                    reportToBeRefreshed.ResetGrid();
                }
            }
        }

        /// <summary>
        /// Called before Excel saves. cancel is set to true only while the workbook is still
        /// opening. Otherwise the reports are written into the workbook first; a serialization
        /// failure is logged and shown but does not cancel the save.
        /// </summary>
        public void OnWorkbookBeforeSave(Workbook workbook, ref bool cancel)
        {
            if (this.workbookOpenInProgress)
            {
                cancel = true;
                return;
            }

            this.ExecuteSafely(() =>
            {
                this.SerializeReports(workbook);
            });
        }

        /// <summary>
        /// Writes nothing when the last load pass did not finish, as tracked by
        /// reportsLoadedSuccessfully.
        /// </summary>
        private void SerializeReports(Workbook workbook)
        {
            if (this.reportsLoadedSuccessfully)
            {
                this.logger.LogDebug($"OnWorkbookBeforeSave: Count of QuasaRia reports: {this.openReports.Count}.");

                ExcelReportSerializer serializer = new ExcelReportSerializer(workbook);
                // The options and linked filter sets are written together with the open reports.
                serializer.Serialize(this.openReports, this.options, this.linkedFilterSets);
            }
        }

        /// <summary>
        /// Removes a report model from this workbook and disposes it, then refreshes the
        /// linked-filter info of the reports that remain. With removeGridResults, the planning
        /// locks are lifted before the grid cells are cleared, and the active window's top row is
        /// unfrozen. Any exception is logged and shown rather than thrown, leaving later steps in
        /// the block undone.
        /// </summary>
        public void CloseReport(ExcelReportViewModel reportModel, ComObjectWrapper<CustomTaskPaneCollection> taskPanes, bool removeGridResults = false)
        {
            this.ExecuteSafely(() =>
            {
                if (removeGridResults)
                {
                    reportModel.UnlockCellsForPlanning();

                    var gridDisplayHelper = new GridDisplayHelper();
                    gridDisplayHelper.RemoveReport(reportModel.ReportLocation, reportModel.Worksheet.Resource);
                }

                this.openReports.Remove(reportModel);

                if (removeGridResults)
                {
                    // Acts on the application's active window, not on the report's worksheet as
                    // such, so the report's sheet must be the active one for this to affect it.
                    this.UnfreezeTopRow();
                }

                this.DisposeReport(reportModel, taskPanes);

                // Refreshed after removal so the remaining reports no longer show links to the
                // closed one.
                LinkedFiltersHelper.UpdateSelectionViewModelsLinkedFiltersInfo(this);
            });
        }

        /// <summary>
        /// Spreads a selection change from the origin report to the reports linked to it. A call
        /// that arrives while an update is already running returns at once, so one change is
        /// propagated a single time instead of recursing.
        /// </summary>
        public void UpdateLinkedFilters(ExcelReportViewModel originReportViewModel, ISelection newSelection)
        {
            if (!this.updatingLinkedFilters)
            {
                try
                {
                    this.updatingLinkedFilters = true;
                    LinkedFiltersHelper.UpdateLinkedFilters(this, originReportViewModel, newSelection);
                }
                finally
                {
                    this.updatingLinkedFilters = false;
                }
            }
        }

        /// <summary>
        /// Starts every report flagged for run-all, each inside a logging scope carrying its report
        /// id. Rendering is handed back through the queue and callback. Because the whole loop runs
        /// inside ExecuteSafely, an exception in one report stops the remaining reports and is
        /// shown once.
        /// </summary>
        public void RunAllReports(ConcurrentQueue<ExcelReportViewModel> reportsToBeRendered, Action<Object, EventArgs> renderCompletedReports)
        {
            this.ExecuteSafely(() =>
            {
                foreach (ExcelReportViewModel reportModel in this.openReports)
                {
                    if (reportModel.IsIncludedInRunAll)
                    {
                        using (this.logger.BeginScope("ReportId", reportModel.Report.Id))
                        {
                            reportModel.RunReport(reportsToBeRendered, renderCompletedReports);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Closes report models whose worksheet no longer exists in the workbook. Every report is
        /// first marked for closing, and the mark is cleared for each report whose worksheet
        /// matches a sheet still present. A failed COM comparison keeps the report marked. Marked
        /// reports are closed without touching grid cells, since their sheet is gone. A
        /// COMException is ignored and any other exception is logged, so this method itself does
        /// not throw.
        /// </summary>
        public void CleanupClosedReports(ComObjectWrapper<CustomTaskPaneCollection> taskPanes)
        {
            this.logger.LogDebug("ExcelWorkbookViewModel CleanupClosedReports started.");

            // Grab all the worksheets in the workbook that are associated with QuasaRia reports.
            Dictionary<ExcelReportViewModel, bool> toBeClosedReports = new Dictionary<ExcelReportViewModel, bool>();
            // Assume every report is closed until its worksheet is found below.
            foreach (ExcelReportViewModel reportModel in this.openReports)
            {
                toBeClosedReports[reportModel] = true;
            }

            try
            {
                // Search all the worksheets in the currently being closed workbook and identify which
                // QuasaRia reports are associated with workbooks which are going to be closed...
                foreach (Worksheet worksheet in this.Workbook.Worksheets.ComLinq<Worksheet>())
                {
                    foreach (ExcelReportViewModel reportModel in this.openReports)
                    {
                        try
                        {
                            if (reportModel.Worksheet.Resource == worksheet)
                            {
                                // Cleared once a matching sheet is found; a later failed
                                // comparison for the same report can set the mark again.
                                toBeClosedReports[reportModel] = false;
                            }
                        }
                        catch
                        {
                            // Accessing the COM object for the worksheet probably failed because the workbook has already been closed.
                            toBeClosedReports[reportModel] = true;
                        }
                    }
                }

                // For QuasaRia reports associated with workbooks that we think are being closed technically, let's double
                // check whether there is a worksheet with a matching name before closing the report...  This
                // can happen when the worksheet containing the report model was deleted during a session.
                foreach (KeyValuePair<ExcelReportViewModel, bool> kv in toBeClosedReports.Where(s => s.Value))
                {
                    // Cache the report name since the report model may get null'd when we close it.
                    string reportName = kv.Key.Report.Name;
                    this.logger.LogDebug($"ExcelWorkbookViewModel CleanupClosedReports - closing report {reportName}.");

                    // Close the report and detach it from the associated worksheet...
                    this.CloseReport(kv.Key, taskPanes, false);
                    this.logger.LogDebug($"ExcelWorkbookViewModel CleanupClosedReports - finished closing report {reportName}.");
                }
            }
            catch (COMException)
            {
                // This is okay, sometimes this process competes with the Workbook_Close event
                // event in the ThisAddIn, so just ignore.
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "An unexpected error occurred while cleaning up closed reports.");
            }

            this.logger.LogDebug("ExcelWorkbookViewModel CleanupClosedReports completed.");
        }

        /// <summary>
        /// Lets the user pick a report in the Home view and opens it at the active cell of the active
        /// worksheet, or on a new worksheet when the active one already holds a report.
        /// </summary>
        /// <param name="taskPanes">The add-in's task panes, which get the report's control pane.</param>
        /// <returns>True when a report was opened.</returns>
        public bool OpenReport(ComObjectWrapper<CustomTaskPaneCollection> taskPanes)
        {
            var view = IocContainer.Instance.Get<HomeView>();
            // The Home view lists only the reports, user reports and user data special folders;
            // any of these that resolves to null is left out.
            view.ViewModel.RepositoryViewModel.TopFolders = IocContainer.Instance.Get<SpecialRepositoryFolders>()
                .SpecialFolders(new[] { FolderType.Reports, FolderType.UserReports, FolderType.UserData })
                .Where(folder => folder != null)
                .Select(folder => new RepositoryFolderViewModel(folder, view.ViewModel.RepositoryViewModel, null))
                .ToList();

            // A dialog that is not confirmed opens nothing and returns false.
            if (!this.uiFactory.ShowModalView(view, "QuasaRia Home", null, null, null, true, ResizeMode.CanResize, false))
            {
                return false;
            }

            view.ViewModel.SaveState();
            // Only the first selected item is opened, and an empty selection returns false.
            RepositoryObjectDescriptorModel descriptor = view.ViewModel.SelectedItems.FirstOrDefault();
            if (descriptor is null)
            {
                return false;
            }

            using (new QuasaRiaWaitCursor())
            {
                if (this.ReportOnWorksheet((Worksheet)this.Workbook.ActiveSheet) != null)
                {
                    // A report already on the active sheet causes a new worksheet to be added
                    // after it; Excel makes the added sheet active, so the report lands there.
                    this.Workbook.Worksheets.Add(After: this.Workbook.ActiveSheet);
                }

                // The active cell becomes the report's top-left corner, with the row in X and the
                // column in Y; for example, cell C5 gives Point(5, 3).
                Range activeCell = this.excelApplication.Resource.ActiveCell;
                var location = new ExcelReportLocation() { TopLeftCell = new System.Drawing.Point(activeCell.Row, activeCell.Column) };
                ExcelReportViewModel report = this.CreateReportModel((Worksheet)this.Workbook.ActiveSheet, descriptor, location, taskPanes, IocContainer.Instance.Get<IReportDeserializationService>());
                if (report is null)
                {
                    return false;
                }

                // The grid is built and locked before the report joins openReports, and the
                // linked-filter info is refreshed only after it has joined.
                report.ResetGrid();
                report.LockCellsForPlanning();
                this.openReports.Add(report);
                LinkedFiltersHelper.UpdateSelectionViewModelsLinkedFiltersInfo(this);
                return true;
            }
        }

        /// <summary>
        /// Compares COM worksheet references and returns the first match, or null when no open
        /// report sits on the given sheet.
        /// </summary>
        public ExcelReportViewModel ReportOnWorksheet(Worksheet worksheet)
        {
            return this.openReports.FirstOrDefault(r => r.Worksheet.Resource == worksheet);
        }

        /// <summary>
        /// Loads a drill target from the repository and builds it at A1, which is Point(1, 1), on
        /// the active sheet or on a new sheet added after it. The top row is frozen, the grid is
        /// built and locked, and the report joins openReports. Unlike CreateReportModel, no folder
        /// lookup is made: the folder path is empty and the type is always Grid. A server error, an
        /// unlicensed module, a deleted or empty report and a missing cube each show a message and
        /// return null; only the deleted or empty case adds a validation message.
        /// </summary>
        private ExcelReportViewModel OpenDrillThroughTargetReport(Guid targetReportId, bool addNewWorksheet, ComObjectWrapper<CustomTaskPaneCollection> taskPanes, List<ValidationMessage> validationMessages)
        {
            ExcelReportViewModel targetReport = null;

            // Report isn't currently in an excel file, so now attempt to open it.
            try
            {
                this.logger.LogDebug("Attempting to open drill through target report.");

                QuasaRiaServerApi quasaRiaServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();

                // The descriptor is fetched from the server here, since the drill carries only the
                // target id.
                var repositoryResult = quasaRiaServerApi.RepositoryObjects.GetRepositoryObjectDescriptor(targetReportId.ToString(), true);
                if (repositoryResult.ResultOk)
                {
                    RepositoryObjectDescriptorModel reportDescriptor = repositoryResult.Result;

                    IReportDeserializationService reportDeserializationService = IocContainer.Instance.Get<IReportDeserializationService>();
                    ReportDeserializationResult reportDeserializationResult = reportDeserializationService.CheckReportLicenceAndDeserialize(reportDescriptor);

                    OlapReport reportToDrillThroughTo = reportDeserializationResult.Report;
                    if (reportDeserializationResult.IsReportLicenced)
                    {
                        // Add any validation messages from report deserialization.
                        if (reportDeserializationResult.ValidationMessages.IsNotNullOrEmpty())
                        {
                            validationMessages.AddRange(reportDeserializationResult.ValidationMessages);
                        }

                        // Report has been found...  Import it onto the current workbook - in a new worksheet...
                        if (reportToDrillThroughTo != null && !reportDescriptor.Deleted)
                        {
                            if (addNewWorksheet)
                            {
                                // Add a new worksheet after the currently selected one...
                                this.Workbook.Worksheets.Add(After: this.Workbook.ActiveSheet);
                            }

                            // After the optional add, the active sheet is either the new sheet or
                            // the one the drill was started from.
                            ComObjectWrapper<Worksheet> worksheet = ((Worksheet)this.Workbook.ActiveSheet).WithComCleanup();

                            ExcelReportLocation location = new ExcelReportLocation() { TopLeftCell = new System.Drawing.Point(1, 1) };
                            targetReport = new ExcelReportViewModel(reportDeserializationResult.Report, location, worksheet.Resource, taskPanes, this.excelApplication)
                            {
                                WorkbookViewModel = this,
                                FullFolderPath = String.Empty,
                                ReportVersion = reportDescriptor.Version,
                                ValidationMessages = reportDeserializationResult.ValidationMessages,
                                ReportType = ReportType.Grid
                            };

                            // QuasaRia grids use the FreezePanes feature...  When bound to active worksheet - we only want to do this
                            // to the new worksheet - enable the freeze panes on the grid report.
                            this.FreezeTopRow();

                            targetReport.ResetGrid();
                            targetReport.LockCellsForPlanning();

                            this.openReports.Add(targetReport);

                            this.logger.LogDebug($"Opened drill through target report '{reportToDrillThroughTo.Name}' with ID {reportToDrillThroughTo.Id}.");
                        }
                        else
                        {
                            string message = "The target report cannot be found in the repository. The target report may have been deleted or the source report was imported without all of the reports that it can drill to.";
                            validationMessages.Add(ValidationMessage.Error(message));
                            this.uiFactory.ShowMessageBox(message, "Drill Through", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        string message = $"The {reportDeserializationResult.ModuleShortCode} module used by this drill is not currently licenced.";
                        this.logger.LogDebug(message);
                        this.uiFactory.ShowMessageBox(message, "Drill Through", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    string message = repositoryResult.GetErrorMessage("An unexpected error occurred while retrieving the target report from QuasaRia Server.");
                    this.logger.LogError(message);
                    this.uiFactory.ShowMessageBox(message, "QuasaRia Server Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (CubeNotFoundException)
            {
                string message = "The cube used by the target report has been removed from the catalog. The target report should be deleted from the repository and any drill throughs to that report should also be removed.";
                this.logger.LogWarning(message);
                this.uiFactory.ShowMessageBox(message, "Drill Through", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return targetReport;
        }

        /// <summary>
        /// Builds a report model from the current repository copy of the report, fetched again by
        /// the descriptor's id, and from its folder. The folder supplies the displayed path, with
        /// '/' turned into '\' (so "Reports/Sales" becomes "Reports\Sales"), and the report type.
        /// An unlicensed module or a failed descriptor fetch shows a message box and returns null.
        /// A failed folder lookup returns null with no message. Callers treat null as "report not
        /// opened".
        /// </summary>
        private ExcelReportViewModel CreateReportModel(Worksheet worksheet, RepositoryObjectDescriptorModel descriptor, ExcelReportLocation location, ComObjectWrapper<CustomTaskPaneCollection> taskPanes, IReportDeserializationService reportDeserializationService)
        {
            ExcelReportViewModel reportModel = null;

            QuasaRiaServerApi quasaRiaServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();

            var repositoryResult = quasaRiaServerApi.RepositoryObjects.GetRepositoryObjectDescriptor(descriptor.Id.ToString(), true);
            if (repositoryResult.ResultOk)
            {
                ReportDeserializationResult reportDeserializationResult = reportDeserializationService.CheckReportLicenceAndDeserialize(repositoryResult.Result);
                if (reportDeserializationResult.IsReportLicenced)
                {
                    var folderResult = quasaRiaServerApi.Folders.Get(descriptor.FolderId.ToString());
                    if (folderResult.ResultOk)
                    {
                        reportModel = new ExcelReportViewModel(reportDeserializationResult.Report, location, worksheet, taskPanes, this.excelApplication)
                        {
                            WorkbookViewModel = this,
                            FullFolderPath = folderResult.Result.FullPath().Replace('/','\\'),
                            ReportVersion = descriptor.Version,
                            ValidationMessages = reportDeserializationResult.ValidationMessages,
                            ReportType = folderResult.Result.GetReportType()
                        };

                        // Elapsed time is printed with no decimals, so 152.7 ms is logged as
                        // "153ms".
                        this.logger.LogInformation($"Opened report '{descriptor.Name}'. Deserialization took {reportDeserializationResult.DeserializeElapsedTime.TotalMilliseconds:F0}ms. ReportType={reportModel.ReportType.ToDescription()}");
                    }
                }
                else
                {
                    string message = $"The {reportDeserializationResult.ModuleShortCode} module used by this report is not currently licenced.";
                    this.uiFactory.ShowMessageBox(message, "Not Licenced", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                this.DisplayQuasaRiaServerError(repositoryResult);
            }

            return reportModel;
        }

        /// <summary>
        /// Logs the result's error text and shows it in an error box; a null default message is
        /// passed to GetErrorMessage.
        /// </summary>
        private void DisplayQuasaRiaServerError<T>(QuasaRiaServerApiResult<T> apiResult)
        {
            string message = apiResult.GetErrorMessage(null);
            this.logger.LogError(message);
            this.uiFactory.ShowMessageBox(message, "QuasaRia Server Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// An unsaved workbook has an empty path and gives false. A local or network path parses to
        /// a file URI and also gives false. Only an http or https path gives true. A path that Uri
        /// cannot parse throws, which is swallowed and leaves the previous value in place.
        /// </summary>
        public void DetectSavedToCloud()
        {
            try
            {
                var path = string.IsNullOrEmpty(Workbook.Path) ? null : new Uri(Workbook.Path);
                this.IsSavedToCloud = path?.Scheme == Uri.UriSchemeHttp || path?.Scheme == Uri.UriSchemeHttps;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Disposes every report model and drops the application reference, only on the first call.
        /// Task panes are not removed and the list is not cleared here.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.openReports.ForEach(r => r.Dispose());
                this.excelApplication = null;
                this.disposed = true;
            }
        }

        /// <summary>
        /// Takes one report model out of this workbook: its task pane is removed from the add-in's
        /// collection with any failure swallowed, its linked filters are pruned, and it is removed
        /// from openReports and disposed. Grid cells on the worksheet are not touched.
        /// </summary>
        private void DisposeReport(ExcelReportViewModel reportModel, ComObjectWrapper<CustomTaskPaneCollection> taskPanes)
        {
            this.logger.LogDebug("DisposeReport started.");

            try
            {
                taskPanes.Resource.Remove(reportModel.ExcelCustomTaskPane.Resource);
            }
            catch (Exception)
            {
            }

            // Update linked filters before removing report from the open reports collection!
            this.LinkedFilterSets.RemoveFiltersForWorksheet(reportModel);

            this.openReports.Remove(reportModel);
            reportModel.Dispose();

            this.logger.LogDebug("DisposeReport completed.");
        }

        /// <summary>
        /// Freeze panes are turned off before the split row is reset to 0, in that order, on the
        /// active window. Excel can reject COM calls while it is busy, so the change is made
        /// through Retry.
        /// </summary>
        private void UnfreezeTopRow()
        {
            // Attempt this multiple times...
            WorkbookUtils.Retry<ExcelWorkbookViewModel>(() =>
            {
                this.logger.LogDebug($"Unfreeze top row started.");

                using (ComObjectWrapper<Microsoft.Office.Interop.Excel.Window> window = this.excelApplication.Resource.ActiveWindow.WithComCleanup())
                {
                    window.Resource.FreezePanes = false;
                    window.Resource.SplitRow = 0;
                }

                this.logger.LogDebug($"Unfreeze top row completed.");
            },
            // Retry at most five times - after that give up.
            5);
        }

        /// <summary>
        /// Setting the split at row 1 before freezing leaves exactly the top row frozen in the
        /// active window.
        /// </summary>
        private void FreezeTopRow()
        {
            // Attempt this multiple times...
            WorkbookUtils.Retry<ExcelWorkbookViewModel>(() =>
            {
                this.logger.LogDebug($"Freeze top row started.");

                using (ComObjectWrapper<Microsoft.Office.Interop.Excel.Window> window = this.excelApplication.Resource.ActiveWindow.WithComCleanup())
                {
                    window.Resource.SplitRow = 1;
                    window.Resource.FreezePanes = true;
                }

                this.logger.LogDebug($"Freeze top row completed.");
            },
            // Retry at most five times - after that give up.
            5);
        }

        /// <summary>
        /// Writes nothing when the list is empty. Otherwise one warning is logged with a header
        /// naming both reports, followed by one "Level: text" line per message. A null target
        /// report leaves its name and id blank in the header.
        /// </summary>
        private void LogDrillThroughValidationMessages(ExcelReportViewModel sourceReport, ExcelReportViewModel targetReport, List<ValidationMessage> validationMessages)
        {
            if (validationMessages.Any())
            {
                StringBuilder s = new StringBuilder($"Validation messages when drilling from '{sourceReport.Report.Name}' (Id: {sourceReport.Report.Id} to '{targetReport?.Report?.Name}' (Id: {targetReport?.Report?.Id}).");
                s.AppendLine();

                foreach (ValidationMessage message in validationMessages)
                {
                    s.AppendLine($"{message.Level}: {message.Message}");
                }

                this.logger.LogWarning(s.ToString());
            }
        }

        /// <summary>
        /// Other workbooks are searched first, in the order given, and the first report with the
        /// target id wins. In this workbook, the first matching report positioned after the source
        /// in openReports is preferred, then any matching report other than the source. For
        /// example, with [T1, S, T2], T2 is chosen; with [T1, S], T1 is chosen; and when the only
        /// match is the source itself, null is returned. A source not in the list gives index -1,
        /// so any match counts as following it.
        /// </summary>
        private ExcelReportViewModel FindExistingTargetReportIfOpen(ExcelReportViewModel sourceReport, Guid targetReportId, List<ExcelWorkbookViewModel> openWorkbooks)
        {
            ExcelReportViewModel targetReport = null;

            // Look through all the potential workbooks and find the first with a report with a matching id.
            for (int workbookIndex = 0; targetReport is null && workbookIndex < openWorkbooks.Count; workbookIndex++)
            {
                targetReport = openWorkbooks[workbookIndex].Reports.FirstOrDefault(r => r.Report.Id == targetReportId);
            }

            if (targetReport is null)
            {
                // If a target report isn't found - locate the source report and look for any other reports
                // positioned after it in the open reports collection with a matching id.
                int index = this.openReports.IndexOf(sourceReport);
                var orderedReports = this.openReports.Where(r => (r.Report.Id == targetReportId) && (this.openReports.IndexOf(r) > index)).OrderBy(r => this.openReports.IndexOf(r));

                // If nothing was found following the source report in the workbook - look for any reports with matching id that are NOT the source report.
                if (!orderedReports.Any())
                {
                    orderedReports = this.openReports.Where(r => (r.Report.Id == targetReportId) && (r != sourceReport)).OrderBy(r => this.openReports.IndexOf(r));
                }

                targetReport = orderedReports.FirstOrDefault();
            }

            this.logger.LogDebug(targetReport is null ? "No existing worksheet found for this drill through target." : "Found existing worksheet for this drill through target and will re-use it.");

            return targetReport;
        }

        /// <summary>
        /// Runs an action and turns any exception into a log entry and an error dialog. Failures
        /// while logging or showing the dialog are swallowed too, so the caller always continues.
        /// </summary>
        private void ExecuteSafely(System.Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Don't let this exception bubble or we could halt the application shutdown / workbook closing...
                try
                {
                    this.logger.LogError(ex, ex.Message);

                    uiFactory.ShowErrorDialog(ex);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Holds the action chosen for each deleted, modified and missing report descriptor;
        /// defaults are filled in by IdentifyDeletedModifiedMissingReports and overwritten with the
        /// user's choices.
        /// </summary>
        private class ReportLoadActions
        {
            /// <summary>
            /// True when any of the three dictionaries has an entry, which is the condition for
            /// showing the dialog.
            /// </summary>
            public bool Any => this.DeletedReports.Any() || this.ModifiedReports.Any() || this.MissingReports.Any();

            public Dictionary<RepositoryObjectDescriptorModel, DeletedObjectViewModel.Actions> DeletedReports { get; set; } = new Dictionary<RepositoryObjectDescriptorModel, DeletedObjectViewModel.Actions>();
            public Dictionary<RepositoryObjectDescriptorModel, ModifiedObjectViewModel.Actions> ModifiedReports { get; set; } = new Dictionary<RepositoryObjectDescriptorModel, ModifiedObjectViewModel.Actions>();
            public Dictionary<RepositoryObjectDescriptorModel, MissingObjectViewModel.Actions> MissingReports { get; set; } = new Dictionary<RepositoryObjectDescriptorModel, MissingObjectViewModel.Actions>();
        }
    }
}
