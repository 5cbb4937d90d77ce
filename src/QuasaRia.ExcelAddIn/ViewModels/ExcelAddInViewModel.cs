/*
 * Ties the Excel add-in's ribbon to per-workbook report view models, reacting to Excel's workbook
 * and sheet events and to the user's ribbon commands. The constructor wires each RelayCommand to a
 * private On* delegate, and each action runs inside WorkbookUtils.ExecuteSafely. An action
 * typically calls Initialize, which shows a splash until ExcelInitializer succeeds, then
 * CheckUserIsNotEditing, then EnsureLoggedIn, and finally works on ActiveWorkbook or ActiveReport.
 * Those two are resolved by matching Excel's active workbook against the openWorkbooks list. The
 * workbook list, the reportsToBeRendered queue, IsLoggedIn and isSavingWorkbook are shared across
 * the event handlers, and StateChanged is raised whenever the ribbon's enabled state may have
 * moved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Web;
using QuasaRia.Excel.AddIn.Dialogs;
using QuasaRia.Excel.AddIn.Helpers;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.Serialization;
using QuasaRia.Excel.AddIn.SidePanels;
using QuasaRia.Excel.AddIn.Views;
using QuasaRia.SharedClientServices;
using QuasaRia.SharedClientServices.DrillThrough;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.UI.WPF;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Excel;
using QuasaRia.UI.WPF.Helpers.Licencing;
using QuasaRia.UI.WPF.Helpers.Login;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using QuasaRia.UI.WPF.ViewModels.Passwords;
using QuasaRia.UI.WPF.Views.About;
using QuasaRia.UI.WPF.Views.Passwords;
using QuasaRia.UI.WPF.Views.Prompt;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Serilog;
using VSTOContrib.Core.Extensions;
using Application = Microsoft.Office.Interop.Excel.Application;
using MessageBox = System.Windows.MessageBox;
using Point = System.Drawing.Point;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    /// <summary>
    /// Owns the wrapped Excel application and every workbook view model it creates. Dispose tears
    /// these down once and then closes the static Serilog logger, so it belongs at the very end of
    /// the add-in's life.
    /// </summary>
    public class ExcelAddInViewModel : QuasaRiaViewModel, IDisposable
    {
        public const string Part2 = "FC_sal93";
        #region Member Variables

        /// <summary>
        /// Built in the constructor with a callback that shows licence messages in a message box.
        /// It is handed to AuthenticatedUserInitialization at login, checks the user's device
        /// before any report run, and enforces all licensing before a report is opened.
        /// </summary>
        private readonly LicenseHelper licenseHelper;
        /// <summary>
        /// Stays null until EnsureLoggedIn runs while not logged in, and each such call replaces it
        /// with a new manager. Shutdown logs out only when this is non-null.
        /// </summary>
        private ClientLoginManager<ExcelAddInViewModel> loginManager;

        /// <summary>
        /// Excel's Application wrapped for COM cleanup. The same wrapper is passed to every
        /// ExcelWorkbookViewModel created here, and it is released in Dispose.
        /// </summary>
        private readonly ComObjectWrapper<Application> excelApplication;
        /// <summary>
        /// Handed to report and workbook view models together with RenderCompletedReports, which
        /// dequeues and renders whatever the queue holds. A concurrent queue lets items be added
        /// from a thread other than the one draining it.
        /// </summary>
        private readonly ConcurrentQueue<ExcelReportViewModel> reportsToBeRendered;

        /// <summary>
        /// One entry per Excel workbook that holds QuasaRia reports, matched to Excel's workbooks
        /// by comparing the Workbook objects with ==. Entries are added by OpenReport,
        /// InitialiseReportsInWorkbook and CreateNewWorkbook, and removed only through
        /// RemoveWorkbook.
        /// </summary>
        private readonly List<ExcelWorkbookViewModel> openWorkbooks;
        /// <summary>
        /// True only while OnWorkbookBeforeSave runs its body. While it is set, OnNewWorksheet and
        /// OnWorksheetActivate skip their refresh and cleanup work.
        /// </summary>
        private bool isSavingWorkbook;
        /// <summary>
        /// Guards Dispose so its body runs at most once, even when that body threw part way.
        /// </summary>
        private bool disposed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelAddInViewModel"/> class: wraps the add-in's
        /// Excel application, builds the commands the ribbon calls and subscribes to Excel's workbook
        /// and sheet events and to the add-in's shutdown.
        /// </summary>
        /// <param name="addIn">The add-in, holding the Excel application.</param>
        public ExcelAddInViewModel(ThisAddIn addIn)
        {
            // WithComCleanup ties the Application's COM reference to the wrapper, so disposing the
            // wrapper in Dispose releases it.
            excelApplication = addIn.Application.WithComCleanup();
            openWorkbooks = new List<ExcelWorkbookViewModel>();
            reportsToBeRendered = new ConcurrentQueue<ExcelReportViewModel>();
            // The helper reports problems through this callback, and its flag picks the icon. For
            // example, isWarning true gives MessageBoxImage.Warning, while false gives
            // MessageBoxImage.Error.
            licenseHelper = new LicenseHelper((msg, isWarning) =>
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox(msg, "QuasaRia Licence", MessageBoxButton.OK, isWarning ? MessageBoxImage.Warning : MessageBoxImage.Error));

            // The ribbon is usable before anyone logs in, so the commands are unsecured; the
            // actions themselves initialise, log in and enforce the licence.
            string unsecured = new ClaimTypes().Unsecured;
            // Each CanExecute predicate below reads ActiveReport or ActiveWorkbook, and both query
            // Excel over COM. Every ribbon refresh triggered by StateChanged therefore re-reads
            // Excel's current workbook.
            OpenReportCommand = new RelayCommand("Open a report", unsecured, OnOpenReport);
            CloseReportCommand = new RelayCommand("Close the current report", unsecured, OnCloseReport, p => HasActiveReport);
            MoveReportCommand = new RelayCommand("Move the current report", unsecured, OnMoveReport, p => HasActiveReport);
            RunReportCommand = new RelayCommand("Run current report", unsecured, OnRunReport, p => CanRunReport);
            RunAllReportsCommand = new RelayCommand("Run reports on all worksheets", unsecured, OnRunAllReports, p => ActiveWorkbook != null);
            AboutCommand = new RelayCommand("About QuasaRia", unsecured, OnShowAboutDialog);
            LoginCommand = new RelayCommand("Log in", unsecured, OnLogin);
            // Changing the password and the auto save view both need a completed login, because
            // they act on the signed-in user's server session and on workbook data.
            ChangePasswordCommand = new RelayCommand("Change password", unsecured, p => ShowChangePasswordDialog(), p => IsLoggedIn);
            WorkbookOptionsCommand = new RelayCommand("Workbook options", unsecured, OnEditWorkbookOptions);
            AddInOptionsCommand = new RelayCommand("Add-in options", unsecured, OnEditAddInOptions);
            ShowAutoSaveViewCommand = new RelayCommand("Auto save", unsecured, p => ShowAutoSaveView(), p => IsLoggedIn);
            EditLinkedFiltersCommand = new RelayCommand("Linked filters", unsecured, OnEditLinkedFilters, p => ActiveWorkbook != null);
            // Both planning commands need IsPlanningConfigured, which is set only at login, as
            // well as an active report. Before login they stay disabled even when a report is
            // visible.
            SubmitPlanningValuesCommand = new RelayCommand("Submit planning values", unsecured, OnSubmitPlanningValues, p => IsPlanningConfigured && HasActiveReport);
            PreviewPlanningSubmissionsCommand = new RelayCommand("Preview planning submissions", unsecured, OnPreviewPlanningSubmissions, p => IsPlanningConfigured && HasActiveReport);
            DrillThroughCommand = new RelayCommand("Drill through", unsecured, OnExecuteDrillThrough, p => HasActiveReport);

            // The Excel event subscriptions keep openWorkbooks in step with the workbooks Excel
            // has open. Shutdown is hooked so the add-in logs out when it unloads.
            Application application = excelApplication.Resource;
            application.WorkbookOpen += OnWorkbookOpen;
            application.WorkbookActivate += OnWorkbookActivate;
            application.WorkbookDeactivate += OnWorkbookDeactivate;
            application.WorkbookBeforeSave += OnWorkbookBeforeSave;
            application.WorkbookAfterSave += OnWorkbookAfterSave;
            application.WorkbookBeforeClose += OnWorkbookBeforeClose;
            application.WorkbookNewSheet += OnNewWorksheet;
            application.SheetActivate += OnWorksheetActivate;
            application.SheetSelectionChange += OnWorksheetSelectionChange;
            addIn.Shutdown += Shutdown;
        }

        #region Properties

        /// <summary>
        /// Returns the active report of the workbook view model whose Workbook is Excel's current
        /// ActiveWorkbook. If several entries match, the last one wins, because the loop doesn't
        /// stop early. The result is null when nothing matches or when the lambda fails before
        /// assigning.
        /// </summary>
        public ExcelReportViewModel ActiveReport
        {
            get
            {
                ExcelReportViewModel ret = null;

                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    // The using block releases the COM reference that each call to ActiveWorkbook
                    // creates. Without it, every ribbon refresh would leave one reference behind.
                    using (var activeWorkbook = excelApplication.Resource.ActiveWorkbook.WithComCleanup())
                    {
                        foreach (var wbVM in openWorkbooks)
                        {
                            if (wbVM.Workbook == activeWorkbook.Resource)
                            {
                                ret = wbVM.ActiveReport;
                            }
                        }
                    }
                }, false);

                return ret;
            }
        }

        /// <summary>
        /// Works like ActiveReport but returns the workbook view model itself. It skips the COM
        /// call entirely when no workbooks are tracked.
        /// </summary>
        public ExcelWorkbookViewModel ActiveWorkbook
        {
            get
            {
                ExcelWorkbookViewModel ret = null;

                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    if (openWorkbooks.Any())
                    {
                        using (var activeWorkbook = excelApplication.Resource.ActiveWorkbook.WithComCleanup())
                        {
                            foreach (var wbVM in openWorkbooks)
                            {
                                if (wbVM.Workbook == activeWorkbook.Resource)
                                {
                                    ret = wbVM;
                                }
                            }
                        }
                    }
                }, false);

                return ret;
            }
        }

        /// <summary>
        /// Each read goes through ActiveReport and so makes a fresh COM round trip. Cache the
        /// result in a local variable when it is needed several times in one action.
        /// </summary>
        public bool HasActiveReport => ActiveReport != null;

        public bool CanRunReport => HasActiveReport;

        /// <summary>
        /// ActiveSheet can be a chart sheet rather than a Worksheet, and in that case this is
        /// false. When the sheet is a Worksheet, its COM reference is released straight after the
        /// check.
        /// </summary>
        public bool HasActiveWorkSheet
        {
            get
            {
                bool ret = false;

                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    Worksheet worksheet = excelApplication.Resource.ActiveSheet as Worksheet;

                    if (worksheet != null)
                    {
                        ret = true;

                        worksheet.ReleaseComObject();
                    }
                }, false);

                return ret;
            }
        }

        #endregion

        #region Commands

        public RelayCommand OpenReportCommand { get; private set; }

        public RelayCommand CloseReportCommand { get; private set; }

        public RelayCommand MoveReportCommand { get; private set; }

        public RelayCommand RunReportCommand { get; private set; }

        public RelayCommand RunAllReportsCommand { get; private set; }

        public RelayCommand AboutCommand { get; private set; }

        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand ChangePasswordCommand { get; private set; }

        public RelayCommand WorkbookOptionsCommand { get; private set; }

        public RelayCommand AddInOptionsCommand { get; private set; }

        public RelayCommand ShowAutoSaveViewCommand { get; private set; }

        public RelayCommand EditLinkedFiltersCommand { get; private set; }

        public RelayCommand SubmitPlanningValuesCommand { get; private set; }

        public RelayCommand PreviewPlanningSubmissionsCommand { get; private set; }

        public RelayCommand DrillThroughCommand { get; private set; }

        #endregion

        #region Events

        // Subscribe to this event, so that the ribbon buttons will update after some action (e.g. running report).
        public event EventHandler StateChanged;

        /// <summary>
        /// Raised for every cell selection change on any sheet, with empty arguments. Listeners
        /// have to read the current selection themselves.
        /// </summary>
        public event EventHandler SelectionChanged;

        #endregion

        #region Login-related properties

        /// <summary>
        /// Set to true by EnsureLoggedIn only after both sign-in and user initialization have
        /// succeeded. It is never set back to false here.
        /// </summary>
        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// Queried from PlanningClientService once per successful login, and it gates the two
        /// planning commands.
        /// </summary>
        public bool IsPlanningConfigured { get; private set; }

        /// <summary>
        /// Reads and writes the option on the active workbook's view model. It reads as false when
        /// no workbook is tracked or when any exception occurs, and setting it then does nothing.
        /// Login suppression itself reads this option from deserialized metadata, not from this
        /// property.
        /// </summary>
        public bool SuppressWindowsAuthenticationAutoLogin
        {
            get
            {
                bool ret = false;

                try
                {
                    if (ActiveWorkbook != null)
                    {
                        ret = ActiveWorkbook.Options.SuppressWindowsAuthenticationAutoLogin;
                    }
                }
                catch
                {
                    // Die silently
                }

                return ret;
            }
            set
            {
                try
                {
                    if (ActiveWorkbook != null)
                    {
                        ActiveWorkbook.Options.SuppressWindowsAuthenticationAutoLogin = value;
                    }
                }
                catch
                {
                    // Die silently
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Forwards Excel's selection change without passing on the sheet or range, so the ribbon
        /// can re-evaluate items that depend on the selection, such as drill throughs.
        /// </summary>
        private void OnWorksheetSelectionChange(object sh, Range target)
        {
            SelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Does nothing when the active workbook has no active report.
        /// </summary>
        public void ShowSidePanel()
        {
            ActiveReport?.ShowTaskPane();
        }

        /// <summary>
        /// The new location is stored only on the active report, and other reports keep their own
        /// pane location.
        /// </summary>
        public void ChangeReportPaneLocation(ReportControlPaneLocation selectedLocation)
        {
            if (ActiveReport != null)
            {
                ActiveReport.ReportControlPaneLocation = selectedLocation;
            }
        }

        #endregion

        /// <summary>
        /// Disposes each workbook view model on a best-effort basis, then the Excel wrapper, then
        /// flushes and closes the static Serilog logger. Any Serilog output written after this
        /// point is lost.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // Dispose of the open workbook view models
                try
                {
                    // Iterates over a snapshot, so openWorkbooks itself isn't enumerated while
                    // each workbook view model is being disposed.
                    foreach (ExcelWorkbookViewModel wbvm in new List<ExcelWorkbookViewModel>(openWorkbooks))
                    {
                        try
                        {
                            wbvm.Dispose();
                        }
                        catch
                        {
                            // Ignore all exceptions - this best effort disposal
                        }
                    }

                    openWorkbooks.Clear();

                    // Dispose the app resource
                    excelApplication.Dispose();

                    // Dispose the logger
                    Log.CloseAndFlush();
                }
                finally
                {
                    // Mark this as disposed even if something above threw an exception.
                    // We don't want to retry the Dispose even after an error, because some of the Dispose code isn't safe to run multiple times.
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Starts initialization without a splash, for example when the add-in loads. On failure
        /// nothing is shown here, and the next action that calls Initialize tries again with a
        /// splash and reports the error.
        /// </summary>
        public void BeginInitialize()
        {
            ExcelInitializer.BeginInitialize().ContinueWith(t =>
            {
                if (ExcelInitializer.InitializationSuccess)
                {
                    // The logging level is raised only after initialization has succeeded, and
                    // StateChanged then lets the ribbon enable its commands.
                    LoggingLevelSwitches.QuasaRiaLogLevel = LogLevel.Information;
                    StateChanged?.Invoke(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Returns at once if initialization has already succeeded. Otherwise it restarts
        /// initialization and blocks behind a modal splash until the continuation closes it,
        /// whether initialization succeeded or failed.
        /// </summary>
        private void Initialize()
        {
            if (!ExcelInitializer.InitializationSuccess)
            {
                var splash = new SplashDialog();

                ExcelInitializer.BeginInitialize().ContinueWith(t =>
                {
                    try
                    {
                        if (ExcelInitializer.InitializationSuccess)
                        {
                            StateChanged?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            try
                            {
                                // The continuation may run on a thread other than the splash's, so
                                // the error dialog is marshalled through the splash form. A
                                // failure while showing it is swallowed, so the finally block
                                // still closes the splash.
                                ShowErrorDialog(splash, ExcelInitializer.Error);
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        splash.ThreadSafeClose();
                    }
                });

                // ShowDialog blocks until ThreadSafeClose in the continuation closes the splash,
                // so callers continue only after initialization has finished.
                splash.ShowDialog();
            }
        }

        /// <summary>
        /// Does nothing when already logged in. Otherwise it signs in through a new
        /// ClientLoginManager and then runs the authenticated-user initialization with the licence
        /// helper. An initialization error is shown, and IsLoggedIn then stays false even though
        /// the manager signed in.
        /// </summary>
        private void EnsureLoggedIn(bool suppressWindowsAuthenticationAutoLogin)
        {
            if (!IsLoggedIn)
            {
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                var clientSignInService = IocContainer.Instance.Get<ClientSignInService>();
                var repositoryServerProvider = IocContainer.Instance.Get<IRepositoryServerProvider>();
                var serverUrl = IocContainer.Instance.Get<ServerUrl>();
                var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                // Every dependency is fetched from the IoC container at call time, so the
                // container must be set up, which Initialize ensures, before any login.
                loginManager = new ClientLoginManager<ExcelAddInViewModel>(uiFactory, clientSignInService, repositoryServerProvider, serverUrl, logger)
                {
                    DisplayMessageAction = (messageParams =>
                    {
                        uiFactory.ShowErrorDialog(messageParams.Exceptions, messageParams.Message);
                    }),
                    SuppressWindowsAuthenticationAutoLogin = suppressWindowsAuthenticationAutoLogin
                };

                // Finds the server and runs the sign-in. Any failure is reported through
                // DisplayMessageAction, and loginManager.IsLoggedIn then stays false.
                loginManager.IdentifyQuasaRiaServerAndLogin();

                if (loginManager.IsLoggedIn)
                {
                    var initialization = IocContainer.Instance.Get<AuthenticatedUserInitialization>();
                    var result = initialization.Initialize(loginManager.SignInResult, licenseHelper);

                    if (result.IsError)
                    {
                        uiFactory.ShowErrorDialog((Exception)null, result.ErrorMessage);
                        return;
                    }

                    // A warning is only informational, and the login still completes.
                    if (result.IsWarning)
                    {
                        uiFactory.ShowMessageBox(result.WarningMessage, "QuasaRia Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    // Set only after initialization has passed, so commands gated on IsLoggedIn
                    // never see a half-initialized user.
                    IsLoggedIn = true;

                    var planningClientService = IocContainer.Instance.Get<PlanningClientService>();
                    IsPlanningConfigured = planningClientService.IsPlanningConfigured();

                    StateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Logs out only when a login manager exists, which means EnsureLoggedIn ran at least once
        /// while not logged in. Errors during logout are handled by ExecuteSafely, so unloading
        /// carries on.
        /// </summary>
        private void Shutdown(object sender, EventArgs e)
        {
            // Addin shutdown - release the currently active config - this logs out and releases licensed modules
            if (loginManager != null)
            {
                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                    logger.LogDebug("QuasaRia Excel Add-In Shutdown started.");

                    loginManager.Logout();

                    logger.LogDebug("QuasaRia Excel Add-In Shutdown completed.");
                }, false);
            }
        }

        /// <summary>
        /// form.Invoke runs the dialog on the thread that owns the splash form, which is the thread
        /// blocked in ShowDialog.
        /// </summary>
        private static void ShowErrorDialog(System.Windows.Forms.Form form, Exception ex)
        {
            form.Invoke(new System.Action(() => IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex)));
        }

        /// <summary>
        /// Makes sure initialization has finished first, because the About view is shown through
        /// UIFactory from the IoC container. If initialization failed, nothing is shown beyond the
        /// error from Initialize.
        /// </summary>
        private void ShowAboutDialog()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    Initialize();
                }

                if (ExcelInitializer.InitializationSuccess)
                {
                    var aboutView = new AboutView();

                    IocContainer.Instance.Get<UIFactory>().ShowModalView(
                        aboutView,
                        "About QuasaRia",
                        null,
                        null,
                        null,
                        false,
                        ResizeMode.NoResize,
                        false);
                }
            });
        }

        /// <summary>
        /// OK is accepted only when validation returns no results. For example, with two failing
        /// rules only the first message is shown and the dialog stays open. An exception from
        /// validation is shown and also keeps the dialog open.
        /// </summary>
        private static void ShowChangePasswordDialog()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                var viewModel = new ChangeQuasaRiaServerPasswordViewModel();
                var view = new ChangePasswordView(viewModel);
                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

                EventHandler<ButtonClickEventArgs> handleOk = (s, a) =>
                {
                    try
                    {
                        var validationResults = view.ViewModel.Validate();

                        // An empty validation sequence means the input is valid and the dialog may
                        // close.
                        a.CanContinue = validationResults.Count() == 0;

                        if (!a.CanContinue)
                        {
                            uiFactory.ShowMessageBox(validationResults.First().Message, "Change Password", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    catch (Exception ex)
                    {
                        uiFactory.ShowErrorDialog(ex);
                        a.CanContinue = false;
                    }
                };

                uiFactory.ShowModalView(
                    view,
                    "Change Password",
                    handleOk,
                    null,
                    null,
                    true,
                    ResizeMode.CanResize,
                    false);
            });
        }

        /// <summary>
        /// Returns false, after warning the user, while Excel is in cell edit mode. Most actions
        /// check this first, because working with the workbook during an edit is refused here.
        /// </summary>
        private bool CheckUserIsNotEditing()
        {
            bool canContinue = true;

            if (WorkbookUtils.UserIsEditing(excelApplication.Resource))
            {
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                    "Please finish editing the current spreadsheet cell first, and then try this " +
                    "operation again.",
                    "Excel in Edit Mode",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                canContinue = false;
            }

            return canContinue;
        }

        /// <summary>
        /// Relies on the command's CanExecute having ensured an active report. The report gets the
        /// shared queue and RenderCompletedReports, so rendering happens when the callback drains
        /// the queue.
        /// </summary>
        private void RunReport()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (CheckUserIsNotEditing() && licenseHelper.CheckUserDevice())
                {
                    ActiveReport.RunReport(reportsToBeRendered, RenderCompletedReports);
                }
            });
        }

        /// <summary>
        /// Does nothing when no workbook is tracked. Every report in the workbook shares the same
        /// queue and callback, so each callback renders every report finished so far.
        /// </summary>
        private void RunAllReportsInWorkbook()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (CheckUserIsNotEditing() && licenseHelper.CheckUserDevice())
                {
                    ActiveWorkbook?.RunAllReports(reportsToBeRendered, RenderCompletedReports);
                }
            });
        }

        /// <summary>
        /// Renders queued reports until the queue is empty, then raises StateChanged once. For
        /// example, with two reports queued both are rendered and the ribbon is refreshed a single
        /// time. With an empty queue only StateChanged is raised.
        /// </summary>
        private void RenderCompletedReports(object sender, EventArgs e)
        {
            while (reportsToBeRendered.TryDequeue(out ExcelReportViewModel report))
            {
                report.RenderReportResults();
            }

            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs initialization, the edit check and the worksheet check, then logs in as needed and
        /// enforces licensing, and finally lets the workbook view model open a report. A new
        /// workbook view model is kept only if a report was actually opened.
        /// </summary>
        private void OpenReport()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    Initialize();
                }

                if (ExcelInitializer.InitializationSuccess)
                {
                    if (!CheckUserIsNotEditing())
                    {
                        return;
                    }

                    // A chart sheet or no open workbook fails this check, because reports need a
                    // Worksheet.
                    if (!HasActiveWorkSheet)
                    {
                        IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                            "There must be an open workbook with a worksheet in order to use QuasaRia.",
                            "No Active Worksheet",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return;
                    }

                    using (var activeWorkbook = excelApplication.Resource.ActiveWorkbook.WithComCleanup())
                    {
                        if (!IsLoggedIn)
                        {
                            // A workbook that already holds QuasaRia metadata goes through the
                            // full InitialiseAndLogin, which also loads its saved reports.
                            // Otherwise only a login is done. Both pass false, so the workbook's
                            // option to suppress Windows auto login is ignored for this explicit
                            // action.
                            if (ExcelHelpers.HasMetaDataWorksheet(activeWorkbook.Resource))
                            {
                                InitialiseAndLogin(activeWorkbook.Resource, false);
                            }
                            else
                            {
                                EnsureLoggedIn(false);
                            }
                        }

                        // Login may have failed or been cancelled above, and in that case the
                        // action ends silently.
                        if (this.IsLoggedIn)
                        {
                            bool createdNewWorkbookViewModel = false;
                            ExcelWorkbookViewModel activeWorkbookVm;

                            using (new QuasaRiaWaitCursor())
                            {
                                // EnforceAllLicencing shows its own messages, so a false result
                                // ends the action without a further prompt.
                                if (!licenseHelper.EnforceAllLicencing())
                                {
                                    // Abort when there's no license or the user's device is banned
                                    // The helper handles presenting the error message to the user
                                    return;
                                }

                                // Reuses the tracked view model for this workbook when there is
                                // one, so each Excel workbook keeps a single entry in
                                // openWorkbooks.
                                activeWorkbookVm = ActiveWorkbook;

                                if (activeWorkbookVm == null)
                                {
                                    activeWorkbookVm = new ExcelWorkbookViewModel(activeWorkbook.Resource, excelApplication);
                                    createdNewWorkbookViewModel = true;
                                }
                            }

                            using (var taskPanes = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
                            {
                                // OpenReport returns false when no report was opened. A view model
                                // created above is then dropped without being added to
                                // openWorkbooks.
                                if (activeWorkbookVm.OpenReport(taskPanes))
                                {
                                    using (new QuasaRiaWaitCursor())
                                    {
                                        if (createdNewWorkbookViewModel)
                                        {
                                            openWorkbooks.Add(activeWorkbookVm);
                                        }

                                        OnActiveReportChanged();
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Hides every visible task pane that doesn't belong to the active report, and shows the
        /// active report's pane unless the user closed it. It then records the report id in the
        /// event property store and raises StateChanged.
        /// </summary>
        private void OnActiveReportChanged()
        {
            var activeReport = ActiveReport;

            using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
            {
                foreach (CustomTaskPane taskPane in paneCollection.Resource.ComLinq<CustomTaskPane>())
                {
                    // The cast assumes that every custom task pane of this add-in hosts a
                    // ReportControlPane. VisibleBeingChangedByCode is raised around the change so
                    // the pane can tell a change made by code from one made by the user.
                    ReportControlPane pane = (ReportControlPane)taskPane.Control;
                    pane.VisibleBeingChangedByCode = true;

                    try
                    {
                        if (taskPane.Visible)
                        {
                            // Hide all open task panes which don't belong to the active report.
                            // This is because sometimes nothing else will hide them (e.g. clicking into a different workbook).
                            if (activeReport?.ExcelCustomTaskPane?.Resource != taskPane)
                            {
                                taskPane.Visible = false;
                            }
                        }
                    }
                    catch (COMException)
                    {
                        // Task pane has been closed already - do not reraise
                    }
                    catch (Exception ex)
                    {
                        IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>().LogDebug(ex, "OnActiveReportChanged: An error occurred while changing the task pane's visibility.");
                    }
                    finally
                    {
                        pane.VisibleBeingChangedByCode = false;
                    }
                }
            }

            // The comparison with false is also false when there is no active report, because null
            // == false doesn't hold. The pane is therefore shown only for a report whose pane the
            // user hasn't closed.
            if (activeReport?.ReportControlPaneClosedByUser == false)
            {
                activeReport?.ShowTaskPane();
            }

            var propertyStore = IocContainer.Instance.Get<IEventPropertyStore>();

            if (activeReport != null)
            {
                // Sets ReportId as a property on later log events, and clears it when there is no
                // active report, so log entries carry the report in focus.
                propertyStore.SetProperty("ReportId", activeReport.Report.Id);

            }
            else
            {
                propertyStore.ClearProperty("ReportId");
            }

            // Notify ribbon buttons about the new state
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ignores workbooks that are already tracked. Otherwise the workbook's saved reports are
        /// loaded, and because true is passed, the workbook's own option can suppress Windows auto
        /// login.
        /// </summary>
        private void OnWorkbookOpen(Workbook Wb)
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (!openWorkbooks.Any(w => w.Workbook == Wb))
                {
                    InitialiseAndLogin(Wb, true);
                }
            });
        }

        /// <summary>
        /// Reads the workbook's serialized metadata. If it holds reports, the method logs in and
        /// builds the workbook's view model, then restores the worksheet that was active before. It
        /// returns early, without refreshing panes, for a workbook with no worksheets.
        /// </summary>
        private void InitialiseAndLogin(Workbook workbook, bool allowWindowsAuthAutoLoginSuppression)
        {
            using (var worksheets = workbook.Worksheets.WithComCleanup())
            {
                if (worksheets.Resource.Count == 0)
                {
                    return;
                }
            }

            // The sheet that is active before loading is remembered, because initializing reports
            // can activate other sheets. If the active sheet is a chart sheet, the reference is
            // null and nothing is restored.
            using (var activeWorksheet = excelApplication.Resource.ActiveSheet is Worksheet worksheet ? worksheet.WithComCleanup() : null)
            {
                var reportsChangedActiveWorksheet = false;

                var serializer = new ExcelReportSerializer(workbook);
                // Initialize is passed as a callback, so deserializing can trigger initialization
                // and its splash when it is needed. The result is then checked through
                // InitializationSuccess.
                ExcelAddInMetadata excelAddInMetadata = serializer.Deserialize(() => Initialize());

                if (ExcelInitializer.InitializationSuccess)
                {
                    var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                    var reportCount = excelAddInMetadata.SerializedExcelReports.Count;

                    if (reportCount > 0)
                    {
                        logger.LogDebug("InitialiseAndLogin: Found {ReportCount} reports in workbook: '{WorkbookName}'.", reportCount, workbook.Name);

                        // Suppression needs both flags. Opening a workbook from Excel passes true,
                        // so the workbook's saved option decides. The ribbon paths pass false and
                        // never suppress auto login.
                        bool useWindowsAuthSuppression = allowWindowsAuthAutoLoginSuppression &&
                            excelAddInMetadata.ExcelAddInWorkbookOptions.SuppressWindowsAuthenticationAutoLogin;

                        EnsureLoggedIn(useWindowsAuthSuppression);

                        if (IsLoggedIn)
                        {
                            // Reports are built only after a successful login. A failed or
                            // cancelled login leaves the workbook untracked, and it can be picked
                            // up later through Login or OpenReport.
                            reportsChangedActiveWorksheet = InitialiseReportsInWorkbook(workbook, excelAddInMetadata);
                        }
                    }
                    else
                    {
                        logger.LogDebug("InitialiseAndLogin: No QuasaRia reports found in workbook: '{WorkbookName}'.", workbook.Name);
                    }
                }

                // The original sheet is reactivated only when report initialization moved away
                // from it. A COM failure here is handled with the given message and is not
                // rethrown.
                if (reportsChangedActiveWorksheet && activeWorksheet != null)
                {
                    WorkbookUtils.ExecuteSafelyForCOM(() =>
                    {
                        activeWorksheet.Resource.Activate();
                    }, "Could not re-activate original worksheet after initializing workbook.");
                }
            }

            OnActiveReportChanged();
        }

        /// <summary>
        /// Runs the heavy initialization inside the splash's ExecuteOnShown while the splash is
        /// modal, and returns whether any report changed the active worksheet. The workbook view
        /// model is added to openWorkbooks only after InitialiseWorkbook returns, and the splash
        /// closes either way.
        /// </summary>
        private bool InitialiseReportsInWorkbook(Workbook workbook, ExcelAddInMetadata excelAddInMetadata)
        {
            bool changedActiveWorksheet = false;
            var splash = new SplashDialog();

            splash.AnimationVisible(false);

            splash.ExecuteOnShown = () =>
            {
                try
                {
                    using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
                    {
                        var workbookViewModel = new ExcelWorkbookViewModel(workbook, excelApplication)
                        {
                            Options = excelAddInMetadata.ExcelAddInWorkbookOptions,
                            LinkedFilterSets = excelAddInMetadata.LinkedFilterSets
                        };

                        // DoEvents lets the splash repaint its new status text while the work runs
                        // on the same thread as the splash.
                        Action<string> updateSplashStatus = (msg) =>
                        {
                            splash.SetSplashText(msg);
                            System.Windows.Forms.Application.DoEvents();
                        };

                        var changedWS = workbookViewModel.InitialiseWorkbook(excelAddInMetadata.SerializedExcelReports, paneCollection, updateSplashStatus);
                        // Uses |= so that a single report switching sheets is enough to set the
                        // result. The captured variable is written before ShowDialog returns, so
                        // the return value below sees it.
                        changedActiveWorksheet |= changedWS;
                        openWorkbooks.Add(workbookViewModel);

                        // Detecting if the document was opened from QuasaRia cloud
                        workbookViewModel.DetectSavedToCloud();
                    }

                    OnActiveReportChanged();
                }
                finally
                {
                    // Don't wait for the splash to become responsive to the Close call,
                    // because there may be more heavy work ongoing.
                    splash.ThreadSafeClose();
                }
            };

            // Show the splash and wait for ExecuteOnShown to finish
            splash.ShowDialog();
            return changedActiveWorksheet;
        }

        /// <summary>
        /// Acts only once initialized and logged in. It drops closed workbooks first, then lets the
        /// active workbook view model prepare the save, and that view model may set cancel.
        /// Exceptions are logged and shown but not rethrown, so Excel goes on with the save unless
        /// cancel was set.
        /// </summary>
        private void OnWorkbookBeforeSave(Workbook workbook, bool saveAs, ref bool cancel)
        {
            if (ExcelInitializer.InitializationSuccess && IsLoggedIn)
            {
                var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                // Raised before any work and cleared in finally, so sheet events fired during save
                // handling don't trigger cleanup or pane refreshes.
                isSavingWorkbook = true;

                try
                {
                    logger.LogDebug("Workbook Before Save started.");

                    CleanupClosedWorkbooks();

                    if (ActiveWorkbook != null)
                    {
                        ActiveWorkbook.OnWorkbookBeforeSave(workbook, ref cancel);
                    }

                    logger.LogDebug("Workbook Before Save completed.");
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "An error occurred while saving in the Workbook Before Save event.");
                    IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
                }
                finally
                {
                    isSavingWorkbook = false;
                }
            }
        }

        /// <summary>
        /// Acts only after a successful save. It re-detects whether the active workbook now lives
        /// in QuasaRia cloud storage, because the save may have changed that, and then refreshes
        /// the ribbon.
        /// </summary>
        private void OnWorkbookAfterSave(Workbook Wb, bool Success)
        {
            if (Success)
            {
                if (this.ActiveWorkbook != null)
                {
                    this.ActiveWorkbook.DetectSavedToCloud();
                }
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only marks the active workbook view model as closing, and leaves it tracked. The close
        /// can still be cancelled, so removal waits for OnWorkbookDeactivate or
        /// CleanupClosedWorkbooks.
        /// </summary>
        private void OnWorkbookBeforeClose(Workbook w, ref bool cancel)
        {
            if (ActiveWorkbook != null)
            {
                ActiveWorkbook.WorkbookClosing = true;
            }
        }

        /// <summary>
        /// Acts only once initialized. It renews disposed task panes for the newly active workbook,
        /// drops closed workbooks, and then refreshes the panes and the ribbon for the new active
        /// report.
        /// </summary>
        private void OnWorkbookActivate(Workbook wb)
        {
            if (ExcelInitializer.InitializationSuccess)
            {
                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    var logger=IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                    logger.LogDebug("Workbook activate started.");

                    RenewDisposedCustomTaskPanes(wb);

                    // Cannot reliably use Workbook.BeforeClose, because this event never fires if you cancel a workbook save with 'No'.
                    // We also must clean up here in case the user activates a workbook other than the one that just closed.
                    CleanupClosedWorkbooks();

                    OnActiveReportChanged();

                    logger.LogDebug("Workbook activate completed.");
                }, false);
            }
        }

        /// <summary>
        /// When a workbook marked as closing loses focus while its window is still Excel's active
        /// window, its view model is removed after a delay. Any other deactivation of a tracked
        /// workbook clears the closing flag, because that close didn't happen.
        /// </summary>
        private void OnWorkbookDeactivate(Workbook workbook)
        {
            var workbookVM = openWorkbooks.FirstOrDefault(wb => wb.Workbook == workbook);

            // Comparing the workbook name with the active window's caption checks that the window
            // being deactivated still belongs to this workbook.
            if (workbookVM != null && workbookVM.WorkbookClosing && workbook.Name == excelApplication.Resource.ActiveWindow.Caption)
            {
                // With large workbooks, Excel is not ready to remove the workbook window immediately after its workbook is closed - it throws a 'System busy' COM exception.
                // Therefore, remove the workbook VM after a small delay.
                var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                logger.LogDebug("Workbook deactivate detected for a workbook marked closing - scheduling delayed clean up.");
                try
                {
                    // The delay runs on a thread-pool thread for one second, then RemoveWorkbook
                    // and StateChanged are posted back to the calling thread, after other events
                    // may already have run.
                    var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        Thread.Sleep(1000);

                        dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                            {
                                logger.LogDebug("OnWorkbookDeactivate: invoking delayed clean up.");
                                RemoveWorkbook(workbookVM);
                                StateChanged?.Invoke(this, EventArgs.Empty);
                            }, false);
                        }));
                    });
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "OnWorkbookDeactivate: Error scheduling delayed workbook close.");
                }
            }
            else if (workbookVM != null)
            {
                // Workbook was cancelled from closing - ensure that flag is reset
                workbookVM.WorkbookClosing = false;
            }
        }

        /// <summary>
        /// Each report of the tracked view model for this workbook replaces any custom task pane
        /// that has been disposed. Workbooks that aren't tracked are ignored.
        /// </summary>
        private void RenewDisposedCustomTaskPanes(Workbook workbook)
        {
            var workbookVM = openWorkbooks.FirstOrDefault(wb => wb.Workbook == workbook);

            if (workbookVM != null)
            {
                using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
                {
                    foreach (var reportVM in workbookVM.Reports)
                    {
                        reportVM.RenewDisposedCustomTaskPane(paneCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Finds workbook view models whose Workbook can no longer be read and removes them. It
        /// then lets every remaining workbook close its stale reports, and raises StateChanged only
        /// when a workbook was removed.
        /// </summary>
        private void CleanupClosedWorkbooks()
        {
            if (ExcelInitializer.InitializationSuccess)
            {
                if (openWorkbooks.Any())
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                        logger.LogDebug("Excel AddIn View Model: CleanupClosedWorkbooks started.");

                        var workbookVMsToRemove = new List<ExcelWorkbookViewModel>();

                        foreach (Workbook openWorkbook in excelApplication.Resource.Workbooks.ComLinq<Workbook>())
                        {
                            foreach (var workbookVM in openWorkbooks)
                            {
                                try
                                {
                                    // Reading the property is only a probe. Any exception means
                                    // the underlying COM workbook is gone, and the view model is
                                    // queued for removal.
                                    var ignoreThisValue = workbookVM.Workbook;
                                }
                                catch
                                {
                                    workbookVMsToRemove.Add(workbookVM);
                                }
                            }
                        }

                        foreach (var workbookVM in workbookVMsToRemove)
                        {
                            RemoveWorkbook(workbookVM);
                        }

                        // Runs even when nothing was removed, because single reports can be closed
                        // while their workbook stays open.
                        using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
                        {
                            // Even if a workbook wasn't closed, there may still be reports that need closing

                            foreach (var workbookVM in openWorkbooks)
                            {
                                workbookVM.CleanupClosedReports(paneCollection);
                            }
                        }

                        if (workbookVMsToRemove.Any())
                        {
                            // Ensure that the ribbon is updated to reflect removal of the workbook
                            StateChanged?.Invoke(this, new EventArgs());
                        }

                        logger.LogDebug("Excel AddIn View Model: CleanupClosedWorkbooks finished.");
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the view model and removes it from openWorkbooks. A COMException during
        /// disposal is logged and the entry is still removed. Any other exception propagates and
        /// leaves the entry in place.
        /// </summary>
        private void RemoveWorkbook(ExcelWorkbookViewModel workbookToRemove)
        {
            var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();

            try
            {
                logger.LogDebug("Excel AddIn View Model: Removing closed workbook.");
                workbookToRemove.Dispose();
                logger.LogDebug("Excel AddIn View Model: Finished removing closed workbook.");
            }
            catch (COMException cex)
            {
                logger.LogWarning(cex, "An error occurred while removing a closed workbook.");
            }

            openWorkbooks.Remove(workbookToRemove);
        }

        /// <summary>
        /// Refreshes the panes and the ribbon, because a new sheet changes which report, if any, is
        /// active. Nothing is done while a save is running.
        /// </summary>
        private void OnNewWorksheet(Workbook wb, object sh)
        {
            if (!isSavingWorkbook)
            {
                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                    logger.LogDebug("New Worksheet started.");

                    OnActiveReportChanged();

                    logger.LogDebug("New Worksheet completed.");
                }, false);
            }
        }

        /// <summary>
        /// Skipped before initialization and during a save. Otherwise it drops closed workbooks
        /// first and then refreshes the panes and the ribbon for the report on the newly active
        /// sheet.
        /// </summary>
        private void OnWorksheetActivate(object sh)
        {
            if (ExcelInitializer.InitializationSuccess && !isSavingWorkbook)
            {
                WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
                {
                    var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                    logger.LogDebug("Worksheet Activate started.");

                    // A workbook can be closed just by activating a worksheet, so it needs checking here too.
                    CleanupClosedWorkbooks();

                    OnActiveReportChanged();

                    logger.LogDebug("Worksheet Activate completed.");
                }, false);
            }
        }

        /// <summary>
        /// Shows the workbook options dialog, which works even when the workbook has no view model.
        /// The changes are applied only on OK and only when a view model exists.
        /// </summary>
        private void EditWorkbookOptions()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    Initialize();
                }

                if (ExcelInitializer.InitializationSuccess)
                {
                    if (CheckUserIsNotEditing())
                    {
                        Workbook activeWorkbook = excelApplication.Resource.ActiveWorkbook;

                        if (activeWorkbook != null)
                        {
                            var uiFactory = IocContainer.Instance.Get<UIFactory>();
                            var activeWorkbookVm = ActiveWorkbook;
                            var reportOptions = new List<ExcelReportOptionsViewModel>();
                            ExcelWorkbookOptionsView view;

                            using (new QuasaRiaWaitCursor())
                            {
                                if (activeWorkbookVm != null) // this can be null if the user has just closed the last open report and then opened its options
                                {
                                    // One options row is built per worksheet that holds a report.
                                    // These rows are later matched back to reports when the dialog
                                    // is accepted.
                                    reportOptions = BuildReportOptions(activeWorkbook, activeWorkbookVm);
                                }

                                view = new ExcelWorkbookOptionsView();
                                view.ViewModel.SetData(activeWorkbookVm, reportOptions, IsLoggedIn, IsPlanningConfigured);
                            }

                            bool okClicked = uiFactory.ShowModalView(
                                view,
                                "Workbook Options",
                                null,
                                null,
                                null,
                                true,
                                ResizeMode.CanResize,
                                false);

                            if (okClicked && activeWorkbookVm != null)
                            {
                                using (new QuasaRiaWaitCursor())
                                {
                                    // Order matters here: run-all flags, the filter display option
                                    // and the planning password are applied first, and unlinking
                                    // comes last because it closes reports.
                                    SaveIsIncludedInRunAll(activeWorkbookVm, reportOptions);

                                    activeWorkbookVm.Options.ShowFiltersOfSoleReportOnEveryWorksheet = view.ViewModel.ShowFiltersOfSoleReportOnEveryWorksheet;

                                    SetNewPlanningProtectionPassword(activeWorkbookVm, view.ViewModel.PlanningProtectionPassword);

                                    HandleUnlinkingRequests(view.ViewModel.UserWantsToUnlinkWorkbook, activeWorkbookVm, reportOptions);
                                }
                            }

                            // Releases the COM reference taken from ActiveWorkbook at the start of
                            // this block.
                            activeWorkbook.ReleaseComObject();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Loads the add-in options into the view before showing it and saves them only on OK. A
        /// cancelled dialog leaves the stored options untouched.
        /// </summary>
        private void EditAddInOptions()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    Initialize();
                }

                if (ExcelInitializer.InitializationSuccess)
                {
                    if (CheckUserIsNotEditing())
                    {
                        var uiFactory = IocContainer.Instance.Get<UIFactory>();

                        ExcelAddInOptionsView view;

                        using (new QuasaRiaWaitCursor())
                        {
                            view = new ExcelAddInOptionsView();
                            view.ViewModel.Load();
                        }

                        bool okClicked = uiFactory.ShowModalView(
                            view,
                            "Add-In Options",
                            null,
                            null,
                            null,
                            true,
                            ResizeMode.NoResize,
                            false);

                        if (okClicked)
                        {
                            using (new QuasaRiaWaitCursor())
                            {
                                view.ViewModel.Save();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// An empty string is stored as null, meaning no password. Cells unlocked for planning are
        /// unlocked again only when a password existed and it changed. For example, clearing an
        /// existing password unlocks every report, while setting one where none existed unlocks
        /// nothing.
        /// </summary>
        private static void SetNewPlanningProtectionPassword(ExcelWorkbookViewModel activeWorkbookVm, string planningProtectionPassword)
        {
            var newPassword = planningProtectionPassword == string.Empty ? null : planningProtectionPassword;

            var oldPassword = activeWorkbookVm.Options.PlanningProtectionPassword;

            // When this has changed, unlock everything that's planning unlocked, because cells will have a new lock
            if (oldPassword != null && newPassword != oldPassword)
            {
                foreach (var report in activeWorkbookVm.Reports)
                {
                    report.UnlockCellsForPlanning();
                }
            }

            activeWorkbookVm.Options.PlanningProtectionPassword = newPassword;
        }

        /// <summary>
        /// Walks the worksheets in Excel's order and adds one row per worksheet that holds a
        /// report. Sheets without a report are skipped, so an empty list means the workbook has no
        /// reports.
        /// </summary>
        private static List<ExcelReportOptionsViewModel> BuildReportOptions(Workbook activeWorkbook, ExcelWorkbookViewModel activeWorkbookVm)
        {
            var reportOptions = new List<ExcelReportOptionsViewModel>();

            foreach (Worksheet worksheet in activeWorkbook.Worksheets.ComLinq<Worksheet>())
            {
                var reportVM = activeWorkbookVm.ReportOnWorksheet(worksheet);

                if (reportVM != null)
                {
                    var optionsViewModel = new ExcelReportOptionsViewModel
                    {
                        WorksheetName = worksheet.Name,
                        ReportName = reportVM.Report.Name,
                        ReportId = reportVM.Report.Id.ToString(),
                        ReportVersion = reportVM.ReportVersion,
                        ReportPath = reportVM.FullFolderPath,
                        IsIncludedInRunAll = reportVM.IsIncludedInRunAll
                    };

                    reportOptions.Add(optionsViewModel);
                }
            }

            return reportOptions;
        }

        /// <summary>
        /// Matches each row to a report by both report id and worksheet name, because the same
        /// report id can appear on more than one sheet. Rows without a matching report are ignored.
        /// </summary>
        private static void SaveIsIncludedInRunAll(ExcelWorkbookViewModel activeWorkbookVm, List<ExcelReportOptionsViewModel> reportOptions)
        {
            // Save all the 'is included' values
            foreach (var optionsViewModel in reportOptions)
            {
                var reportVM = activeWorkbookVm.Reports.FirstOrDefault(rep => optionsViewModel.ReportId == rep.Report.Id.ToString() && optionsViewModel.WorksheetName == rep.Worksheet.Resource.Name);

                if (reportVM != null)
                {
                    reportVM.IsIncludedInRunAll = optionsViewModel.IsIncludedInRunAll;
                }
            }
        }

        /// <summary>
        /// Unlinking the whole workbook selects every report. Otherwise only the rows the user
        /// flagged are selected. Nothing is closed when the selection is empty.
        /// </summary>
        private void HandleUnlinkingRequests(bool unlinkWorkbook, ExcelWorkbookViewModel activeWorkbookVm, List<ExcelReportOptionsViewModel> reportOptions)
        {
            // Handle unlinking requests

            IEnumerable<ExcelReportViewModel> reportsToUnlink;

            if (unlinkWorkbook)
            {
                reportsToUnlink = activeWorkbookVm.Reports;
            }
            else
            {
                // The query is deferred, so the lookups run when Any and Unlink enumerate it.
                reportsToUnlink = (from reportOption in reportOptions
                                   where reportOption.UserWantsToUnlink
                                   select activeWorkbookVm.Reports.First(rep => reportOption.ReportId == rep.Report.Id.ToString() && reportOption.WorksheetName == rep.Worksheet.Resource.Name));
            }

            if (reportsToUnlink.Any())
            {
                Unlink(activeWorkbookVm, reportsToUnlink);
            }
        }

        /// <summary>
        /// Closes each report, logging by worksheet name, and then refreshes the panes and the
        /// ribbon once at the end.
        /// </summary>
        private void Unlink(ExcelWorkbookViewModel activeWorkbook, IEnumerable<ExcelReportViewModel> reports)
        {
            var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();

            using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
            {
                // ToList takes a snapshot, so the sequence, which may be activeWorkbook.Reports
                // itself, isn't enumerated while CloseReport runs.
                foreach (var reportToUnlink in reports.ToList())
                {
                    var worksheetName = reportToUnlink.Worksheet.Resource.Name;
                    logger.LogDebug("Unlinking worksheet {WorksheetName}.", worksheetName);
                    activeWorkbook.CloseReport(reportToUnlink, paneCollection, false);
                    logger.LogDebug("Unlinked worksheet {WorksheetName}.", worksheetName);
                }
            }

            OnActiveReportChanged();
        }

        /// <summary>
        /// The active workbook view model becomes the view's model, and it is null when the
        /// workbook is untracked.
        /// </summary>
        private void ShowAutoSaveView()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                var view = IocContainer.Instance.Get<AutoSaveView>();
                view.ViewModel = ActiveWorkbook;

                IocContainer.Instance.Get<UIFactory>().ShowModalView(
                    view,
                    "Auto Save",
                    null,
                    null,
                    null,
                    true,
                    ResizeMode.CanResize,
                    false);
            });
        }

        /// <summary>
        /// Relies on the command's CanExecute for an active report and workbook. The panes are
        /// refreshed after closing, so another report or none becomes active.
        /// </summary>
        private void CloseReport()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (CheckUserIsNotEditing())
                {
                    var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                    logger.LogDebug("Close report started.");

                    using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
                    {
                        ActiveWorkbook.CloseReport(ActiveReport, paneCollection);
                    }

                    OnActiveReportChanged();

                    logger.LogDebug("Close report completed.");
                }
            });
        }

        /// <summary>
        /// Asks for a new top-left cell in A1 notation and moves the active report there. An empty
        /// entry, an entry that can't be parsed, or an unchanged cell leaves the report where it
        /// is.
        /// </summary>
        private void MoveReport()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (CheckUserIsNotEditing())
                {
                    var promptView = IocContainer.Instance.Get<PromptView>();
                    promptView.ViewModel.LabelText = "New Top Left Cell Location:";
                    var existingTopLeftCell = ActiveReport.ReportLocation.TopLeftCell;
                    // The report keeps its top-left cell with X and Y in the opposite order from
                    // the one the A1 converter uses, so the coordinates are swapped. For example,
                    // a TopLeftCell with X=2 and Y=3 becomes Point(3, 2) for the conversion.
                    promptView.ViewModel.TextValue = ExcelCellReferenceConverter.ToExcelA1StyleReference(new Point(existingTopLeftCell.Y, existingTopLeftCell.X));

                    UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

                    if (uiFactory.ShowModalView(
                        promptView,
                        "Move Report",
                        null,
                        null,
                        null,
                        true,
                        ResizeMode.CanResize,
                        false))
                    {
                        var textValue = promptView.ViewModel.TextValue;
                        var newExcelReference = new Point();

                        if (!string.IsNullOrEmpty(textValue))
                        {
                            try
                            {
                                newExcelReference = ExcelCellReferenceConverter.FromExcelA1StyleReference(textValue);
                            }
                            catch (ArgumentException _)
                            {
                                uiFactory.ShowMessageBox(
                                    $"Could not interpret '{promptView.ViewModel.TextValue}' as an Excel 'A1' style cell reference.",
                                    "Move Report",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);

                                // Falling back to the existing cell makes the comparison below
                                // fail, so a bad entry never moves the report.
                                newExcelReference = existingTopLeftCell;
                            }

                            if (newExcelReference != existingTopLeftCell)
                            {
                                var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                                logger.LogDebug("Move report started.");

                                // Convert the Excel style row-column reference into a report row-column reference
                                var newLocation = new Point(newExcelReference.Y, newExcelReference.X);

                                ActiveReport.MoveReport(newLocation);

                                logger.LogDebug("Move report completed.");
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Initializes and logs in, then loads the active workbook's saved reports through
        /// InitialiseAndLogin. That call's own EnsureLoggedIn returns at once because login has
        /// already happened.
        /// </summary>
        private void Login()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    Initialize();
                }

                if (ExcelInitializer.InitializationSuccess)
                {
                    if (CheckUserIsNotEditing())
                    {
                        EnsureLoggedIn(false);

                        if (IsLoggedIn)
                        {
                            Workbook activeWorkbook = excelApplication.Resource.ActiveWorkbook;

                            if (activeWorkbook != null)
                            {
                                InitialiseAndLogin(activeWorkbook, false);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Works only on a tracked workbook. The OK handler keeps the dialog open while validation
        /// returns messages, and accepted results are written back to the workbook and passed on to
        /// its selection view models.
        /// </summary>
        private void EditLinkedFilters()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                ExcelWorkbookViewModel workbookVm = ActiveWorkbook;

                if (workbookVm != null)
                {
                    if (CheckUserIsNotEditing())
                    {
                        var view = IocContainer.Instance.Get<LinkedFilterSetsView>();
                        view.ViewModel.Initialise(workbookVm);

                        var uiFactory = IocContainer.Instance.Get<UIFactory>();

                        EventHandler<ButtonClickEventArgs> handleOk = (s, a) =>
                        {
                            try
                            {
                                a.ValidationMessages = view.ViewModel.Validate();
                                // Any validation message blocks OK. The messages are attached to
                                // the arguments so the dialog can show them.
                                a.CanContinue = !a.HasMessage;
                            }
                            catch (Exception ex)
                            {
                                uiFactory.ShowErrorDialog(ex);
                                a.CanContinue = false;
                            }
                        };

                        bool okClicked = uiFactory.ShowModalView(
                            view,
                            "Linked Filter Sets",
                            handleOk,
                            null,
                            view.ViewModel.ValidationSelection,
                            true,
                            ResizeMode.CanResize,
                            false);

                        if (okClicked)
                        {
                            // Copy the values from the UI back into the backing stores
                            workbookVm.LinkedFilterSets = view.ViewModel.LinkedFilterSetsResult();
                            LinkedFiltersHelper.UpdateSelectionViewModelsLinkedFiltersInfo(workbookVm);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The report is rerun only when the submission reports success, so the sheet shows the
        /// values as stored after submitting.
        /// </summary>
        private void SubmitPlanningValues()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (CheckUserIsNotEditing() && HasActiveReport)
                {
                    if (ActiveReport.SubmitPlanningValues())
                    {
                        RunReport();
                    }
                }
            });
        }

        /// <summary>
        /// Guards against no active report, even though the command's CanExecute also checks this.
        /// </summary>
        private void PreviewPlanningSubmissions()
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (HasActiveReport)
                {
                    ActiveReport.PreviewPlanningSubmissions();
                }
            });
        }

        /// <summary>
        /// The parameter must be a DrillThroughMenuItemViewModel. Without a selected cell only the
        /// start and end are logged. A report drill through may open a new workbook and is followed
        /// by a run, a URL drill through goes to the helper, and any other type throws.
        /// </summary>
        private void ExecuteDrillThrough(object parameter)
        {
            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                var reportVM = ActiveReport;
                var drillThrough = ((DrillThroughMenuItemViewModel)parameter).DrillThrough;
                var selectedCell = reportVM.GetSelectedCell();

                var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
                logger.LogDebug("Executing drill through '{DrillThroughName}' with ID {Id}.", drillThrough.Name, drillThrough.Id);

                if (selectedCell != null)
                {
                    var drillThroughTuple = DrillThroughTupleObtainer.GetDrillThroughTuple(selectedCell);
                    var drillThroughEventArgs = new DrillThroughEventArgs(drillThrough, drillThroughTuple, reportVM.Report);
                    logger.LogDebug("Drill through tuple is: {DrillThroughTuple}", drillThroughTuple.ToUniqueNames());

                    var drillThroughToReport = drillThrough as DrillThroughToReport;
                    if (drillThroughToReport != null)
                    {
                        using (var paneCollection = Globals.ThisAddIn.CustomTaskPanes.WithComCleanup())
                        {
                            // This call modifies ActiveWorkbook.openReports if it creates a new worksheet
                            if (ActiveWorkbook.ExecuteDrillThroughToReport(drillThroughToReport, drillThroughEventArgs, paneCollection, openWorkbooks, CreateNewWorkbook))
                            {
                                OnActiveReportChanged();
                                RunReport();
                            }
                        }
                    }
                    else
                    {
                        var drillThroughToUrl = drillThrough as DrillThroughToUrl;
                        if (drillThroughToUrl != null)
                        {
                            ExecuteDrillThroughToUrl(drillThroughToUrl, drillThroughEventArgs);
                        }
                        else
                        {
                            // Handle unimplemented drill through types
                            throw new ArgumentOutOfRangeException($"Unable to handle the drill through '{drillThrough.Caption}' which is of unrecognised type {drillThrough.GetType().FullName}.");
                        }
                    }
                }

                logger.LogDebug("Finished drill through '{DrillThroughName}' with ID {Id}.", drillThrough.Name, drillThrough.Id);
            });
        }

        /// <summary>
        /// Creates a new Excel workbook, tracks its view model at once, and returns it. The result
        /// is null while the user is editing a cell or when creation fails.
        /// </summary>
        private ExcelWorkbookViewModel CreateNewWorkbook()
        {
            ExcelWorkbookViewModel ret = null;

            WorkbookUtils.ExecuteSafely<ExcelAddInViewModel>(() =>
            {
                if (CheckUserIsNotEditing())
                {
                    var workbookTmp = excelApplication.Resource.Workbooks.Add().WithComCleanup();
                    ret = new ExcelWorkbookViewModel(workbookTmp.Resource, excelApplication);
                    openWorkbooks.Add(ret);
                }
            });

            return ret;
        }

        /// <summary>
        /// The helper returns a message only when the user must be told something. A returned
        /// exception gives an error icon, and otherwise a warning icon is used.
        /// </summary>
        private static void ExecuteDrillThroughToUrl(DrillThroughToUrl drillThrough, DrillThroughEventArgs args)
        {
            var logger = IocContainer.Instance.Get<ILogger<ExcelAddInViewModel>>();
            var messageToUser = ReportDrillThroughHelper.ExecuteDrillThroughToUrl(drillThrough, args, logger, out var ex);

            if (messageToUser != null)
            {
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                uiFactory.ShowMessageBox(messageToUser, "Drill Through", MessageBoxButton.OK, ex == null ? MessageBoxImage.Warning : MessageBoxImage.Error);
            }
        }

        #region Methods to delegate ribbon callbacks to

        /// <summary>
        /// Ribbon callbacks ignore the command parameter, except drill through, which needs the
        /// chosen menu item.
        /// </summary>
        private void OnOpenReport(object p) => OpenReport();
        private void OnCloseReport(object p) => CloseReport();
        private void OnMoveReport(object p) => MoveReport();
        private void OnRunReport(object p) => RunReport();
        private void OnRunAllReports(object p) => RunAllReportsInWorkbook();
        private void OnShowAboutDialog(object p) => ShowAboutDialog();
        private void OnLogin(object p) => Login();
        private void OnEditWorkbookOptions(object p) => EditWorkbookOptions();
        private void OnEditAddInOptions(object p) => EditAddInOptions();
        private void OnEditLinkedFilters(object p) => EditLinkedFilters();
        private void OnSubmitPlanningValues(object p) => SubmitPlanningValues();
        private void OnPreviewPlanningSubmissions(object p) => PreviewPlanningSubmissions();
        private void OnExecuteDrillThrough(object p) => ExecuteDrillThrough(p);

        #endregion
    }
}
