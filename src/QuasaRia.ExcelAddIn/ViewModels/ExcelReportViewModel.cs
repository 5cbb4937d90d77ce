/*
 * Ties one OLAP report placed on an Excel worksheet to its docked selections task pane, its query
 * runs and the grid it writes. A run starts in RunReport, which checks its guards, records
 * planning edits and clears the grid, then awaits the report runner and queues itself so the
 * caller can later invoke RenderReportResults. RenderReportResults writes the results under a lock
 * shared by every instance. Planning state moves from PlanningData to previousPlanningData when
 * the grid is cleared, and after rendering it is read back to restore formulas and kept edits,
 * matched by tuple. Selection or variable changes clear the grid to blank headers until the next
 * run.
 */
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.Helpers.UI;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.Core.Olap.Reports.Title;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using QuasaRia.Excel.AddIn.Helpers;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.SidePanels;
using QuasaRia.Excel.AddIn.Views;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.Views.Variables;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Serilog.Context;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using VSTOContrib.Core.Extensions;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace QuasaRia.Excel.AddIn.ViewModels
{
	public partial class ExcelReportViewModel : QuasaRiaViewModel, IDisposable
	{
		/// <summary>
		/// Width given to a recreated task pane in RenewDisposedCustomTaskPane.
		/// </summary>
		public const int DefaultTaskPaneWidth = 400;
		public const int DefaultTaskPaneHeight = 250;
		private readonly ILogger<ExcelReportViewModel> logger;
		/// <summary>
		/// Static, so one lock is shared by every report view model and only one report at a time
		/// activates sheets and writes results in RenderReportResults.
		/// </summary>
		private static readonly object renderSyncRoot = new object();
		private bool disposed;
		private ReportControlPaneLocation reportControlPaneLocation;
		private readonly RelayCommand cancelRunningReportCommand;
		/// <summary>
		/// Cached pane width and height. The getters refresh them from the live pane, and
		/// UpdateControlPaneSize writes them back after a dock change.
		/// </summary>
		private int reportControlPaneWidth;
		private int reportControlPaneHeight;
		/// <summary>
		/// Non-null only while RunReport awaits the runner; CancelRunningReport does nothing while
		/// it is null.
		/// </summary>
		private ThreadCancellationToken reportRunCancellationToken;
		/// <summary>
		/// Set just before cancelling. HandleException uses it to tell a user cancel, which shows
		/// nothing, from any other cancellation, which is reported as a timeout.
		/// </summary>
		private bool reportRunWasCancelledByUser;
		/// <summary>
		/// Planning cells from the last non-empty cleared grid. ClearPlanningData fills it and
		/// RestoreFormulasInPlanningCells reads it after the next render.
		/// </summary>
		private PlanningData previousPlanningData;
		private List<DrillThroughMenuItemViewModel> drillThroughMenuItems;
		private ReportControlPane controlPane;
		public ExcelReportLocation ReportLocation { get; private set; }

		public OlapReport Report { get; private set; }

		public ComObjectWrapper<Worksheet> Worksheet { get; private set; }

		public ComObjectWrapper<Workbook> Workbook { get; private set; }

		public ComObjectWrapper<CustomTaskPane> ExcelCustomTaskPane { get; private set; }

		public ExcelWorkbookViewModel WorkbookViewModel { get; set; }

		public OlapQueryResult LastQueryResult { get; set; }

		public bool ReportHasBeenRun { get; private set; }

		public bool ReportHasDrillThroughs
		{
			get { return drillThroughMenuItems.Any(); }
		}

		public PlanningData PlanningData { get; set; } = new PlanningData();

		public bool SupportsPlanning
		{
			get { return PlanningData.HasPlanningCells; }
		}

		public int ReportVersion { get; set; }

		public bool WasDeletedInQuasaRia { get; set; }
		public SelectionsViewModel SelectionsViewModel { get; }

		public IEnumerable<ValidationMessage> ValidationMessages { get; set; }

		public string FullFolderPath { get; set; }

		public ReportType ReportType { get; set; }

		public ReportControlPaneLocation ReportControlPaneLocation
		{
			get { return reportControlPaneLocation; }
			set
			{
				if (reportControlPaneLocation != value)
				{
					// Save the current pane size unconditionally.  It already exists
					// in ReportControlPaneWidth but we need to use it below it its
					// updated there when it's changed.
					if (reportControlPaneLocation == ReportControlPaneLocation.Top
						|| reportControlPaneLocation == ReportControlPaneLocation.Bottom)
					{
						reportControlPaneHeight = ExcelCustomTaskPane.Resource.Height;
					}
					else if (reportControlPaneLocation == ReportControlPaneLocation.Left
						|| reportControlPaneLocation == ReportControlPaneLocation.Right)
					{
						reportControlPaneWidth = ExcelCustomTaskPane.Resource.Width;
					}

					// Assigned before the dock position is computed, since
					// GetExcelSelectionsDockPosition and UpdateControlPaneSize both read the
					// field.
					reportControlPaneLocation = value;

					var newPosition = GetExcelSelectionsDockPosition();

					ExcelCustomTaskPane.Resource.DockPosition = newPosition;

					// Reapplies the cached size for the new orientation. Moving from Right to
					// Bottom, for example, sets the pane height to the last stored height, while
					// the width just saved waits for a later move back to a side.
					UpdateControlPaneSize();
				}
			}
		}

		public int ReportControlPaneWidth
		{
			get
			{
				// Falls back to the cached width when the pane's COM object throws, as with a pane
				// that is no longer valid. A successful read also refreshes the cache.
				var width = reportControlPaneWidth;

				try
				{
					width = ExcelCustomTaskPane.Resource.Width;
					reportControlPaneWidth = width;
				}
				catch (COMException)
				{
				}

				return width;
			}
			set
			{
				// Compares against the live width through the getter, so a value equal to what
				// Excel already shows causes no write.
				if (ReportControlPaneWidth != value)
				{
					reportControlPaneWidth = value;
					UpdateControlPaneSize();
				}
			}
		}

		public int ReportControlPaneHeight
		{
			get
			{
				var height = reportControlPaneHeight;

				try
				{
					height = ExcelCustomTaskPane.Resource.Height;
					reportControlPaneHeight = height;
				}
				catch (COMException)
				{
				}

				return height;
			}
			set
			{
				if (ReportControlPaneHeight != value)
				{
					reportControlPaneHeight = value;
					UpdateControlPaneSize();
				}
			}
		}

		public bool ReportControlPaneClosedByUser { get; set; }

		public bool IsIncludedInRunAll { get; set; }

		public DateTime? DateLastSavedInExcel { get; internal set; }

		public ExcelReportViewModel(OlapReport report, ExcelReportLocation location, Worksheet worksheet, ComObjectWrapper<CustomTaskPaneCollection> taskPanes,
			ComObjectWrapper<Microsoft.Office.Interop.Excel.Application> application)
		{
			Contract.RequiresNotNull(report, "report");
			Contract.RequiresNotNull(location, "location");
			Contract.RequiresNotNull(worksheet, "worksheet");
			Contract.RequiresNotNull(taskPanes, "taskPanes");

			logger = IocContainer.Instance.Get<ILogger<ExcelReportViewModel>>();
			ReportLocation = location;
			Report = report;

			// The wrappers are owned by this view model and released in Dispose.
			Worksheet = worksheet.WithComCleanup();
			IsIncludedInRunAll = true;

			// The workbook is taken from the application's active workbook, not from the
			// worksheet, so construction expects the report's workbook to be the active one.
			Workbook = application.Resource.ActiveWorkbook.WithComCleanup();

			cancelRunningReportCommand = new RelayCommand(
				$"Cancel running {Report.Name}",
				new ClaimTypes().Unsecured,
				CancelRunningReport);

			SelectionsViewModel = new SelectionsViewModel(report, false, false)
			{
				CanModifySelectionOrder = false,
				MemberFilter = MemberFilters.ReportSelectionsMemberFilter,
				ShowConnectionSelectionWarning = true,
				ShowRemoveSelectionButton = false
			};

			// Dispose detaches both handlers again.
			SelectionsViewModel.SelectionChanged += OnReportSelectionChanged;
			SelectionsViewModel.SelectionRemoved += OnReportSelectionRemoved;
			SelectionsViewModel.SetSelections(Report.Selections.SelectionsInOrder());
			SelectionsViewModel.EditVariablesCommand = new RelayCommand(
				"Edit Variables",
				new VariableClaimTypes().EditVariables,
				EditVariables);
			SelectionsViewModel.IsLandscape = false;
			SelectionsViewModel.SelectorWidth = SelectionsViewModel.DefaultSelectorWidth;

			// The control hosts the selections view and the cancel command, and it must exist
			// before it is added as a task pane below.
			controlPane = new ReportControlPane(SelectionsViewModel, cancelRunningReportCommand);

			SelectionsViewModel.CanEditVariables = IocContainer.Instance
				.Get<ISecurityInfo>().IsPermitted(new VariableClaimTypes().EditVariables);
			CheckHasRuntimeEditableVariables();

			// Ampersands in the report name are doubled so the pane title shows them literally
			// instead of treating them as accelerator markers.
			ExcelCustomTaskPane = taskPanes.Resource
				.Add(controlPane, report.Name.Replace("&", "&&"))
				.WithComCleanup();

			// Set on the field rather than through the property, whose setter would first read the
			// pane size for the old location and then re-dock.
			reportControlPaneLocation = SettingsHelper.DefaultControlPanelLocation;
			ExcelCustomTaskPane.Resource.DockPosition = GetExcelSelectionsDockPosition();

			UpdateControlPaneSize();

			ExcelCustomTaskPane.Resource.VisibleChanged += ReportControlPaneVisibleChanged;

			// Starts with a blank result, so GetSelectedCell and the header layout have a result
			// to work with before the first run.
			LastQueryResult = BlankOlapQueryResult.GenerateBlankResult(report, false);
			previousPlanningData = new PlanningData();

			// Failures here are logged and shown rather than thrown, so construction still
			// completes.
			CreateDrillThroughMenuItems();
		}

		public void RenewDisposedCustomTaskPane(ComObjectWrapper<CustomTaskPaneCollection> taskPanes)
		{
			// Recreates the pane only when the hosted control has been disposed. The old Office
			// pane is removed and its handler detached first, so VisibleChanged is not left
			// attached to a pane that is gone.
			if (controlPane == null || controlPane.IsDisposed)
			{
				if (ExcelCustomTaskPane != null && ExcelCustomTaskPane.Resource != null)
				{
					taskPanes.Resource.Remove(ExcelCustomTaskPane.Resource);

					ExcelCustomTaskPane.Resource.VisibleChanged -= ReportControlPaneVisibleChanged;
					ExcelCustomTaskPane.Dispose();
				}

				controlPane = new ReportControlPane(SelectionsViewModel, cancelRunningReportCommand);

				ExcelCustomTaskPane = taskPanes.Resource
					.Add(controlPane, Report.Name.Replace("&", "&&"))
					.WithComCleanup();
				// A recreated pane gets the default width rather than the cached width, and its
				// dock position is not set here.
				ExcelCustomTaskPane.Resource.Width = DefaultTaskPaneWidth;

				ExcelCustomTaskPane.Resource.VisibleChanged += ReportControlPaneVisibleChanged;
			}
		}

		public void CancelRunningReport()
		{
			// Skipped after dispose and when no run is in flight. The flag is set before Cancel so
			// HandleException sees it when the cancellation surfaces.
			if (!disposed && reportRunCancellationToken != null)
			{
				reportRunWasCancelledByUser = true;
				reportRunCancellationToken.Cancel();
				logger.LogDebug("Report cancelled: {ReportName}", Report.Name);
			}
		}

		private async Task<OlapQueryResult> RunReportAsync()
		{
			logger.LogDebug("Running report: {ReportName}", Report.Name);

			// Progress text from the runner is routed to the pane's status line through
			// UpdateReportStatus.
			var notifyProgress = new ReportRunNotifyProgress(UpdateReportStatus);
			var results = await IocContainer.Instance.Get<OlapReportRunner>()
				.RunAsync(Report, notifyProgress, reportRunCancellationToken);

			// Report is checked again because Dispose can set it to null while the run is being
			// awaited.
			if (Report != null)
			{
				var reportRunLog = QuasaRia.Core.Engine.Helpers.ReportRunLog.CreateLogMessage(Report.Name, ReportType, results);
				logger.LogInformation(reportRunLog);
			}

			return results;
		}

		/// <summary>
		/// Declared async void, so exceptions from the run are caught inside. Completion is
		/// signalled by enqueuing this instance and invoking renderCompletedReports, not by a
		/// returned task, and the worksheet is written later in RenderReportResults.
		/// </summary>
		public async void RunReport(ConcurrentQueue<ExcelReportViewModel> reportsToBeRendered,
			Action<object, EventArgs> renderCompletedReports)
		{
			if (disposed) return;

			// A second run request while one is in progress is ignored.
			if (controlPane.ReportInProgress) return;

			if (WasDeletedInQuasaRia)
			{
				IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
					"This report was deleted in QuasaRia, therefore it cannot be run.  Please close the report.",
					"Report Deleted", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			if (!this.Report.DimensionSecurity.DimensionSecurityConfigured)
			{
				IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
					"This report has issues with dimension security and cannot be run, please check the log for more information.",
					"Dimension Security Issue", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			UpdateReportStatus("Report In Progress");
			
			ControlPaneReportInProgress(true);

			controlPane.ReportStartTime = String.Format("Report started at: {0:HH:mm:ss}", DateTime.Now);

			var readyToRunReport = true;

			try
			{
				// Planning edits must be read from the sheet before ResetGrid. Clearing moves
				// PlanningData into previousPlanningData, and the formulas and values recorded
				// here are what RestoreFormulasInPlanningCells writes back after rendering.
				if (PlanningData.HasPlanningCells)
				{
					RecordFormulasAndChangedValuesInPlanningCells();
					AskUserWhetherToKeepChangedValues();
				}

				// Reset the grid before running to ensure that all circular references are cleared.
				ResetGrid();

				// Pushes pending selection edits into the report before it is queried.
				SelectionsViewModel.CommitChangedSelections();
			}
			catch (Exception ex)
			{
				// Any failure while preparing, including from the planning prompt or the grid
				// reset, ends this attempt with the in-progress state cleared and the message
				// shown.
				readyToRunReport = false;
				ControlPaneReportInProgress(false);

				IocContainer.Instance.Get<UIFactory>().ShowMessageBox(ex.Message, "QuasaRia", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			if (!readyToRunReport) return;

			try
			{
				// Each run gets a fresh token. The finally block clears it, so a cancel after the
				// run has ended is a no-op.
				reportRunCancellationToken = new ThreadCancellationToken();
				reportRunWasCancelledByUser = false;
				LastQueryResult = await RunReportAsync();
				// Only successful runs are queued. The in-progress state stays set here;
				// RenderReportResults clears it in its finally block.
				reportsToBeRendered.Enqueue(this);
				renderCompletedReports?.Invoke(this, new EventArgs());
			}
			catch (Exception ex)
			{
				ControlPaneReportInProgress(false);

				// QuasaRiaException instances get their own message box. Everything else,
				// including cancellations and timeouts, goes through HandleException.
				if (ex.IsExceptionOfType<QuasaRiaException>())
					HandleQuasaRiaException(ex);
				else
					HandleException(ex);
			}
			finally
			{
				reportRunCancellationToken = null;
				reportRunWasCancelledByUser = false;
			}
		}

		public void RenderReportResults()
		{
			try
			{
				// These early returns still pass through the finally, so ReportFinished clears the
				// in-progress state even for a cancelled run.
				if (disposed) return;
				if (LastQueryResult.ReportCancelled) return;
				using (var excelApp = Worksheet.Resource.Application.WithComCleanup())
				{
					// Waits before taking the lock, polling until WorkbookUtils.UserIsEditing
					// reports that Excel is free.
					WaitForExcelToBecomeResponsive(excelApp.Resource);

					lock (renderSyncRoot)
					{
						// The user's current sheet is captured so it can be re-activated
						// afterwards, because rendering activates the report's worksheet.
						var activeWindow = excelApp.Resource.ActiveWindow.WithComCleanup();
						var activeSheet = ((Worksheet)activeWindow.Resource.ActiveSheet).WithComCleanup();

						try
						{
							// Updates are disabled before any writes and re-enabled in the
							// finally, even on failure.
							ExcelAppDisableUpdatesHelper.DisableExcelAppUpdates(excelApp);
							Worksheet.Resource.Activate();
							// The pre-run ResetGrid has already moved the recorded planning cells
							// into previousPlanningData, so PlanningData is empty here and
							// ClearPlanningData leaves that copy in place for the restore below.
							ClearPreviousResults();
							var display = new GridDisplayHelper();
							display.DisplayResultsOnGrid(LastQueryResult, this, Worksheet.Resource);
							// Fresh planning cells come from the new result. The restore must
							// follow because it matches previous cells against these by tuple, and
							// locking must follow the restore because it protects the sheet.
							PlanningData.PlanningCells = new JsonSerializableDictionary<OlapTuple, PlanningCell>(LastQueryResult.PlanningCells);

							RestoreFormulasInPlanningCells();
							LockCellsForPlanning();

							ReportHasBeenRun = true;
						}
						finally
						{
							try
							{
								// A failure to re-activate the user's sheet is ignored, so updates
								// are still re-enabled.
								activeSheet?.Resource?.Activate();
							}
							catch { }
							ExcelAppDisableUpdatesHelper.EnableExcelAppUpdates(excelApp);
							RefreshExcelHandlesByZooming(activeWindow);
						}
					}

				}
			}
			catch (AggregateException aex)
			{
				// Every flattened inner exception is logged, but the dialog receives only the
				// direct inner exceptions.
				foreach (var ex in aex.Flatten().InnerExceptions)
				{
					logger.LogError(ex, ex.Message);
				}

				ShowErrorDialog(aex.InnerExceptions);
			}
			catch (COMException comEx)
			{
				logger.LogError(comEx, "COM Exception while rendering report results: {Message}", comEx.Message);
				var message = $"QuasaRia could not update the worksheet to show the report results because Excel reported an error.{Environment.NewLine}{comEx.Message}";

				// This one COM HResult gets the shorter "Excel was busy" message; any other COM
				// error shows Excel's own message.
				if (comEx.HResult == -2147417846)
				{
					message =
						"QuasaRia could not update the worksheet to show the report results because Excel was busy.";
				}

				ShowErrorDialog(comEx, message);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Exception while rendering report results: {Message}", ex.Message);
				var message = $"QuasaRia could not update the worksheet to show the report results because an error occurred.{Environment.NewLine}{ex.Message}";

				ShowErrorDialog(ex, message);
			}
			finally
			{
				// Clears the pane's in-progress flag whether rendering succeeded, failed or
				// returned early.
				ReportFinished();
				logger.LogDebug("Finished running report: " + Report?.Name + ".");
			}
		}

		public void LockCellsForPlanning()
		{
			// Leaves only the report's planning cells editable. Every cell is unlocked, the report
			// rectangle is locked, the planning cells inside it are unlocked again, and then the
			// sheet is protected, so cells outside the report stay editable. Locking the report
			// range after unlocking the planning cells would relock them, so the order matters.
			if (PlanningData.HasPlanningCells)
			{
				WorkbookUtils.Retry<ExcelReportViewModel>(() =>
				{
					var excelWorksheet = Worksheet.Resource;
					using (var cells = excelWorksheet.Cells.WithComCleanup())
					{
						cells.Resource.Locked = false;
						LockReportRange(excelWorksheet);
						SetPlanningCellsLocked(excelWorksheet);
						// UserInterfaceOnly blocks user edits to locked cells while the add-in's
						// own code can still write to the sheet. Cell, column and row formatting
						// stays allowed.
						ProtectWorksheet(excelWorksheet);
					}
				}, 5);
			}
		}

		public void UnlockCellsForPlanning()
		{
			// Unprotects with the workbook's planning password and unlocks every cell. It runs on
			// every clear, so it also runs on sheets that were never protected.
			WorkbookUtils.Retry<ExcelReportViewModel>(() =>
			{
				var excelWorksheet = (Microsoft.Office.Interop.Excel._Worksheet)Worksheet.Resource;

				excelWorksheet.Unprotect(WorkbookViewModel.Options.PlanningProtectionPassword);

				using (var cells = excelWorksheet.Cells.WithComCleanup())
				{
					cells.Resource.Locked = false;
				}
			}, 5);
		}

		public void Dispose()
		{
			if (!disposed)
			{
				logger.LogDebug("ExcelReportViewModel Dispose started.");

				// Runs while disposed is still false, since CancelRunningReport does nothing once
				// that flag is set.
				CancelRunningReport();

				// Each release step has its own try, so a failure in one, such as a pane Excel has
				// already dropped, does not skip the rest.
				try
				{
					ExcelCustomTaskPane.Resource.VisibleChanged -= this.ReportControlPaneVisibleChanged;
					ExcelCustomTaskPane.Resource.Visible = false;
					ExcelCustomTaskPane.Dispose();
					ExcelCustomTaskPane = null;
				}
				catch
				{
				}

				try
				{
					SelectionsViewModel.SelectionChanged -= OnReportSelectionChanged;
					SelectionsViewModel.SelectionRemoved -= OnReportSelectionRemoved;
					SelectionsViewModel.EditVariablesCommand = null;
					SelectionsViewModel.Dispose();
				}
				catch
				{
				}

				try
				{
					Worksheet.Dispose();
				}
				catch
				{
				}

				try
				{
					Workbook.Dispose();
				}
				catch
				{
				}

				try
				{
					controlPane?.Dispose();
					controlPane = null;
				}
				catch
				{
				}

				try
				{
					LastQueryResult?.Clear();
					LastQueryResult = null;
					// Report becomes null, which is why RunReportAsync and the final log line in
					// RenderReportResults check it.
					Report = null;
				}
				catch
				{
				}

				disposed = true;

				logger.LogDebug("ExcelReportViewModel Dispose completed.");
			}
		}

		public void ShowTaskPane()
		{
			try
			{
				// Any failure, including on a disposed or invalid pane, is swallowed.
				if (!disposed && !ExcelCustomTaskPane.Resource.Visible)
				{
					ExcelCustomTaskPane.Resource.Visible = true;
				}
			}
			catch
			{
			}
		}

		public void HideTaskPane()
		{
			if (!disposed)
			{
				try
				{
					// Only the invalid-pane COM error is swallowed; other COM errors propagate to
					// the caller.
					ExcelCustomTaskPane.Resource.Visible = false;
				}
				catch (COMException ce)
				{
					// Something goofy is going on with this flag, ignore it.
					if (!ce.Message.Contains("The task pane has been deleted or is otherwise no longer valid."))
					{
						throw;
					}
				}
			}
		}

		public void ClearPreviousResults()
		{
			if (!disposed)
			{
				UnlockCellsForPlanning();

				// Expand states are read only while a result is on the grid. With TopLeftCell.X =
				// 5 and a title, rowOffSet = 5 + 2 = 7, which is added to each hierarchy node's
				// index to find its worksheet row.
				if (ReportHasBeenRun)
				{
					int rowOffSet = ReportLocation.TopLeftCell.X + (Report.HasTitle ? 2 : 1);
					CaptureExpandedStates(Worksheet.Resource, Report, rowOffSet);
				}

				var display = new GridDisplayHelper();
				display.ClearPreviousResults(ReportLocation, Worksheet.Resource);
				// Clearing the results also clears the planning data; ClearPlanningData keeps the
				// earlier cells when there were any.
				ClearPlanningData();
				ReportHasBeenRun = false;
			}
		}

		public void ResetGrid()
		{
			if (!disposed)
			{
				// Leaves the report showing blank column headers rather than an empty range, with
				// screen updating off while both steps run.
				using (var excelApp = Worksheet.Resource.Application.WithComCleanup())
				{
					try
					{
						ExcelAppDisableUpdatesHelper.DisableExcelAppUpdates(excelApp);
						ClearPreviousResults();
						ResetColumnHeaders();
					}
					finally
					{
						ExcelAppDisableUpdatesHelper.EnableExcelAppUpdates(excelApp);
					}
				}
			}
		}

		public bool SubmitPlanningValues()
		{
			UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
			var view = CreatePlanningSubmissionPreviewView();
			var submit = true;

			// A null view means there were no planning cells, and the method returns false.
			if (view != null)
			{
				// With the preview turned off, submit stays true and the rows the view model marks
				// ToBeSubmitted are sent without the dialog. The preview option is saved only when
				// the dialog is confirmed.
				if (WorkbookViewModel.Options.ShowPreviewBeforeSubmission)
				{
					submit = uiFactory.ShowModalView(view, "Planning Submission", null, null, null, true);
					if (submit)
					{
						WorkbookViewModel.Options.ShowPreviewBeforeSubmission = view.ViewModel.ShowPreviewBeforeSubmission;
					}
				}

				if (submit)
				{
					var rowsToSubmit = view.ViewModel.SubmissionCells.Where(s => s.ToBeSubmitted);

					if (!rowsToSubmit.Any())
					{
						uiFactory.ShowMessageBox("No changed cells were found to submit.", "Planning Submission", MessageBoxButton.OK, MessageBoxImage.Information);
						return false;
					}

					using (new QuasaRiaWaitCursor())
					{
						var submissionService = IocContainer.Instance.Get<PlanningSubmissionService>();
						var planningCells = rowsToSubmit.Select(s => s.PlanningCell).ToList();
						try
						{
							// Runs the async submission synchronously under a wait cursor. On
							// success, each submitted cell's new value becomes its original value
							// and RestoreNewValue is cleared, so the next
							// RecordFormulasAndChangedValuesInPlanningCells no longer treats it as
							// changed.
							var message = AsyncHelper.RunSync(() => submissionService.SubmitPlanningValues(Report, planningCells));
							foreach (var cell in planningCells)
							{
								cell.RestoreNewValue = false;
								cell.OriginalValue = cell.NewValue;
							}

							if (message != null)
							{
								uiFactory.ShowMessageBox(message, "Submit Planning Values", MessageBoxButton.OK, MessageBoxImage.Information);
							}
						}
						catch (AggregateException aex)
						{
							// Only PlanningException failures become a message and a false result;
							// any other aggregate is rethrown.
							var pex = aex.Flatten().InnerExceptions.OfType<PlanningException>().FirstOrDefault();
							if (pex != null)
							{
								uiFactory.ShowMessageBox("Submission was not successful: " + pex.Message, "Submit Planning Values", MessageBoxButton.OK, MessageBoxImage.Error);
								return false;
							}
							else throw;
						}
					}
				}
			}
			else
			{
				submit = false;
			}

			return submit;
		}

		public void PreviewPlanningSubmissions()
		{
			UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
			var view = CreatePlanningSubmissionPreviewView();
			if (view != null)
			{
				uiFactory.ShowModalView(view, "Planning Submission Preview", null, null, null, false);
				// The preview dialog's option is saved whatever the dialog returned.
				WorkbookViewModel.Options.ShowPreviewBeforeSubmission = view.ViewModel.ShowPreviewBeforeSubmission;
			}
		}

		public void ClearPlanningData()
		{
			// Only a non-empty PlanningData replaces previousPlanningData. A second clear in the
			// same run, such as ResetGrid before the run followed by ClearPreviousResults during
			// rendering, therefore keeps the cells recorded before the run instead of overwriting
			// them with an empty set.
			if (PlanningData.HasPlanningCells)
			{
				previousPlanningData = PlanningData;
			}

			PlanningData = new PlanningData();
		}

		public DataCellView GetSelectedCell()
		{
			DataCellView selectedCell = null;

			if (LastQueryResult != null)
			{
				using (var activeSelection = Globals.ThisAddIn.Application.ActiveCell.WithComCleanup())
				{
					if (activeSelection != null && activeSelection.Resource.Worksheet == Worksheet.Resource)
					{
						// Maps the active cell to a result cell, where the header row and an
						// optional title row sit above result row 0; X is the worksheet row and Y
						// the column. For TopLeftCell (5, 3) with a title, an active cell at row
						// 10, column 4 gives result row 10 - 5 - 1 - 1 = 3 and column 4 - 3 = 1.
						var row = activeSelection.Resource.Row - ReportLocation.TopLeftCell.X - 1 - (Report.HasTitle ? 1 : 0);
						var column = activeSelection.Resource.Column - ReportLocation.TopLeftCell.Y;

						ResultsView view = LastQueryResult.ResultsView;

						// Cells outside the result bounds, or on another worksheet, leave the
						// result null.
						if (row >= 0 && row < view.Count() && column >= 0 && column < view.ColumnCount)
						{
							selectedCell = view[row][column];
						}
					}
				}
			}

			return selectedCell;
		}

		public IEnumerable<DrillThroughMenuItemViewModel> VisibleDrillThroughs(BaseCellView selectedCell)
		{
			return DrillThroughMenuItemViewModelHelper.VisibleDrillThroughs(drillThroughMenuItems, selectedCell);
		}

		public void PrepareForDrillThroughToReport(DrillThroughEventArgs args)
		{
			var dtPlugin = Report.PluginManager.Get<DrillThroughPlugin>();
			dtPlugin.PrepareForDrillThroughToReport(args);
		}

		public IEnumerable<ValidationMessage> ExecuteDrillThroughFromReport(DrillThroughEventArgs args)
		{
			IEnumerable<ValidationMessage> messages = new List<ValidationMessage>();

			WorkbookUtils.ExecuteSafely<ExcelReportViewModel>(() =>
			{
				using (new QuasaRiaWaitCursor())
				{
					// The plugin changes the report's selections, so the selections view is
					// reloaded from the report afterwards. messages starts as an empty list, so an
					// empty set is returned unless the plugin assigns one.
					messages = DrillThroughPlugin.DrillThroughFromReport(args, Report);
					SelectionsViewModel.SetSelections(Report.Selections.SelectionsInOrder());
				}
			}, true);

			return messages;
		}

		public void MoveReport(Point newTopLeft)
		{
			// Clears at the old location first, because ClearPreviousResults uses ReportLocation;
			// the headers are then drawn at the new top-left.
			ClearPreviousResults();

			ReportLocation.TopLeftCell = newTopLeft;

			ResetColumnHeaders();
		}

		public static void CaptureExpandedStates(Worksheet worksheet, OlapReport report, int rowOffset)
		{
			var hierarchiesPlugin = report.PluginManager.GetIfExists<HierarchiesPlugin>();
			var activeHierarchy = hierarchiesPlugin?.ActiveHierarchy();

			// Only an active hierarchy with expand/collapse enabled has states to capture, and
			// only nodes with leaves have their header row read.
			if (activeHierarchy?.ExpandCollapseEnabled != true)
				return;

			var runtimeData = hierarchiesPlugin.HierarchyRuntimeData(activeHierarchy);

			if (runtimeData?.All == null)
				return;

			foreach (var target in runtimeData.All)
			{
				if (target.HasLeaves)
				{
					CaptureExpandedState(worksheet, rowOffset, activeHierarchy.ParentFirst, target);
				}
			}
		}

		static void CaptureExpandedState(Worksheet worksheet, int rowOffset, bool parentFirst, HierarchyRuntimeData runtimeData)
		{
			runtimeData.CalculateIndexes(out var startIndex, out var endIndex);

			// The header row is the node's first row when parents come first, otherwise its last.
			// For indexes 3 to 8 and rowOffset 7, that is worksheet row 10, or row 15 when parents
			// come last.
			var target = (parentFirst ? startIndex : endIndex) + rowOffset;

			bool expanded = false;

			//getting the value via COM interop can absolutely crash the method/server otherwise
			using (var header = ((Microsoft.Office.Interop.Excel.Range)worksheet.Rows[target]).WithComCleanup())

				try
				{
					expanded = header.Resource.ShowDetail;
				}
				catch
				{
					//if there is any problem reading the value...assume the node isExpanded
					expanded = true;
				}

			runtimeData.Expanded = expanded;
		}

		private void CreateDrillThroughMenuItems()
		{
			try
			{
				drillThroughMenuItems = DrillThroughMenuItemViewModelHelper.CreateDrillThroughMenuItems(Report, logger);
			}
			catch (Exception ex)
			{
				var errorMessage = "An unexpected error occurred while validating drill throughs.";
				logger.LogError(ex, errorMessage);
				IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
			}
		}

		private void CancelRunningReport(object p)
		{
			CancelRunningReport();
		}

		private void EditVariables(object p)
		{
			EditVariables();
		}

		private void ResetColumnHeaders()
		{
			// The report-path token is registered each time the headers are rebuilt, but only when
			// the report has a title plugin.
			if(Report.PluginManager.GetIfExists<ReportTitlePlugin>() != null)
			{
				InjectReportPathHandler();
			}

			// The blank result shows the report's headers without data and replaces
			// LastQueryResult, so GetSelectedCell works against the blank layout until the next
			// run.
			LastQueryResult = BlankOlapQueryResult.GenerateBlankResult(Report, false);
			var display = new GridDisplayHelper();
			display.DisplayResultsOnGrid(LastQueryResult, this, Worksheet.Resource);
		}
		void LockReportRange(Worksheet worksheet)
		{
			// Locks the report's full extent. With TopLeftCell (5, 3) and an extent 10 high and 4
			// wide, rows 5 to 14 and columns 3 to 6 are locked.
			using (var topLeft = ((Microsoft.Office.Interop.Excel.Range)worksheet.Cells[ReportLocation.TopLeftCell.X, ReportLocation.TopLeftCell.Y]).WithComCleanup())
			using (var bottomRight = ((Microsoft.Office.Interop.Excel.Range)worksheet.Cells[
				ReportLocation.TopLeftCell.X + ReportLocation.Extent.Height - 1,
				ReportLocation.TopLeftCell.Y + ReportLocation.Extent.Width - 1
				]).WithComCleanup())
			using (var reportRange = worksheet.Range[topLeft.Resource, bottomRight.Resource].WithComCleanup())
			{
				reportRange.Resource.Locked = true;
			}
		}

		void SetPlanningCellsLocked(Worksheet worksheet)
		{
			// Planning cell locations are merged into rectangles so each block is unlocked with
			// one range call. Planning locations use X as the column and Y as the row, the
			// opposite of TopLeftCell, and a title pushes rows down by one.
			var rectangles = RectanglesHelper.MergeCells(PlanningData.PlanningCells.Values.Select(p => p.Location));

			var xAdd = ReportLocation.TopLeftCell.X + (Report.HasTitle ? 1 : 0);
			var yAdd = ReportLocation.TopLeftCell.Y;

			foreach (var rectangle in rectangles)
			{
				if (rectangle.Width > 1 || rectangle.Height > 1)
				{
					// Taking Bottom and Right as Y + Height and X + Width: a rectangle at X 2, Y
					// 4, 3 wide and 1 high, under TopLeftCell (5, 3) with a title, gives xAdd 6
					// and yAdd 3, so the range runs from row 10, column 5 to row 10, column 7.
					using (var topLeft = ((Microsoft.Office.Interop.Excel.Range)worksheet.Cells[rectangle.Y + xAdd, rectangle.X + yAdd]).WithComCleanup())
					using (var bottomRight = ((Microsoft.Office.Interop.Excel.Range)worksheet.Cells[rectangle.Bottom - 1 + xAdd, rectangle.Right + yAdd - 1]).WithComCleanup())
					using (var rectRange = worksheet.Range[topLeft.Resource, bottomRight.Resource].WithComCleanup())
					{
						rectRange.Resource.Locked = false;
					}
				}
				else
				{
					using (var cell = ((Microsoft.Office.Interop.Excel.Range)worksheet.Cells[rectangle.Y + xAdd, rectangle.X + yAdd]).WithComCleanup())
					{
						cell.Resource.Locked = false;
					}
				}
			}
		}

		void ProtectWorksheet(Worksheet worksheet)
		{
			// The sheet is protected with the same password that UnlockCellsForPlanning uses to
			// unprotect it.
			worksheet.Protect(WorkbookViewModel.Options.PlanningProtectionPassword, DrawingObjects: false,
				UserInterfaceOnly: true, AllowFormattingCells: true,
				AllowFormattingColumns: true, AllowFormattingRows: true);
		}

		private void ControlPaneReportInProgress(bool inProgress)
		{
			// Skipped when the pane control is gone or disposed, for example after Dispose has
			// cleared it.
			if (controlPane?.IsDisposed == false)
			{
				controlPane.ReportInProgress = inProgress;
			}
		}

		private void ReportFinished()
		{
			ControlPaneReportInProgress(false);
		}

		// Adds a path property so excel level token expander can serve up a fully qualified report name via token
		// Only do this once for formatter, when report result returns or header is regenerated after move
		private void InjectReportPathHandler()
		{
			var plugin = Report.PluginManager.Get<ReportTitlePlugin>();
			Func<string> handler = () => { return $"\\{FullFolderPath}\\{Report.Name}"; };

			plugin.AddExternalTokenHandler(TitleToken.ReportPath, handler);
		}

		private void UpdateReportStatus(string statusText)
		{
			// Runs the update through the current thread's dispatcher and does nothing once the
			// pane control has been disposed.
			Dispatcher.CurrentDispatcher.Invoke(() =>
			{
				if (controlPane?.IsDisposed == false)
				{
					controlPane.ReportStatus = statusText;
					System.Threading.Thread.Sleep(1);
				}
			});
		}

		private void OnReportSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				using (var excelApp = Worksheet.Resource.Application.WithComCleanup())
				{
					// Selection changes are applied only when Excel is not editing a cell or
					// showing a dialog; otherwise the user is told and the report is not updated
					// here.
					if (!WorkbookUtils.UserIsEditing(excelApp.Resource))
					{
						// Applies the new value to the report, clears the grid to blank headers
						// and then lets the workbook pass the selection on to linked reports.
						e.Selection.OnSelectionValueChanged(Report);
						ResetGrid();
						WorkbookViewModel.UpdateLinkedFilters(this, e.Selection);
					}
					else
					{
						IocContainer.Instance.Get<UIFactory>().ShowMessageBox("QuasaRia could not update the worksheet because Excel was busy, editing a cell or showing a dialog.", "QuasaRia", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
				}
			}
			catch (QuasaRia.Core.Reports.Olap.Axes.TooManyColumnsException tooManyCulumnsEx)
			{
				// The user message uses dimension captions, while the general error path below
				// uses dimension names.
				string errorMessage = "Too many columns were generated by changing the selections of dimension(s): " +
				                      e.Selection.Dimensions.Select(d => d.Caption)
					                      .JoinNonNullOrWhitespace(", ") + ".";
				IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(tooManyCulumnsEx, errorMessage);
			}
			catch (QuasaRia.Core.Olap.Selections.SelectionMemberInvalidTypeException)
			{
			}
			catch (Exception ex)
			{
				var errorMessage = "An unexpected error occurred while changing the selection value.  Dimension: " + this.DimensionNames(e.Selection) + ".";
				logger.LogError(ex, errorMessage);
				IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex, errorMessage);
			}
		}

		private void OnReportSelectionRemoved(object sender, SelectionChangedEventArgs args)
		{
			Report.Selections.RemoveSelection(args.Selection);
		}

		private string DimensionNames(QuasaRia.Core.Olap.Selections.ISelection selection)
		{
			return selection.Dimensions.Select(d => d.Name).JoinNonNullOrWhitespace(", ");
		}

		private void ShowErrorDialog(IEnumerable<Exception> exceptions)
		{
			// Dialogs are dispatched through the add-in's dispatcher, so this can be called from
			// code that is not on its thread.
			Globals.ThisAddIn.Dispatcher.Invoke(() => { IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(exceptions); });
		}

		private void ShowErrorDialog(Exception ex, string message)
		{
			Globals.ThisAddIn.Dispatcher.Invoke(() => { IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex, message); });
		}

		private void EditVariables()
		{
			try
			{
				VariablesView view;
				using (new QuasaRiaWaitCursor())
				{
					view = IocContainer.Instance.Get<VariablesView>();
					view.ViewModel.SetReport(Report);
				}

				// Validate gates the dialog's confirmation. On save the variables are stored and
				// the grid is reset, so results stay blank until the report runs again.
				var save = IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Variables", view.ViewModel.Validate);
				if (save)
				{
					using (new QuasaRiaWaitCursor())
					{
						view.ViewModel.Save();
						ResetGrid();
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "An error occurred when editing the variables.");
				ShowErrorDialog(new[] {ex});
			}
		}

		private void CheckHasRuntimeEditableVariables()
		{
			var vp = Report.PluginManager.GetIfExists<VariablesPlugin>();

			// False when the report has no variables plugin.
			SelectionsViewModel.HasRuntimeEditableVariables = vp?.HasRuntimeEditableVariables() ?? false;
		}

		private MsoCTPDockPosition GetExcelSelectionsDockPosition()
		{
			// Right is the default, so Right and any location not listed below dock on the right.
			var dock = MsoCTPDockPosition.msoCTPDockPositionRight;

			if (reportControlPaneLocation == ReportControlPaneLocation.Top)
				dock = MsoCTPDockPosition.msoCTPDockPositionTop;
			else if (reportControlPaneLocation == ReportControlPaneLocation.Bottom)
				dock = MsoCTPDockPosition.msoCTPDockPositionBottom;
			else if (reportControlPaneLocation == ReportControlPaneLocation.Left)
				dock = MsoCTPDockPosition.msoCTPDockPositionLeft;

			return dock;
		}

		private void UpdateControlPaneSize()
		{
			// Only the dimension that matters for the orientation is written: height for top or
			// bottom docking, width for left or right.
			if (reportControlPaneLocation == ReportControlPaneLocation.Bottom
			    || reportControlPaneLocation == ReportControlPaneLocation.Top)
			{
				ExcelCustomTaskPane.Resource.Height = reportControlPaneHeight;
			}
			else if (reportControlPaneLocation == ReportControlPaneLocation.Left
			    || reportControlPaneLocation == ReportControlPaneLocation.Right)
			{
				ExcelCustomTaskPane.Resource.Width = reportControlPaneWidth;
			}
		}

		private void ReportControlPaneVisibleChanged(object sender, EventArgs e)
		{
			// Visibility changes made by code are ignored, so ReportControlPaneClosedByUser tracks
			// only the user closing or reopening the pane.
			if (controlPane?.IsDisposed == false && !controlPane.VisibleBeingChangedByCode)
			{
				ReportControlPaneClosedByUser = !ExcelCustomTaskPane.Resource.Visible;
			}
		}

		private void HandleQuasaRiaException(Exception ex)
		{
			// Looks for a QuasaRiaException inside ex, and its severity picks the message box
			// icon. If none is found, the general handler is used.
			if (ex.TryGetExceptionOfType<QuasaRiaException>(out var fce))
			{
				var uiFactory = IocContainer.Instance.Get<UIFactory>();
				var isError = fce.ExceptionSeverityLevel >= LogLevel.Error;
				uiFactory.ShowMessageBox(fce.Message, "QuasaRia", MessageBoxButton.OK,
					isError ? MessageBoxImage.Exclamation : MessageBoxImage.Error);
			}
			else
			{
				HandleException(ex);
			}
		}

		private void HandleException(Exception ex)
		{
			var uiFactory = IocContainer.Instance.Get<UIFactory>();

			// Unwrap any AggregateExceptions.  We don't expect that any will be thrown, but to
			// be safe.
			var exceptions = ex is AggregateException aggEx
				? aggEx.Flatten().InnerExceptions.ToList()
				: new List<Exception> {ex};
			// Only the first flattened exception decides between the cancellation path and the
			// error path.
			var innerEx = exceptions.First();

			if (innerEx is OperationCanceledException)
			{
				// A cancel from CancelRunningReport shows nothing; any other cancellation is
				// reported to the user as the query taking too long.
				if (!reportRunWasCancelledByUser)
				{
					logger.LogWarning(innerEx, "The query for report '{ReportName}' timed out.", Report.Name);
					uiFactory.ShowMessageBox("The report run was cancelled because it was taking too long. To speed up the process, consider making the filters more restrictive.",
						"QuasaRia", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
			else
			{
				foreach (var errEx in exceptions)
				{
					logger.LogError(errEx, errEx.Message);
				}

				// Every inner exception is logged, but only the first one's message is shown.
				uiFactory.ShowMessageBox(innerEx.Message, "QuasaRia", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Identifies cells on the active worksheet that contain values which need special
		/// treatment in order to more elegantly merge the workbook's formatting and formulas with the
		/// extracted data.  If those values already exist in the <see cref="PlanningData"/> object, its 
		/// information is used to restore the formulas and values as appropriate.
		///
		/// We are calling this method before any report run because any report run can invoke a report
		/// that clears and refills planning cells, which isn't something we want to happen on Save.
		/// </summary>
		private void RecordFormulasAndChangedValuesInPlanningCells()
		{
			// Planning locations are relative to the report body: rows add TopLeftCell.X plus one
			// for a title, and columns add TopLeftCell.Y.
			var xAdd = ReportLocation.TopLeftCell.X + (Report.HasTitle ? 1 : 0);
			var yAdd = ReportLocation.TopLeftCell.Y;

			// Go through the planning cells and capture the cell formulas.  We are going to do that for
			// each run because it allows the user to update a planning formula and put it into the
			// report.
			var planningCells = PlanningData.PlanningCells.Values;

			// Only the first cell is checked, so all cells are expected to share the same
			// expansion state. Expansion fills ExpandedTuple, which the zero-total check below
			// reads.
			if (planningCells.Any() && planningCells.First().ExpandedTuple == null)
			{
				PlanningValidityHelper.ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(Report, planningCells);
			}

			using (var allCells = Worksheet.Resource.Cells.WithComCleanup())
				foreach (var planningCell in planningCells)
				{
					using (var excelCell = ((Microsoft.Office.Interop.Excel.Range)allCells.Resource[planningCell.Location.Y + xAdd, planningCell.Location.X + yAdd]).WithComCleanup())
					{
						// Each run starts from a clean slate, so only what is on the sheet now is
						// recorded.
						planningCell.Formula = null;
						planningCell.NewValue = null;
						planningCell.RestoreNewValue = false;

						var cellValue = excelCell.Resource.Formula as string;
						if (!String.IsNullOrEmpty(cellValue) && cellValue.StartsWith("="))
						{
							// This is a cell with a formula in it.  Keep it so that it can be restored in case
							// the report run overwrites it.
							planningCell.Formula = cellValue;
						}
						else
						{
							var value = excelCell.Resource.Value2;
							if (value is double)
							{
								double doubleValue = (double)value;
								// A zero in a calculated-member total that has no original value
								// is treated as a displayed zero rather than a user entry, and is
								// skipped when zeros are shown in totals.
								var isCalcMemberWithAtLeastOneTuplePlanningCell = planningCell.ExpandedTuple.Any(m => m is CalculatedMember calculatedMember && calculatedMember.Owner.IsOwnedByHierarchy());
								if (!planningCell.OriginalValue.HasValue && Report.Formatting.ShowZerosInTotals && doubleValue == 0.0 && isCalcMemberWithAtLeastOneTuplePlanningCell)
								{
									continue;
								}

								// Possible bug fix, really don't want to round the planned value, but we're doing this because we want to compare to the "OriginalValue" which is rounded to 3 decimal places in the worksheet's planning cell.
								decimal? updatedNewValue = (decimal)doubleValue;
								// For example, 12.34567 on the sheet becomes 12.346, which
								// compares equal to an OriginalValue of 12.346 and is skipped as
								// unchanged.
								updatedNewValue = Decimal.Round((decimal)doubleValue, 3, MidpointRounding.AwayFromZero);
								
								// Time to compare original value to user entered value (which could match when users toggle off/on the planning workflow)
								if (planningCell.OriginalValue != null && planningCell.OriginalValue == updatedNewValue)
								{
									continue;
								}

								// This is a value that has changed, so keep it.
								planningCell.NewValue = updatedNewValue;
								planningCell.RestoreNewValue = true;
							}
							else if (String.IsNullOrEmpty(value as string) && planningCell.OriginalValue != null)
							{
								// A cell cleared to empty that had an original value counts as a
								// change to null, which the restore step writes back as an empty
								// cell.
								planningCell.NewValue = null;
								planningCell.RestoreNewValue = true;
							}
						}
					}
				}
		}

		/// <summary>
		/// Goes through the planning cells that have been altered but not submitted and asks the user whether
		/// they want to keep those changes or discard them.
		/// </summary>
		private void AskUserWhetherToKeepChangedValues()
		{
			// Only cells flagged by RecordFormulasAndChangedValuesInPlanningCells are asked about;
			// recorded formulas are kept without a prompt.
			var changedPlanningCells = PlanningData.PlanningCells.Values.Where(p => p.RestoreNewValue).ToList();

			if (changedPlanningCells.Any())
			{
				string messageText;
				if (changedPlanningCells.Count > 1)
				{
					messageText = $"There are {changedPlanningCells.Count} planning cells in worksheet '{Worksheet.Resource.Name}' whose value has been changed but not submitted." + Environment.NewLine +
								  "Do you want to keep those changes when the report runs?";
				}
				else
				{
					var xAdd = ReportLocation.TopLeftCell.X + (Report.HasTitle ? 1 : 0);
					var yAdd = ReportLocation.TopLeftCell.Y;
					// The point is built as (column, row): location X 2, Y 4 under TopLeftCell (5,
					// 3) with a title becomes (5, 10).
					string cellAddress = ExcelCellReferenceConverter.ToExcelA1StyleReference(new Point(
						changedPlanningCells.First().Location.X + yAdd,
						changedPlanningCells.First().Location.Y + xAdd
					));
					messageText = $"There is a planning cell at {cellAddress} in worksheet '{Worksheet.Resource.Name}' whose value has been changed but not submitted." + Environment.NewLine +
								  "Do you want to keep that change when the report runs?";
				}

				if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox(messageText, "QuasaRia", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					// Set RestoreNewValue to false for each planning cell that has been changed.  This will cause any changed cells to be given their
					// original values when the report runs.
					changedPlanningCells.ForEach(p => p.RestoreNewValue = false);
				}
			}
		}

		/// <summary>
		/// Restores formulas and wholesale changed values to their remembered values.
		/// </summary>
		private void RestoreFormulasInPlanningCells()
		{
			// Both sets must be non-empty: the previous set holds what was recorded before the
			// run, and the current set holds the cells just rendered.
			if (PlanningData.HasPlanningCells && previousPlanningData.HasPlanningCells)
			{
				var xAdd = ReportLocation.TopLeftCell.X + (Report.HasTitle ? 1 : 0);
				var yAdd = ReportLocation.TopLeftCell.Y;

				using (var allCells = Worksheet.Resource.Cells.WithComCleanup())
					foreach (var planningCell in previousPlanningData.PlanningCells.Values
						.Where(p => (p.Formula != null) || p.RestoreNewValue))
					{
						PlanningCell restoredCell;
						// Cells are matched by tuple and written at the new cell's location, so a
						// formula follows its cell if the layout moved. Previous cells whose tuple
						// no longer appears are dropped.
						if (PlanningData.PlanningCells.TryGetValue(planningCell.Tuple, out restoredCell))
						{
							using (var excelCell = ((Microsoft.Office.Interop.Excel.Range)allCells.Resource[restoredCell.Location.Y + xAdd, restoredCell.Location.X + yAdd]).WithComCleanup())
							{
								// A recorded formula takes precedence; otherwise a kept value,
								// possibly null, is written.
								if (!String.IsNullOrEmpty(planningCell.Formula))
								{
									excelCell.Resource.Formula = planningCell.Formula;
								}
								else if (planningCell.RestoreNewValue)
								{
									excelCell.Resource.Value2 = planningCell.NewValue;
								}
							}
						}
					}
			}
		}

		private PlanningSubmissionView CreatePlanningSubmissionPreviewView()
		{
			// Callers treat null as meaning there are no planning cells, and the error message is
			// shown here.
			if (!PlanningData.HasPlanningCells)
			{
				IocContainer.Instance.Get<UIFactory>().ShowMessageBox("No planning input cells have been identified.", "Submit Planning Values", MessageBoxButton.OK, MessageBoxImage.Error);
				return null;
			}

			var cells = PlanningData.PlanningCells.Values;

			var view = IocContainer.Instance.Get<PlanningSubmissionView>();

			var xAdd = ReportLocation.TopLeftCell.X + (Report.HasTitle ? 1 : 0);
			var yAdd = ReportLocation.TopLeftCell.Y;

			// The view model receives the same row and column offsets used throughout this class
			// to place planning cells.
			view.ViewModel.Initialize(Worksheet, Report, xAdd, yAdd, cells,
				WorkbookViewModel.Options.ShowPreviewBeforeSubmission, Report.Formatting.ShowZerosInTotals);

			return view;
		}

		private void WaitForExcelToBecomeResponsive(Microsoft.Office.Interop.Excel.Application excelApp)
		{
			// Polls every 500 ms with no upper limit, so rendering waits as long as Excel stays in
			// edit mode. The previous status text is put back afterwards.
			if (WorkbookUtils.UserIsEditing(excelApp))
			{
				var saveStatus = controlPane?.ReportStatus;
				UpdateReportStatus("Waiting for Excel...");

				do
				{
					Thread.Sleep(500);
				} while (WorkbookUtils.UserIsEditing(excelApp));

				UpdateReportStatus(saveStatus);
			}
		}

		void RefreshExcelHandlesByZooming(ComObjectWrapper<Microsoft.Office.Interop.Excel.Window> activeWindow)
		{
			//Really bizarre, but appears necessary to get excel to update its handles.  After everything is complete,
			//	zooming in/out (Ctrl + (Thumb mouse button forward/back OR numkeypad *+-)) acts to clear some out.
			//	Note: Zoom has to change markedly. I tried 110% to 100%, it not enough to do anything.
			var hierarchiesPlugin = Report?.PluginManager.GetIfExists<HierarchiesPlugin>();
			var activeHierarchy = hierarchiesPlugin?.ActiveHierarchy();

			// Zooming is done only for an active expand/collapse hierarchy that has runtime data,
			// and any zoom failure is ignored.
			if (activeHierarchy?.ExpandCollapseEnabled != true)
				return;

			if (hierarchiesPlugin.HierarchyRuntimeData(activeHierarchy)?.All?.Any() != true)
				return;

			try
			{
				var window = activeWindow.Resource;
				// Stepping up one and back down leaves the window at its original zoom.
				window.Zoom = activeWindow.Resource.Zoom + 1;
				window.Zoom = activeWindow.Resource.Zoom - 1;
			}
			catch { }
		}
	}
}
