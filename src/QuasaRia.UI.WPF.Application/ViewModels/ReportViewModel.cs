/*
 * Backs one open report tab in the WPF client. It wraps an OlapReport, exposes bindable properties
 * and relay commands for the grid, menus, filters and dialogs, and turns each query result into
 * grid columns. Most edits change the report or one of its plugins, then call ClearResults, which
 * installs a blank result, rebuilds the grid model and redraws; VisibleColumnsChanged or explicit
 * change notifications then refresh the menu flags. RunReport sets the in-progress flag and a
 * cancellation token under syncRoot, awaits the report runner and installs the new result, and
 * ReportFinished resets that state in its finally block. Dialog actions run through ExecuteSafely,
 * which sends exceptions to the message panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Engine.Helpers;
using QuasaRia.Core.Engine.Statistics;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Helpers.Clipboard;
using QuasaRia.Core.Helpers.Formatting;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Converters;
using QuasaRia.Core.Olap.Reports.Title;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Playlists.Playlists;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.Olap.Selections;
using QuasaRia.Core.Reports.Plugins.Settings;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Reports.Settings;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Columns;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.Hierarchies;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Application.Layout;
using QuasaRia.UI.WPF.Application.ViewModels.Reports.Results;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.Models.Hierarchies;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Hierarchies;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Permissions;
using QuasaRia.UI.WPF.ViewModels.ReportDesign;
using QuasaRia.UI.WPF.ViewModels.ReportTitle;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.ViewModels.SidePanels;
using QuasaRia.UI.WPF.Views;
using QuasaRia.UI.WPF.Views.Bucketing;
using QuasaRia.UI.WPF.Views.Calculations;
using QuasaRia.UI.WPF.Views.Captions.ElementCaptions;
using QuasaRia.UI.WPF.Views.ColumnDetails;
using QuasaRia.UI.WPF.Views.ColumnHeadings;
using QuasaRia.UI.WPF.Views.DebuggingTools.Reports;
using QuasaRia.UI.WPF.Views.DimensionSecurity;
using QuasaRia.UI.WPF.Views.DrillThroughs;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using static QuasaRia.UI.WPF.Views.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.Views.Hierarchies;
using QuasaRia.UI.WPF.Views.Library;
using QuasaRia.UI.WPF.Views.Permissions;
using QuasaRia.UI.WPF.Views.Prompt;
using QuasaRia.UI.WPF.Views.ReportProperties;
using QuasaRia.UI.WPF.Views.ReportTitle;
using QuasaRia.UI.WPF.Views.RowsAndColumns;
using QuasaRia.UI.WPF.Views.Schema;
using QuasaRia.UI.WPF.Views.Selections;
using QuasaRia.UI.WPF.Views.Validation;
using QuasaRia.UI.WPF.Views.Variables;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.Logging;
using ColumnDefinition = QuasaRia.Core.Reports.Olap.Columns.ColumnDefinition;
using SelectionChangedEventArgs = QuasaRia.UI.WPF.Helpers.Selections.SelectionChangedEventArgs;
using ReportActiveHierarchyType = QuasaRia.Core.Reports.Olap.Plugins.HierarchiesPlugin.ReportActiveHierarchyType;
namespace QuasaRia.UI.WPF.Application.ViewModels;
/// <summary>
///     A <see cref="QuasaRiaViewModel" /> implementation for reports.
/// </summary>
public class ReportViewModel : QuasaRiaViewModel, IDockableViewModel, IDisposable, IDropTarget
{
    public const int NoSelectedCell = -1;
    /// <summary>
    /// Lock object for the run state. RunReport, CancelRunningReport, CanRunReport,
    /// CanCancelRunningReport and ReportFinished read or write reportInProgress, the cancellation
    /// token and the cancelled-by-user flag inside it, so a cancel request sees those three values
    /// as one consistent set. The redraw helpers set ReportInProgress outside this lock.
    /// </summary>
    private readonly object syncRoot = new();
    /// <summary>
    /// Resolved once from the IoC container when the instance is created. Every method logs through
    /// this one instance, including the per-run log line that RunReportAsync writes.
    /// </summary>
    private readonly ILogger<ReportViewModel> logger = IocContainer.Instance.Get<ILogger<ReportViewModel>>();
    /// <summary>
    /// True while a query runs and also while the grid redraws, because SetRedrawInProgress reuses
    /// it. CanRunReport returns its negation, so a command that checks it cannot start a second
    /// run, or a run during a redraw.
    /// </summary>
    private bool reportInProgress;
    /// <summary>
    /// Created fresh near the start of each RunReport and passed to the report runner.
    /// ReportFinished sets it back to null, and CancelRunningReport acts on it only while it is
    /// non-null and a run is in progress.
    /// </summary>
    private ThreadCancellationToken reportRunCancellationToken;
    /// <summary>
    /// Separates a user cancel from a timeout. Only CancelRunningReport sets it to true, and both
    /// RunReport and ReportFinished reset it. An OperationCanceledException that arrives while it
    /// is false is reported to the user as the query taking too long.
    /// </summary>
    private bool reportRunWasCancelledByUser;
    /// <summary>
    /// Backing field for LastQueryResult. After the constructor's ClearResults it holds either a
    /// real result or a blank one, because the property setter substitutes a blank result for null
    /// or for a result without data.
    /// </summary>
    private OlapQueryResult lastQueryResult;
    /// <summary>
    /// A new GUID string for each instance, returned unchanged by ContentId, so two view models for
    /// the same report still get distinct identifiers.
    /// </summary>
    private string contentId = Guid.NewGuid().ToString();
    /// <summary>
    /// Holds the "Report started at" text that RunReportAsync writes. ReportFinished sets it to
    /// null when the run ends, whatever the outcome.
    /// </summary>
    private string reportStartTime;
    private DataCellViewModel selectedCell;
    private OlapTuple selectedHeaderTuple;
    /// <summary>
    /// Summary text shown after a run or a cancellation. Any non-blank value makes
    /// ReportResultsVisibility return Visible, so this field is also the switch for the results
    /// area.
    /// </summary>
    private string reportStatistics;
    /// <summary>
    /// Read once in the constructor from the DataGridDeferredScrollingEnabled app setting, with
    /// false when the setting is absent. Nothing in this class changes it later.
    /// </summary>
    private bool deferredScrollingEnabled;
    /// <summary>
    /// Cached reference to Report.ColumnDefinitions, used by the column menu flags, the sort
    /// commands and the drop handler. VisibleColumnsChanged reloads it after column edits, and the
    /// sort commands also write sort orders into it directly.
    /// </summary>
    private IEnumerable<ColumnDefinition> columnDefinitions;
    private bool isBenchmark;
    /// <summary>
    /// Every drill-through menu item that LoadDrillThroughCollection built for the report.
    /// RefreshVisibleDrillThroughs filters this list into DrillThroughCollection for the selected
    /// cell, so the full list is rebuilt only when drill throughs are loaded or edited.
    /// </summary>
    private List<DrillThroughMenuItemViewModel> drillThroughsForReport = new();
    /// <summary>
    /// Copied from ApplicationInfo at construction. While it is true, many menu flags (hide,
    /// remove, pivot, sort, captions, calculated dimensions, adding filters) return false, which
    /// hides those entries.
    /// </summary>
    private bool isQuasaRiaReader;
    /// <summary>
    /// Dirty flag behind ReportChanged. Many edits set it to true. In this class only a successful
    /// Save sets it back to false.
    /// </summary>
    private bool reportChanged;
    private string reportStatus = string.Empty;
    private string summingMessage = string.Empty;
    /// <summary>
    /// Grid row model built from the current result's ResultsView. The LastQueryResult setter
    /// replaces it whenever a different result instance is assigned, and the zero-display setters
    /// write into its ZeroHandling directly.
    /// </summary>
    private ResultsViewModel gridResults;
    /// <summary>
    /// Remembered between openings of the hierarchies dialog. EditHierarchies passes this flag and
    /// showAllAddHierarchyNodeOptions into the dialog and reads both back after it closes with OK.
    /// </summary>
    private bool addToHierarchyExpanded = true;
    private bool showAllAddHierarchyNodeOptions;
    /// <summary>
    /// Passed to ManageSelectionsView and copied back from that dialog's view model in
    /// ChangeSelectionControls, so the calculated-dimension filter warning state carries over
    /// between openings.
    /// </summary>
    private bool warnedOnAddingFilterForCalculatedDimension;
    private MessagePanelViewModel messagePanelViewModel;
    /// <summary>
    /// Set at the end of Dispose so that a second call does nothing.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Backing field for FullFolderPath. ReportPathName treats null and empty alike and falls back
    /// to the Report Templates path, while the title path handler built in InjectReportPathHandler
    /// tests only for null.
    /// </summary>
    private string fullFolderPath;

/// <summary>
/// Assigned once in the constructor and never replaced. Every property and command reads and writes
/// this report and its plugins.
/// </summary>
public OlapReport Report { get; private set; }
    public Playlist Playlist { get; set; }
    public SelectionsViewModel SelectionsViewModel { get; private set; }
    public ReportTitleViewModel ReportTitleViewModel { get; set; }
    /// <summary>
    /// Read from the title view model on each access. RefreshReportTitle raises the change after it
    /// updates that view model.
    /// </summary>
    public string TextToDisplay
    {
        get => ReportTitleViewModel.TextToDisplay;
    }

/// <summary>
/// Passed with the result to ReportRunLog.CreateLogMessage in RunReportAsync when each run is
/// logged.
/// </summary>
public ReportType ReportType { get; set; }
    /// <summary>
    /// Raised by CloseReport, which the Close command calls. This class does not close the view
    /// itself.
    /// </summary>
    public event EventHandler CloseRequested;
    public string SummingMessage
    {
        get => summingMessage;
        set
        {
            if (value != summingMessage)
            {
                summingMessage = value;
                RaisePropertyChanged(() => SummingMessage);
            }
        }

}
public DataCellViewModel SelectedCell
    {
        get => selectedCell;
        set
        {
            if (value != selectedCell)
            {
                selectedCell = value;
                // The drill-through list is refreshed before any notification is raised, so
                // bindings to CanDrillThrough and the drill-through menu read a collection that is
                // already filtered for the new cell.
                RefreshVisibleDrillThroughs();
                RaisePropertyChanged(() => SelectedCell);
                RaisePropertyChanged(() => HasSelectedCell);
                RaisePropertyChanged(() => CanDrillThrough);
                RaisePropertyChanged(() => CanSubmitSelectedCell);
                RaisePropertyChanged(() => ShowDiagnosePlanningSubmissionCommand);
                RaisePropertyChanged(() => CanViewCalcErrors);
            }
        }

}
public bool HasSelectedCell => SelectedCell != null;
    /// <summary>
    /// Planning submission and diagnosis both need a selected cell whose type is Value. A cell of
    /// any other type fails this test even when a cell is selected.
    /// </summary>
    public bool HasSelectedValueCell
    {
        get => HasSelectedCell && SelectedCell.CellType == CellType.Value;
    }

public OlapTuple SelectedHeaderTuple
    {
        get => selectedHeaderTuple;
        set
        {
            if (selectedHeaderTuple != value)
            {
                // Every header-dependent flag below is a computed property, so the setter raises
                // each one explicitly after a change. A flag left out of this list would keep its
                // old value in the menu until something else raised it.
                selectedHeaderTuple = value;
                RaisePropertyChanged(() => SelectedHeaderTuple);
                RaisePropertyChanged(() => HasSelectedHeaderTuple);
                RaisePropertyChanged(() => CanHideCurrentColumn);
                RaisePropertyChanged(() => CanRemoveCurrentColumn);
                RaisePropertyChanged(() => HasHiddenColumns);
                RaisePropertyChanged(() => ColumnMenuVisible);
                RaisePropertyChanged(() => CanChangeCurrentColumnsMemberCaption);
                RaisePropertyChanged(() => SelectedColumnDisplaysCode);
                RaisePropertyChanged(() => SelectedColumnDisplaysCaption);
                RaisePropertyChanged(() => SelectedColumnDisplaysCodeAndCaption);
                RaisePropertyChanged(() => SelectedColumnIsLabelColumn);
                RaisePropertyChanged(() => SelectedColumnIsValueColumn);
                RaisePropertyChanged(() => CanRemoveAllColumnsButThis);
                RaisePropertyChanged(() => CanPivotDimensionAcross);
                RaisePropertyChanged(() => CanPivotDimensionDown);
                RaisePropertyChanged(() => CanEditCalculatedDimensionColumn);
                RaisePropertyChanged(() => CanViewCalcErrors);
                RaisePropertyChanged(() => CanAddDimensionToSelections);
                RefreshSortOrderProperties();
            }
        }

}
/// <summary>
/// Each of these three properties compares the selected column's stored member caption type with
/// one CaptionType value, so at most one of them can be true for a given header.
/// </summary>
public bool SelectedColumnDisplaysCode => CurrentColumnHasCaptionType(CaptionType.Code);
    public bool SelectedColumnDisplaysCaption => CurrentColumnHasCaptionType(CaptionType.Caption);
    public bool SelectedColumnDisplaysCodeAndCaption => CurrentColumnHasCaptionType(CaptionType.CodeAndCaption);
    public bool HasSelectedHeaderTuple => SelectedHeaderTuple != null;
    /// <summary>
    /// A blank ParentFolder means the report is not stored in a repository folder.
    /// ChangeReportPermissions does nothing in that case.
    /// </summary>
    public bool IsReportInRepository => !string.IsNullOrWhiteSpace(ParentFolder);
    public string ReportName
    {
        get => Report.Name;
        set
        {
            // Null or empty names are rejected by the guard before anything is written. A name
            // equal to the current one raises no change.
            value.RequiresNotNullOrEmpty("value");
            if (value != Report.Name)
            {
                Report.Name = value;
                RaisePropertyChanged(() => ReportName);
            }
        }

}
public string ShortCode
    {
        get => Report.ShortCode;
        set
        {
            if (Report.ShortCode != value)
            {
                Report.ShortCode = value;
            }
            // The change is raised even when the value is unchanged, so assigning the same short
            // code, as EditReportProperties does on every OK, still notifies bindings.
            RaisePropertyChanged(() => ShortCode);
        }

}
/// <summary>
/// Set to true only after a run that was not cancelled, and back to false by ClearResults.
/// RunReport discards old results at the start of a run only when this is true.
/// </summary>
public bool ReportHasBeenRun { get; private set; }
    public OlapQueryResult LastQueryResult
    {
        get => lastQueryResult;
        set
        {
            // Assignment is by reference. Setting the same instance again does not rebuild the
            // grid view model.
            if (!ReferenceEquals(lastQueryResult, value))
            {
                // The old grid model releases its rows before it is replaced. It is null on the
                // very first assignment, which comes from the constructor's ClearResults.
                gridResults?.Clear();
                // A null result, or one without data, becomes a blank result, so lastQueryResult
                // is never null after this setter runs. ResultsView, ColumnHeaders and Statistics
                // are read elsewhere without null checks.
                if (value is BlankOlapQueryResult)
                {
                    lastQueryResult = value;
                }
                else if (value == null || !value.HasResult)
                {
                    lastQueryResult = BlankOlapQueryResult.GenerateBlankResult(Report, true);
                }
                else
                {
                    lastQueryResult = value;
                }

                // The grid view model is rebuilt for every new result with the report's current
                // zero handling. ResetColumns then regenerates the columns from the new headers.
                gridResults = new ResultsViewModel(lastQueryResult.ResultsView, Report.Formatting.ZeroHandling);
                ResetColumns();
                RaisePropertyChanged(() => LastQueryResult);
                RaisePropertyChanged(() => ReportResultsVisibility);
                RaisePropertyChanged(() => GridResults);
                RaisePropertyChanged(() => EnableGridColumnVirtualization);
            }
        }

}
public ResultsViewModel GridResults => gridResults;
    /// <summary>
    /// Column virtualisation is turned on only when the result has more than 30 column headers. For
    /// example, 31 headers enable it and 30 do not.
    /// </summary>
    public bool EnableGridColumnVirtualization => this.lastQueryResult.ColumnHeaders.Count > 30;

/// <summary>
/// The results area is visible only when there is statistics text, which is set after a completed
/// run or a cancellation.
/// </summary>
public Visibility ReportResultsVisibility
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(ReportStatistics))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }
    public string ReportStatistics
    {
        get => reportStatistics;
        set
        {
            if (reportStatistics != value)
            {
                reportStatistics = value;
                RaisePropertyChanged(() => ReportStatistics);
                RaisePropertyChanged(() => ReportResultsVisibility);
            }
        }

}
public bool ReportInProgress
    {
        get => reportInProgress;
        set
        {
            if (reportInProgress != value)
            {
                reportInProgress = value;
                RaisePropertyChanged(() => ReportInProgress);
            }
        }

}
public bool ShowHierarchyParentFirst
    {
        get
        {
            // The getter looks for the first parent-child hierarchy that the plugin reports as
            // active. With no plugin, or with an active hierarchy of another kind, it returns
            // false.
            var parentFirst = false;
            var hierarchiesPlugin = Report.PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin != null)
            {
                var activeHierarchy = hierarchiesPlugin
                    .Hierarchies()
                    .OfType<ParentChildHierarchy>()
                    .FirstOrDefault(h => hierarchiesPlugin.IsActive(h));

                if (activeHierarchy != null)
                {
                    parentFirst = activeHierarchy.ParentFirst;
                }
            }

            return parentFirst;
        }
        // Only a parent-child active hierarchy can change. For any other active hierarchy the
        // setter does nothing and raises no change.
        set
        {
            using (new QuasaRiaWaitCursor())
            {
                // Get is used here, so the plugin is created if absent. The as-cast then gives
                // null for any active hierarchy that is not parent-child, and the setter stops
                // there without raising a change.
                var hierarchy = Report.PluginManager
                                   .Get<HierarchiesPlugin>()
                                   .ActiveHierarchy()
                               as ParentChildHierarchy;

                // Changing the parent-first order clears the results, because the row order of the
                // current result no longer matches.
                if (hierarchy != null && hierarchy.ParentFirst != value)
                {
                    hierarchy.ParentFirst = value;
                    RaisePropertyChanged(() => ShowHierarchyParentFirst);
                    ReportChanged = true;
                    ClearResults();
                    RedrawGrid();
                }
            }
        }

}
public bool ShowZerosInRowTotals
    {
        get => Report.Formatting.ShowZerosInTotals;
        set
        {
            using (new QuasaRiaWaitCursor())
            {
                if (ShowZerosInRowTotals != value)
                {
                    Report.Formatting.ShowZerosInTotals = value;
                    // The grid's own zero-handling copy is updated as well as the report
                    // formatting, because the grid view model holds its own ZeroHandling instance.
                    // A formatting-only redraw then shows the change without running the query
                    // again.
                    gridResults.ZeroHandling.ShowZerosInRowTotals = value;
                    RaisePropertyChanged(() => ShowZerosInRowTotals);
                    ReportChanged = true;
                    // A formatting-only redraw refreshes cell values in the grid model without
                    // rebuilding the columns or running the query. The redraw helpers show a
                    // "Redrawing" status and hold the in-progress flag while it runs.
                    RedrawGridWithMessage(true);
                }
            }
        }

}
public bool ShowZerosInColumnTotals
    {
        get => Report.Formatting.ShowZerosInColumnTotals;
        set
        {
            using (new QuasaRiaWaitCursor())
            {
                if (ShowZerosInColumnTotals != value)
                {
                    Report.Formatting.ShowZerosInColumnTotals = value;
                    // As with row totals, both the report formatting and the grid model's own
                    // ZeroHandling copy are updated, so the immediate redraw and the stored report
                    // setting agree.
                    gridResults.ZeroHandling.ShowZerosInColumnTotals = value;
                    RaisePropertyChanged(() => ShowZerosInColumnTotals);
                    ReportChanged = true;
                    RedrawGridWithMessage(true);
                }
            }
        }

}
public bool ShowZerosInDetailRows
    {
        get => Report.Formatting.ShowZerosInDetailRows;
        set
        {
            // Here the change test runs before the wait cursor is created, so an unchanged value
            // shows no cursor. The other two zero setters test inside the cursor block, with the
            // same result otherwise.
            if (ShowZerosInDetailRows != value)
            {
                using (new QuasaRiaWaitCursor())
                {
                    Report.Formatting.ShowZerosInDetailRows = value;
                    gridResults.ZeroHandling.ShowZerosInDetailRows = value;
                    RaisePropertyChanged(() => ShowZerosInDetailRows);
                    ReportChanged = true;
                    RedrawGridWithMessage(true);
                }
            }
        }

}
public int FrozenColumnCount
    {
        get => Report.Formatting.FrozenColumnCount;
        set
        {
            // The value is clamped to the range from 0 to the number of visible column
            // definitions. For example, with 5 visible columns, a request of 8 stores 5 and a
            // request of -2 stores 0.
            var allowedValue = Math.Max(0, value);
            var maxNonWhitespaceColumns = Report
                .ColumnDefinitions
                .Where(c => c.ColumnVisible)
                .Count();
            allowedValue = Math.Min(maxNonWhitespaceColumns, allowedValue);
            // The comparison uses the clamped value. For example, a request for 9 when 5 of 5
            // visible columns are already frozen clamps to 5, which equals the current count, so
            // nothing changes and the report is not marked dirty.
            if (FrozenColumnCount != allowedValue)
            {
                Report.Formatting.FrozenColumnCount = allowedValue;
                RaisePropertyChanged(() => FrozenColumnCount);
                ReportChanged = true;
            }
        }

}
public bool ShowReportTitle
    {
        get
        {
            // A missing title plugin reads as disabled. The setter below uses Get, which can
            // create the plugin when the title is first switched on.
            var reportTitlePlugin = Report.PluginManager.GetIfExists<ReportTitlePlugin>();
            return reportTitlePlugin != null && reportTitlePlugin.Enabled;
        }
        set
        {
            using (new QuasaRiaWaitCursor())
            {
                if (ShowReportTitle != value)
                {
                    var reportTitlePlugin = Report.PluginManager.Get<ReportTitlePlugin>();
                    reportTitlePlugin.Enabled = value;

                    RaisePropertyChanged(() => ShowReportTitle);
                    RaisePropertyChanged(() => ReportTitleViewModel);
                    ReportChanged = true;

                    // Enabling the title with empty title text only shows a hint. The title stays
                    // enabled.
                    if (ShowReportTitle && string.IsNullOrWhiteSpace(reportTitlePlugin.CurrentReportTitle))
                    {
                        const string warning =
                            "You have just enabled the report title but there isn't a report title to display.  Please use the Report Title feature to set a title.";

                        messagePanelViewModel.SetInfo(
                            warning,
                            closeAutomatically: true);
                    }
                }
            }
        }

}
/// <summary>
/// The column menu shows when any of its three entries applies. In reader mode each of those flags
/// is false, so the whole menu is hidden.
/// </summary>
public bool ColumnMenuVisible => CanRemoveCurrentColumn || CanHideCurrentColumn || HasHiddenColumns;
    public bool HasHiddenColumns => !isQuasaRiaReader && HiddenColumns.Any();
    /// <summary>
    /// Filters the cached definitions lazily, so the result reflects the cache at the time it is
    /// enumerated. VisibleColumnsChanged raises this property after reloading the cache.
    /// </summary>
    public IEnumerable<ColumnDefinition> HiddenColumns => columnDefinitions.Where(c => c.Hidden).AsEnumerable();
    public bool DeferredScrollingEnabled => deferredScrollingEnabled;
    // Drill through information

public ObservableCollection<DrillThroughMenuItemViewModel> DrillThroughCollection { get; } = new();
    /// <summary>
    /// True whenever RefreshVisibleDrillThroughs left at least one item for the selected cell.
    /// CanDrillThrough uses the same test.
    /// </summary>
    public bool DrillThroughEnabled => DrillThroughCollection.Any();
    /// <summary>
    /// Filled by RebuildSelectionsInUseList with one entry for each non-empty selection, in the
    /// report's selection order.
    /// </summary>
    public ObservableCollection<SelectionViewModel> SelectionsWithValues { get; } =
        new();

/// <summary>
/// Cleared and refilled by ResetColumns with one grid column for each column header of the current
/// result.
/// </summary>
public ObservableCollection<DataGridColumn> ColumnCollection { get; } = new();
    public string ReportStatus
    {
        get => reportStatus;
        private set
        {
            if (reportStatus != value)
            {
                reportStatus = value;
                RaisePropertyChanged(() => ReportStatus);
            }
        }

}
public string ParentFolder { get; set; }
    public string FullFolderPath
    {
        get => fullFolderPath;
        set
        {
            if (fullFolderPath != value)
            {
                fullFolderPath = value;
                RaisePropertyChanged(() => FullFolderPath);
                RaisePropertyChanged(() => ToolTip);
                RefreshReportTitle();
            }
        }

}
public string ReportPathName
    {
        get
        {
            // For example, with FullFolderPath Finance\Monthly and the name Sales the result is
            // \Finance\Monthly\Sales. With no folder path it is \Report Templates\Sales.
            if (!string.IsNullOrEmpty(FullFolderPath))
            {
                return $@"\{FullFolderPath}\{ReportName}";
            }

            return $@"\Report Templates\{ReportName}";
        }
    }

    public string ToolTip
    {
        get
        {
            var result = new StringBuilder();
            // The folder prefix is added only when ParentFolder is set, but its text comes from
            // FullFolderPath. For example, with ParentFolder set and FullFolderPath Finance, a
            // report named Sales gives Finance\Sales. Without a ParentFolder the tooltip is just
            // Sales.
            if (!string.IsNullOrWhiteSpace(ParentFolder))
            {
                result.Append(FullFolderPath);
                result.Append(@"\");
            }

            result.Append(Report.Name);
            return result.ToString();
        }
    }

    // Report status information

public string ReportStartTime
    {
        get => reportStartTime;
        set
        {
            if (reportStartTime != value)
            {
                reportStartTime = value;
                RaisePropertyChanged(() => ReportStartTime);
            }
        }

}
public bool ReportChanged
    {
        get => reportChanged;
        set
        {
            // The change is raised on every assignment, even when the value is already the same,
            // so repeated edits keep notifying bindings.
            reportChanged = value;
            RaisePropertyChanged(() => ReportChanged);
        }

}
/// <summary>
/// Both icon properties are set once in the constructor. IconImage wraps the same image source in
/// an Image element.
/// </summary>
public ImageSource IconSource { get; private set; }
    public Image IconImage { get; private set; }
    public GridPropertiesViewModel GridProperties { get; private set; }
    public string ContentId => contentId;
    /// <summary>
    /// Hiding also needs a selected column that is not a whitespace column. CanHideColumn refuses
    /// benchmark reports.
    /// </summary>
    public bool CanHideCurrentColumn => !isQuasaRiaReader && CanHideColumn() && !SelectedColumnIsWhitespaceColumn;
    public bool CanRemoveCurrentColumn => !isQuasaRiaReader && CanRemoveColumn();
    public bool CanDrillThrough => DrillThroughCollection.Any();
    public ReportDesignViewModel ReportDesignViewModel { get; }
    public MessagePanelViewModel MessagePanelViewModel => messagePanelViewModel;
    /// <summary>
    /// Depth levels exist only after CalculateHierarchyDepth has run for a completed result, so
    /// this is false before the first run.
    /// </summary>
    public bool CanExpandCollapseRows => ExpandCollapseDepths.Any();
    public bool IsBenchmark
    {
        get => isBenchmark;
        set
        {
            if (value != isBenchmark)
            {
                isBenchmark = value;
                RaisePropertyChanged(() => IsBenchmark);
            }
        }

}
public bool HideRowsWithoutValues
    {
        get
        {
            // If there is no settings plugin or no stored setting, a default-constructed setting
            // supplies the value.
            return (Report.PluginManager.GetIfExists<ReportSettingsPlugin>()
                        ?.Get<HideRowsWithoutDataSetting>() ?? new HideRowsWithoutDataSetting()).HideRowsWithoutValues;
        }
        set
        {
            if (HideRowsWithoutValues != value)
            {
                // The setting is written through Get, which may create the plugin, and results are
                // cleared because row filtering happens in the query.
                Report.PluginManager
                    .Get<ReportSettingsPlugin>()
                    .Add(new HideRowsWithoutDataSetting() { HideRowsWithoutValues = value });

                ClearResults();
                ReportChanged = true;
            }
        }

}
public bool HideColumnsWithoutValues
    {
        get
        {
            return (Report.PluginManager.GetIfExists<ReportSettingsPlugin>()
                        ?.Get<HideColumnsWithoutDataSetting>() ?? new HideColumnsWithoutDataSetting()).HideColumnsWithoutData;
        }
        set
        {
            if (HideColumnsWithoutValues != value)
            {
                Report.PluginManager
                    .Get<ReportSettingsPlugin>()
                    .Add(new HideColumnsWithoutDataSetting() { HideColumnsWithoutData = value });

                ClearResults();
                ReportChanged = true;
            }
        }

}
public bool CanChangeCurrentColumnsMemberCaption
    {
        get
        {
            if (!isQuasaRiaReader)
            {
                var selectedHeaderTuple = SelectedHeaderTuple;
                if (selectedHeaderTuple == null)
                {
                    return false;
                }

                // True when any element of the header tuple implements IDimensionHasCodeAndCaption
                // and reports that it has captions to choose between.
                return selectedHeaderTuple.OfType<IDimensionHasCodeAndCaption>().Any(d => d.HasCaptions);
            }

            return false;
        }
    }

    public ObservableCollection<HierarchyDepth> ExpandCollapseDepths { get; } =
        new();
    public bool ShowHeaderContextMenu
    {
        // Readers see the header menu only when expand/collapse levels exist. Other users always
        // see it.
        get => !isQuasaRiaReader || CanExpandCollapseRows;
    }
    /// <summary>
    /// Both flags are set from outside this class. CanSaveReport and CanChangeReportPermissions
    /// simply return them.
    /// </summary>
    public bool CanModify { get; set; }
    public bool CanChangePermissions { get; set; }
    #region Show column totals of percentages

public bool RemovePercentageOfPercentageValues
    {
        get => Report.Formatting.RemovePercentageOnPercentageValues;
        set
        {
            if (RemovePercentageOfPercentageValues != value)
            {
                Report.Formatting.RemovePercentageOnPercentageValues = value;
                ReportChanged = true;
                // Results are cleared, so the grid shows a blank result until the next run applies
                // the new setting.
                ClearResults();
                RaisePropertyChanged(() => RemovePercentageOfPercentageValues);
            }
        }

}
#endregion
#region Hierarchy Options
public IEnumerable<ReportActiveHierarchyType> AvailableActiveHierarchyTypes
    {
        get
        {
            // The "None" option is always offered. "Totals" is offered only when a
            // hierarchies plugin exists, and a specific hierarchy only when that plugin has
            // hierarchies.
            var result = new List<ReportActiveHierarchyType>() { ReportActiveHierarchyType.None };
            var hierarchiesPlugin = Report.PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin != null)
            {
                result.Add(ReportActiveHierarchyType.Subtotals);

                if (hierarchiesPlugin.HasHierarchies)
                {
                    result.Add(ReportActiveHierarchyType.Hierarchy);
                }
            }

            return result.AsEnumerable();
        }
    }

    public ReportActiveHierarchyType ActiveHierarchyType
    {
        get
        {
            var hierarchiesPlugin = Report.PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin == null)
            {
                return ReportActiveHierarchyType.None;
            }

            return hierarchiesPlugin.ActiveHierarchyType;
        }
        set
        {
            if (ActiveHierarchyType != value)
            {
                var hierarchiesPlugin = Report.PluginManager.GetIfExists<HierarchiesPlugin>();
                // The plugin is created only when a value other than "None" is chosen.
                // If the plugin is absent and "None" is chosen, nothing is written.
                if (hierarchiesPlugin == null && value != ReportActiveHierarchyType.None)
                {
                    hierarchiesPlugin = Report.PluginManager.Get<HierarchiesPlugin>();
                }

                if (hierarchiesPlugin != null)
                {
                    hierarchiesPlugin.ActiveHierarchyType = value;
                    // OnDownAxisAggregationChanged raises AvailableActiveHierarchyTypes and
                    // ActiveHierarchyType and clears the results, so the menus and the grid follow
                    // the new aggregation.
                    OnDownAxisAggregationChanged();
                }
            }
        }

}
#endregion
#region Rows and Columns
public IEnumerable<DimensionViewModel> AcrossDimensions
    {
        get
        {
            // A new DimensionViewModel is created for each across dimension on every read, so each
            // time the property is raised, bindings get fresh wrappers.
            return Report
                .AcrossAxis
                .Dimensions
                .Select(d => DimensionViewModel.Create(d));
        }
    }
    #endregion

/// <summary>
/// Pivoting across needs a label column that is not whitespace. Pivoting down needs a value column.
/// Both are off in reader mode.
/// </summary>
public bool CanPivotDimensionAcross => !isQuasaRiaReader && SelectedColumnIsLabelColumn && !SelectedColumnIsWhitespaceColumn;
    public bool CanPivotDimensionDown => !isQuasaRiaReader && SelectedColumnIsValueColumn;
    public bool SelectedColumnIsLabelColumn
    {
        get
        {
            bool result = false;
            if (HasSelectedHeaderTuple)
            {
                // default(ColumnType) counts as a label column, so column definitions whose type
                // was never set behave like labels.
                var labelColumnTypes = new[]
                {
                    ColumnType.AttributeDimension,
                    default(ColumnType),
                    ColumnType.MeasuresDimension
                };

                // The column is found by tuple equality with the selected header. If no definition
                // matches, the type is null and the result is false.
                var selectedColumnType = columnDefinitions
                                         .FirstOrDefault(c => c.Tuple == SelectedHeaderTuple)?.ColumnType;

                result = labelColumnTypes.Any(c => c == selectedColumnType);
            }

            return result;
        }
    }

    public bool SelectedColumnIsWhitespaceColumn
    {
        get
        {
            if (HasSelectedHeaderTuple)
            {
                // True when any element of the selected header tuple is a WhitespaceDimension.
                return SelectedHeaderTuple.OfType<WhitespaceDimension>().Any();
            }

            return false;
        }
    }

    public bool SelectedColumnIsValueColumn
    {
        get
        {
            if (HasSelectedHeaderTuple)
            {
                // Unlike the label test, this one needs a matching definition. A header with no
                // matching definition is neither a value column nor a label column.
                var column = columnDefinitions.FirstOrDefault(c => c.Tuple == SelectedHeaderTuple);
                if (column == null)
                {
                    return false;
                }

                return column.ColumnType == ColumnType.Value;
            }

            return false;
        }
    }
    #region Sorting
public bool DisplaySortingContextMenu
    {
        get
        {
            var result = !isQuasaRiaReader;
            if (result)
            {
                result = SelectedColumnIsLabelColumn && !SelectedColumnIsWhitespaceColumn;
                if (!result)
                {
                    // Even when the selected column cannot be sorted, the sort menu is still shown
                    // while any column has a sort, so the sorts can be cleared.
                    if (columnDefinitions.Any(c => c.SortOrder != SortOrder.Unspecified))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }
    }

    public bool CanRemoveAllColumnsButThis => !isQuasaRiaReader && SelectedColumnIsLabelColumn && !SelectedColumnIsWhitespaceColumn;
    public bool CurrentColumnSortedAscending
    {
        get
        {
            // All three sort-state properties return false when no header is selected or no
            // definition matches it, so no sort option shows as checked in that case.
            var column = GetCurrentColumnDefinition();
            if (column == null)
            {
                return false;
            }

            return column.SortOrder == SortOrder.Ascending;
        }
    }

    public bool CurrentColumnSortedDescending
    {
        get
        {
            var column = GetCurrentColumnDefinition();
            if (column == null)
            {
                return false;
            }

            return column.SortOrder == SortOrder.Descending;
        }
    }

    public bool CurrentColumnNotSorted
    {
        get
        {
            var column = GetCurrentColumnDefinition();
            if (column == null)
            {
                return false;
            }

            return column.SortOrder == SortOrder.Unspecified;
        }
    }

    public bool AnyColumnsHaveSorting
    {
        get
        {
            if (!isQuasaRiaReader)
            {
                return columnDefinitions.Any(c => c.SortOrder != SortOrder.Unspecified);
            }

            return false;
        }
    }

    public bool DisplaySortContextMenuSeparator
    {
        get
        {
            if (!isQuasaRiaReader)
            {
                if (AnyColumnsHaveSorting || SelectedColumnIsLabelColumn)
                {
                    return !SelectedColumnIsWhitespaceColumn;
                }
            }

            return false;
        }
    }

    public bool DisplayPivotContextMenuSeparator => !isQuasaRiaReader && !SelectedColumnIsWhitespaceColumn;
    #endregion
public bool IsCalculatedDimensionColumn
    {
        get
        {
            // SelectedColumnIsLabelColumn is checked first. It returns false when there is no
            // header tuple, so SelectedHeaderTuple is not dereferenced while it is null.
            return SelectedColumnIsLabelColumn &&
                   SelectedHeaderTuple.Elements.OfType<CalculatedDimension>().Any();
        }
    }

    public bool CanEditCalculatedDimensionColumn => !isQuasaRiaReader && IsCalculatedDimensionColumn;
    /// <summary>
    /// Enabled for a selected cell that holds an error value, outside reader mode.
    /// </summary>
    public bool CanViewCalcErrors => !isQuasaRiaReader && HasSelectedCell && SelectedCell.IsErrorValue;
    public bool CanAddDimensionToSelections => !isQuasaRiaReader && SelectedColumnIsLabelColumn && !SelectedColumnIsWhitespaceColumn;
#region Planning
/// <summary>
/// Set from outside this class. Together with the report's planning plugin it decides whether the
/// planning commands appear.
/// </summary>
public bool IsPlanningConfigured { get; set; }
    public bool IsPlanningEnabledInReport
    {
        get
        {
            var planningPlugin = Report.PluginManager.GetIfExists<PlanningPlugin>();
            if (planningPlugin != null)
            {
                return planningPlugin.IsEnabled;
            }

            return false;
        }
        set
        {
            if (IsPlanningEnabledInReport != value)
            {
                // Switching planning changes the scenario dimension, so the dimension-dependent UI
                // is rebuilt and the results are cleared.
                Report.PluginManager.Get<PlanningPlugin>().IsEnabled = value;
                ReportChanged = true;

                // The scenario dimension is updated right after the flag changes, before
                // UpdateUIOnDimensionsChange rebuilds the UI from the report's dimensions.
                Report.UpdateScenarioDimension();

                RaisePropertyChanged("IsPlanningEnabledInReport");
                RaisePropertyChanged("ShowDiagnosePlanningSubmissionCommand");
                RaisePropertyChanged("ShowSubmitPlanningValueCommand");
                RaisePropertyChanged("CanSubmitSelectedCell");

                UpdateUIOnDimensionsChange();
            }
        }

}

/// <summary>
/// The diagnose command appears only where submission would be offered but the selected cell cannot
/// be submitted, and never in reader mode.
/// </summary>
public bool ShowSubmitPlanningValueCommand => HasSelectedValueCell && IsPlanningConfigured && IsPlanningEnabledInReport;
    public bool ShowDiagnosePlanningSubmissionCommand => !isQuasaRiaReader && HasSelectedValueCell && IsPlanningConfigured && IsPlanningEnabledInReport && !CanSubmitSelectedCell;
    public bool CanSubmitSelectedCell
    {
        get
        {
            if (HasSelectedValueCell)
            {
                // A value cell can be submitted only if the last result lists its tuple among the
                // planning cells.
                return LastQueryResult?.PlanningCells.ContainsKey(SelectedCell.Tuple) ?? false;
            }
            return false;
        }
    }

    public bool AnyPlanningInputCells
    {
        get
        {
            // Reads the planning cells of the current result. A null result counts as having none.
            return LastQueryResult?.PlanningCells.Any() ?? false;
        }
    }
    #endregion
#region Commands
/// <summary>
/// Each command is built in the constructor with a display name, a claim, an action and, for most
/// commands, a CanExecute predicate over the flags above.
/// </summary>
public RelayCommand HideColumnCommand { get; private set; }
    public RelayCommand UnhideColumnCommand { get; private set; }
    public RelayCommand RemoveColumnCommand { get; private set; }
    public RelayCommand RemoveAllColumnsButThisCommand { get; private set; }
    public RelayCommand CancelRunningReportCommand { get; private set; }
    public RelayCommand ExpandCollapseCommand { get; private set; }
    public RelayCommand ExpandAllRowsCommand { get; private set; }
    public RelayCommand CollapseAllRowsCommand { get; private set; }
    public RelayCommand ExpandToDepthCommand { get; private set; }
    public RelayCommand SubmitPlanningValueCommand { get; private set; }
    public RelayCommand DiagnosePlanningSubmissionCommand { get; private set; }
    public RelayCommand CopyCurrentCellContentsCommand { get; private set; }
    public RelayCommand DrillThroughCommand { get; private set; }
    public RelayCommand CloseReportCommand { get; private set; }
    public RelayCommand ChangeCurrentColumnsMemberCaptionCommand { get; private set; }
    public RelayCommand AddWhitespaceColumnCommand { get; private set; }
    public RelayCommand SortCurrentColumnAscendingCommand { get; private set; }
    public RelayCommand SortCurrentColumnDescendingCommand { get; private set; }
    public RelayCommand ClearCurrentColumnSortCommand { get; private set; }
    public RelayCommand ClearAllSortingCommand { get; private set; }
    public RelayCommand RemoveAcrossDimensionCommand { get; private set; }
    public RelayCommand EditCalculatedDimensionCommand { get; private set; }
    public RelayCommand ViewColumnDetailsCommand { get; private set; }
    public RelayCommand PivotDimensionAcrossCommand { get; private set; }
    public RelayCommand PivotDimensionDownCommand { get; private set; }
    public RelayCommand ViewCalcErrorsCommand { get; private set; }
    public RelayCommand AddDimensionToSelectionsCommand { get; private set; }

    #endregion

public ReportViewModel(
        OlapReport report,
        ObservableCollection<ReportViewModel> allOpenReports,
        bool isReader)
    {
        // Null arguments are rejected before anything is built.
        report.RequiresNotNull("report");
        allOpenReports.RequiresNotNull("allOpenReports");
        Report = report;
        // The reader flag comes from the application info. The isReader parameter is used only for
        // the design panel further down.
        isQuasaRiaReader = ApplicationInfo.Instance.IsReader;
        // The message panel receives the report reference here. Dispose sets it back to null.
        messagePanelViewModel = new MessagePanelViewModel
        {
            Report = report
        };
        // The first callback marks a redraw as in progress. The second redraws formatting only and
        // then clears the redraw state.
        GridProperties = new GridPropertiesViewModel(
            Report.Formatting,
            () =>
            {
                SetRedrawInProgress();
            },
            () =>
            {
                RedrawGrid(formattingOnly: true);
                SetRedrawDone();
            });

        // Any grid property change marks the report changed. Dispose removes this handler.
        GridProperties.PropertyChanged += OnGridPropertyChanged;
        // Initial cache of the column definitions. VisibleColumnsChanged refreshes it after column
        // edits.
        columnDefinitions = Report.ColumnDefinitions;
        deferredScrollingEnabled =
            IocContainer.Instance.Get<IAppSettings>().Get<bool>("DataGridDeferredScrollingEnabled", false);
        // AddSelectionToColumns places a filter's dimension after the last row dimension. For
        // example, with the last down ordinal at 3, the dimension goes in at 4.
        SelectionsViewModel = new SelectionsViewModel(report, false, true)
        {
            CanModifySelectionOrder = !isQuasaRiaReader,
            MemberFilter = MemberFilters.ReportSelectionsMemberFilter,
            AddSelectionToColumns = dim => AddDownDimension(
                dim,
                Report.OrdinalOfLastDownDimension() + 1),
            ShowConnectionSelectionWarning = true,
            ShowRemoveSelectionButton = false
        };
        // A named method is subscribed here, so Dispose can remove the same handler.
        SelectionsViewModel.SelectionChanged += OnReportSelectionChanged;
        // This handler is an anonymous lambda. A removal failure is shown in the message panel
        // instead of being thrown.
        SelectionsViewModel.SelectionRemoved += (sender, args) =>
        {
            try
            {
                report.Selections.RemoveSelection(args.Selection);
            }
            catch (Exception e)
            {
                MessagePanelViewModel.SetError([e]);
            }
        };
        // Whenever the user reorders filters, the report's order is rebuilt from the view's
        // current selection order.
        SelectionsViewModel.SelectionsReordered += (sender, args) =>
        {
            report.Selections.UpdateSelectionOrder(
                SelectionsViewModel.Selections.Select(s => s.Selection));
        };
        // Fills the filter bar from the report's selections in their stored order.
        SelectionsViewModel.SetSelections(
            Report.Selections.SelectionsInOrder());

        // Edit Variables from the filter bar opens the variables dialog outside design mode.
        SelectionsViewModel.EditVariablesCommand = new RelayCommand(
            "Edit Variables",
            new VariableClaimTypes().EditVariables,
            p => EditVariables(false));

        SelectionsViewModel.IsLandscape = true;
        SelectionsViewModel.SelectorWidth = SelectionsViewModel.DefaultSelectorWidth;

        ReportTitleViewModel = new ReportTitleViewModel();
        ReportTitleViewModel.SetReport(report);
        ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
        string editVariables = new VariableClaimTypes().EditVariables;
        // The permission check uses the same edit-variables claim as the command, so the button
        // state and the command agree.
        SelectionsViewModel.CanEditVariables = securityInfo.IsPermitted(editVariables);
        // Sets HasRuntimeEditableVariables on the filter bar from the variables plugin. The flag
        // is false when that plugin is absent.
        CheckHasRuntimeEditableVariables();
        // The constructor starts the report with a blank result. That keeps LastQueryResult and
        // gridResults non-null before the first run.
        ClearResults();
        // The design panel's Enabled and Visible flags are set near the end of the constructor,
        // after the commands exist.
        ReportDesignViewModel = new ReportDesignViewModel();
        ReportDesignViewModel.SetReport(report);


        // The icon is loaded from an application resource by pack URI. The as-cast gives null if
        // the converter returns something other than an ImageSource.
        IconSource =
            new ImageSourceConverter().ConvertFromInvariantString(
                "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/Files/file-o.ico") as ImageSource;

        IconImage = new Image { Source = IconSource };

        // Commands built with this claim are not restricted by a specific permission. Their
        // availability depends only on the CanExecute predicates.
        var unsecured = new QuasaRia.Core.Security.ClaimTypes.ClaimTypes().Unsecured;

        var claimTypes = new ColumnClaimTypes();
        // The first column commands carry claims from ColumnClaimTypes. Most later commands use
        // the unsecured claim.
        RemoveColumnCommand = new RelayCommand(
            "Remove Column",
            claimTypes.RemoveColumn,
            p => RemoveColumn(),
            p => CanRemoveColumn());

        RemoveAllColumnsButThisCommand = new RelayCommand(
            "Remove All Columns But Thus",
            claimTypes.RemoveColumn,
            p => RemoveAllColumnsButThis(),
            p => CanRemoveAllColumnsButThis);

        HideColumnCommand = new RelayCommand(
            "Hide Column",
            claimTypes.HideColumn,
            p => HideColumn(),
            p => CanHideColumn());

        UnhideColumnCommand = new RelayCommand(
            "Unhide Column",
            claimTypes.UnhideColumn,
            p => UnhideColumn(p),
            p => HasHiddenColumns);

        // This command uses the Unsecured claim of the column claim set, so cancelling is gated
        // only by whether a run is in progress.
        CancelRunningReportCommand = new RelayCommand(
            "Cancel Running Report",
            claimTypes.Unsecured,
            p => CancelRunningReport(),
            p => CanCancelRunningReport());

        // No CanExecute predicate is given. ExpandCollapseHierarchyRows itself ignores a null
        // parameter and cells that are not expand/collapse cells.
        ExpandCollapseCommand = new RelayCommand(
            "Expand/Collapse Hierarchy Rows",
            unsecured,
            p => ExpandCollapseHierarchyRows(p));

        // int.MaxValue as the depth expands every level. ExpandCollapseToDepth subtracts 1 and
        // marks every cell with a lower depth as expanded.
        ExpandAllRowsCommand = new RelayCommand(
            "Expand All Rows",
            unsecured,
            p => ExpandCollapseToDepth(new HierarchyDepth(int.MaxValue)),
            p => CanExpandCollapseRows);

        // Depth 1 becomes 0 after the subtraction in ExpandCollapseToDepth. No cell has a depth
        // below 0, so every row collapses.
        CollapseAllRowsCommand = new RelayCommand(
            "Collapse All Rows",
            unsecured,
            p => ExpandCollapseToDepth(new HierarchyDepth(1)),
            p => CanExpandCollapseRows);

        ExpandToDepthCommand = new RelayCommand(
            "Expand/Collapse Rows to Depth",
            unsecured,
            p => ExpandCollapseToDepth(p),
            p => CanExpandCollapseRows);

        // Submit and diagnose have complementary predicates, so for any selected cell one of them
        // is executable and the other is not.
        SubmitPlanningValueCommand = new RelayCommand(
            "Submit Planning Value",
            unsecured,
            p => SubmitPlanningValue(),
            p => CanSubmitSelectedCell);

        DiagnosePlanningSubmissionCommand = new RelayCommand(
            "Why Can't I Submit?",
            unsecured,
            p => DiagnosePlanningSubmission(),
            p => !CanSubmitSelectedCell);

        CopyCurrentCellContentsCommand = new RelayCommand(
            "Copy",
            unsecured,
            p => CopyCurrentCellContentsToClipboard(),
            p => HasSelectedCell);

        ChangeCurrentColumnsMemberCaptionCommand = new RelayCommand(
            "Change Member Caption",
            unsecured,
            p => ChangeCurrentColumnsMemberCaption(p),
            p => CanChangeCurrentColumnsMemberCaption);

        CloseReportCommand = new RelayCommand(
            "Close",
            unsecured,
            p => CloseReport());

        // Both this command and View Column Details need a column definition that matches the
        // selected header.
        AddWhitespaceColumnCommand = new RelayCommand(
            "Add Whitespace Column",
            unsecured,
            p => AddWhitespaceColumn(),
            p => GetCurrentColumnDefinition() != null);

        // Moving a row dimension across needs at least two down dimensions, so at least one stays
        // on the rows.
        PivotDimensionAcrossCommand = new RelayCommand(
            "Pivot Dimension Across",
            unsecured,
            p => PivotDimensionAcross(),
            p => HasSelectedHeaderTuple && Report.DownAxis.Dimensions.Count > 1);

        // Likewise, at least two across dimensions are needed before one can move down.
        PivotDimensionDownCommand = new RelayCommand(
            "Pivot Dimension Down",
            unsecured,
            p => PivotDimensionDown(p),
            p => HasSelectedHeaderTuple && Report.AcrossAxis.Dimensions.Count > 1);

        // The three single-column sort commands need a label column. Clearing all sorts has no
        // predicate.
        SortCurrentColumnAscendingCommand = new RelayCommand(
            "Sort Current Column Ascending",
            unsecured,
            p => SortCurrentColumn(SortOrder.Ascending),
            p => SelectedColumnIsLabelColumn);

        SortCurrentColumnDescendingCommand = new RelayCommand(
            "Sort Current Column Descending",
            unsecured,
            p => SortCurrentColumn(SortOrder.Descending),
            p => SelectedColumnIsLabelColumn);

        ClearCurrentColumnSortCommand = new RelayCommand(
            "Clear Current Column Sort",
            unsecured,
            p => SortCurrentColumn(SortOrder.Unspecified),
            p => SelectedColumnIsLabelColumn);

        ClearAllSortingCommand = new RelayCommand(
            "Clear All Column Sorting",
            unsecured,
            p => ClearAllColumnSorts());

        // Removing an across item needs a value column and at least two across dimensions, so one
        // always remains.
        RemoveAcrossDimensionCommand = new RelayCommand(
            "Remove Across Item",
            unsecured,
            p => RemoveAcrossDimension(p),
            p => SelectedColumnIsValueColumn && Report.AcrossAxis.Dimensions.Count > 1);

        EditCalculatedDimensionCommand = new RelayCommand(
            "Edit Calculated Dimension",
            unsecured,
            p => EditCalculatedDimension(),
            p => CanEditCalculatedDimensionColumn);

        ViewColumnDetailsCommand = new RelayCommand(
            "View Column Details",
            unsecured,
            p => ViewColumnDetails(),
            p => GetCurrentColumnDefinition() != null);

        ViewCalcErrorsCommand = new RelayCommand(
            "View All Errors",
            unsecured,
            p => ViewCalcErrors(),
            p => CanViewCalcErrors);

        AddDimensionToSelectionsCommand = new RelayCommand(
            "Add Dimension to Filters",
            unsecured,
            p => AddDimensionToSelections(),
            p => CanAddDimensionToSelections);

        // Selections in use and drill throughs are loaded only after the message panel and
        // commands exist. Drill-through loading reports failures to the panel.
        RebuildSelectionsInUseList();
        LoadDrillThroughCollection();
        // A true isReader argument disables the design panel and keeps it hidden. Otherwise
        // visibility follows the field explorer settings and the cube's open-on-report flag.
        ReportDesignViewModel.Enabled = !isReader;
        // GetCube is called for the report's cube, and its settings decide whether the field
        // explorer opens and whether a deprecation notice appears.
        Cube cube = report.Schema.GetCube(report.CubeUniqueName);
        ReportDesignViewModel.Visible = !isReader &&
                                        Report.FieldExplorerSettings.DisplayFieldExplorer(
                                            cube.DisplayFieldExplorerOnReportOpen);

        if (!string.IsNullOrWhiteSpace(cube.ObsoleteMessage))
        {
            MessagePanelViewModel.SetInfo(cube.ObsoleteMessage, true);
        }
    }
    /// <summary>
    /// A new run is allowed only when no run or redraw holds the in-progress flag.
    /// </summary>
    public bool CanRunReport()
    {
        lock (syncRoot)
        {
            return !reportInProgress;
        }
    }

        /// <summary>
        /// Saving is allowed exactly when CanModify has been set to true.
        /// </summary>
        public bool CanSaveReport()
    {
        return CanModify;
    }

        public bool CanCancelRunningReport()
    {
        // Reads the flag under syncRoot, like CanRunReport, so both see the same run state.
        lock (syncRoot)
        {
            return this.reportInProgress;
        }
    }

        public void CancelRunningReport()
    {
        lock (syncRoot)
        {
            // The token is null outside a run, so cancelling while idle does nothing to the query.
            // The statistics text is still set to "cancelled" below.
            if (this.reportInProgress && this.reportRunCancellationToken != null)
            {
                this.reportRunWasCancelledByUser = true;
                this.reportRunCancellationToken.Cancel();
            }
        }

        // Setting this text also makes ReportResultsVisibility return Visible.
        this.ReportStatistics = Report.Name + " cancelled.";
        this.logger.LogDebug("Report cancelled: {ReportName}", this.Report.Name);
    }

        /// <summary>
        /// Entry point for a report run. It is async void, so callers cannot await it; every
        /// failure is caught below, and the finally block always resets the run state through
        /// ReportFinished.
        /// </summary>
        public async void RunReport()
    {
        // The stopwatch covers the whole run, including display. Its total is appended as a
        // statistic only on the path where the query ran.
        Stopwatch watch = new Stopwatch();
        watch.Start();

        try
        {
            // The in-progress flag, the cancelled-by-user flag and a fresh cancellation token are
            // set together under syncRoot. CancelRunningReport then sees either no run or a run
            // with a token it can cancel.
            lock (this.syncRoot)
            {
                this.ReportInProgress = true;
                this.reportRunWasCancelledByUser = false;
                this.reportRunCancellationToken = new ThreadCancellationToken();
            }

            // Status updates run synchronously through the current dispatcher. The runner reports
            // further progress through the same method.
            this.UpdateReportStatus("Report In Progress");
            // Pending selection edits are committed before the dimension security check and the
            // query, so the run uses the filters currently shown.
            this.SelectionsViewModel.CommitChangedSelections();

            // If dimension security is not configured, the run stops with a warning that lists
            // each validation message. The finally block still clears the in-progress state.
            if (!this.Report.DimensionSecurity.DimensionSecurityConfigured)
            {
                string message =
                    $"The report cannot be run due to issues with Dimension Security.  Issues: {Environment.NewLine}{Environment.NewLine}";
                message += this.Report.DimensionSecurity.ValidationMessages
                    .Select(m => m.ToString())
                    .JoinNonNullOrWhitespace(Environment.NewLine);

                // Returning here skips the Clear call below, so the warning stays visible. The
                // finally block still resets the run state.
                this.MessagePanelViewModel.SetWarning(message);
                return;
            }

            // Results from an earlier run are discarded only if a run has completed. On a fresh
            // report the blank result set in the constructor is kept.
            if (this.ReportHasBeenRun)
            {
                this.ClearResults();
            }

            // The panel is cleared after the security check, so messages from earlier actions do
            // not remain beside the new run's outcome.
            this.MessagePanelViewModel.Clear();
            // A report with no row dimensions is never queried. The user gets an auto-hiding hint
            // instead.
            if (this.Report.DownAxis.Dimensions.Any())
            {
                var result = await this.RunReportAsync();
                // If the result has no ResultsView, the null count is interpolated as empty text,
                // which gives "Displaying  rows...".
                this.UpdateReportStatus($"Displaying {result.ResultsView?.Count()} rows...");

                // A cancelled run keeps the previous grid contents and copies only the new
                // statistics onto the existing result.
                if (!result.ReportCancelled)
                {
                    this.LastQueryResult = result;
                    this.ReportHasBeenRun = true;
                    this.ReportStatistics = this.GenerateReportStatistics();
                    RaisePropertyChanged(() => this.CanExpandCollapseRows);
                    RaisePropertyChanged(() => this.ShowHeaderContextMenu);
                    // Depths are computed only after LastQueryResult has been replaced, because
                    // CalculateHierarchyDepth reads the new result.
                    this.CalculateHierarchyDepth();
                    // The title and footer are refreshed after the new result is installed.
                    // Hierarchy warnings are then checked against the report.
                    this.RefreshReportTitle();
                    this.CheckForHierarchyWarningConditions();
                    this.logger.LogDebug("Finished running report: {ReportName}", Report.Name);
                }
                else
                {
                    // Only the statistics are copied. The grid keeps the previous rows.
                    this.LastQueryResult.Statistics = result.Statistics;
                }

                // The total includes time spent displaying the result, not just the query. It is
                // appended to whichever result is current, so a cancelled run adds it to the old
                // result.
                var resultStat = new Statistic { Stage = "Total Run and Display", Elapsed = watch.Elapsed };
                this.LastQueryResult.Statistics.Add(resultStat);
            }
            else
            {
                const string noDownDimensionsMessage =
                    "There are no dimensions selected for the rows.  Please use the Rows/Columns feature to add a dimension to the rows.";

                MessagePanelViewModel.SetInfo(
                    noDownDimensionsMessage,
                    closeAutomatically: true);

                return;
            }
        }
        catch (Exception e) when (e.IsExceptionOfType<QuasaRiaException>())
        {
            // Exceptions that IsExceptionOfType matches to QuasaRiaException go to the shared
            // handler, which writes to the message panel and the log.
            MessagePanelWriter.HandleQuasaRiaException(e, this.MessagePanelViewModel, this.logger);
        }
        catch (AggregateException ae)
        {
            var exceptions = ae.Flatten().InnerExceptions;
            if (exceptions == null)
            {
                // Unlikely - can't know what will appear in UI.
                this.logger.LogError(ae, ae.Message);
                // ShowErrorDialog writes the errors to the message panel through the application
                // dispatcher.
                this.ShowErrorDialog(new[] { ae });
                return;
            }

            // Only the first flattened inner exception is checked for cancellation. If it is an
            // OperationCanceledException that the user did not request, the run is reported as
            // timed out.
            var cancellationException = exceptions.FirstOrDefault() as OperationCanceledException;
            if (cancellationException != null)
            {
                // When the user cancelled, no warning is shown. CancelRunningReport has already
                // set the status text.
                if (!reportRunWasCancelledByUser)
                {
                    this.logger.LogWarning(cancellationException, "The query for report '{ReportName}' timed out.", Report.Name);
                    this.MessagePanelViewModel.SetWarning("The report run was cancelled because it was taking too long. To speed up the process, consider making the filters more restrictive or removing any unnecessary columns.");
                }
            }
            else
            {
                foreach (var ex in exceptions)
                {
                    // Unlikely - can't know what will appear in UI.
                    this.logger.LogError(ex, ex.Message);
                }
                this.ShowErrorDialog(exceptions);
            }
        }
        catch (OperationCanceledException toe)
        {
            // A cancellation that arrives unwrapped gets the same handling as the aggregate case
            // above.
            if (!reportRunWasCancelledByUser)
            {
                this.logger.LogWarning(toe, "The query for report '{ReportName}' timed out.", Report.Name);
                this.MessagePanelViewModel.SetWarning("The report run was cancelled because it was taking too long. To speed up the process, consider making the filters more restrictive or removing any unnecessary columns.");
            }
        }
        catch (Exception e)
        {
            // Unlikely - can't know what will appear in UI.
            this.logger.LogError(e, e.Message);
            this.ShowErrorDialog(new[] { e });
        }
        finally
        {
            // ReportFinished clears the start time, the in-progress flag, the token and the cancel
            // flag under the lock, on every exit path, including the early returns above.
            this.ReportFinished();
        }
    }

        #region Column Captions
public bool CanRemoveCaption()
    {
        // True only when a header is selected, the captions plugin exists and it holds a custom
        // caption for that tuple.
        var result = SelectedHeaderTuple != null;

        if (result)
        {
            result = Report.PluginManager.Exists<CaptionsPlugin>();

            if (result)
            {
                result = Report.PluginManager.Get<CaptionsPlugin>().HasColumnCaption(SelectedHeaderTuple);
            }
        }

        return result;
    }

        public void RemoveCaption()
    {
        ExecuteSafely(
            () =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    // The plugin is fetched with Get, and CanRemoveCaption has already required it
                    // to exist. After clearing, GetColumnCaption returns whatever caption the
                    // plugin now gives the tuple.
                    var captionsPlugin = Report.PluginManager.Get<CaptionsPlugin>();
                    captionsPlugin.ClearColumnCaption(SelectedHeaderTuple);

                    // The visible header caption is patched in place so the grid updates without
                    // re-running the query. First throws if no header matches the selected tuple.
                    if (LastQueryResult.ColumnHeaders?.Any() ?? false)
                    {
                        LastQueryResult.ColumnHeaders.First(h => h.Tuple == SelectedHeaderTuple).Caption =
                            captionsPlugin.GetColumnCaption(SelectedHeaderTuple);
                    }

                    ReportChanged = true;
                    // A full redraw rebuilds the columns, so the patched header caption appears in
                    // the grid.
                    RedrawGridWithMessage();
                }
            });
    }

        public void SetCaption()
    {
        ExecuteSafely(
            () =>
            {
                var column = GetCurrentColumnDefinition();
                if (column != null)
                {
                    // Member captions from the plugin are passed to the heading editor. The
                    // default caption is computed separately so the saved text can be compared
                    // with it after the dialog closes.
                    var captions = CaptionsPlugin.GetMemberCaptionsFromPlugin(Report);

                    string defaultCaption = CaptionsPlugin.DefaultTupleCaption(SelectedHeaderTuple, Report);
                    CaptionsPlugin captionsPlugin = null;
                    string expression = null;
                    if (Report.PluginManager.Exists<CaptionsPlugin>())
                    {
                        captionsPlugin = Report.PluginManager.Get<CaptionsPlugin>();
                        expression = captionsPlugin.GetColumnCaptionDefinition(SelectedHeaderTuple);
                    }

                    // With no stored caption definition, the dialog opens with the default caption
                    // for the tuple.
                    if (expression == null)
                    {
                        expression = defaultCaption;
                    }

                    var columnHeadingView = new ColumnHeadingView(Report, column, captions);
                    columnHeadingView.ViewModel.Expression = expression;

                    UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
                    // The dialog validates through its view model before it can close with OK. A
                    // cancelled dialog leaves the captions untouched.
                    var successful = uiFactory.ShowModalView(
                        columnHeadingView,
                        "Set Column Caption",
                        columnHeadingView.ViewModel.Validate,
                        null,
                        ResizeMode.CanResize,
                        false);

                    if (successful)
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            bool captionChanged = false;
                            // The plugin is looked up again after the dialog closes, because Save
                            // may have created it.
                            captionsPlugin = Report.PluginManager.GetIfExists<CaptionsPlugin>();
                            // Save runs before the expression is read back, so the comparison
                            // below uses the saved text.
                            columnHeadingView.ViewModel.Save();
                            expression = columnHeadingView.ViewModel.Expression;
                            // A caption equal to the default is not stored. Any existing custom
                            // caption is cleared instead, so the column keeps following the
                            // default.
                            if (expression != defaultCaption)
                            {
                                if (captionsPlugin == null)
                                {
                                    captionsPlugin = Report.PluginManager.Get<CaptionsPlugin>();
                                }

                                captionsPlugin.SetColumnCaption(column.Tuple, columnHeadingView.ViewModel.Expression);
                                captionChanged = true;

                            }
                            else if (captionsPlugin != null)
                            {
                                captionsPlugin.ClearColumnCaption(SelectedHeaderTuple);
                                captionChanged = true;

                            }

                            if (captionChanged)
                            {
                                // captionsPlugin is non-null here, because captionChanged is set
                                // only in branches that have a plugin.
                                if (LastQueryResult.ColumnHeaders?.Any() ?? false)
                                {
                                    LastQueryResult.ColumnHeaders.First(h => h.Tuple == SelectedHeaderTuple).Caption =
                                        captionsPlugin.GetColumnCaption(column.Tuple);
                                }
                            }

                            // After any OK the report is marked changed and redrawn, even if the
                            // caption ended where it started.
                            ReportChanged = true;
                            RedrawGridWithMessage();
                        }
                    }
                }
            });
    }

        public bool CanSetCaption()
    {
        // Setting a caption needs a definition that matches the selected header.
        return GetCurrentColumnDefinition() != null;
    }

        #endregion
public void EditDimensionOrMemberCaptions()
    {
        try
        {
            // The captions dialog comes from the IoC container and is bound to this report before
            // it is shown.
            var elementCaptionsView = IocContainer.Instance.Get<ElementCaptionsView>();
            elementCaptionsView.ViewModel.SetReport(Report);

            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            bool saved = false;
            // The dialog reopens until Save succeeds or the user cancels. A failed save keeps the
            // user's edits in the dialog.
            while (!saved)
            {
                var successful = uiFactory.ShowModalView(
                    elementCaptionsView,
                    "Edit Dimension/Member Captions",
                    elementCaptionsView.ViewModel.Validate,
                    null,
                    ResizeMode.CanResize,
                    true);

                if (successful)
                {
                    saved = elementCaptionsView.ViewModel.Save();

                    if (saved)
                    {
                        // The across axis is updated with its own current values so its columns
                        // pick up the new captions.
                        Report.AcrossAxis.Update(Report.AcrossAxis.Dimensions,
                                                 Report.AcrossAxis.DimensionsAllowingNullColumns,
                                                 Report.AcrossAxis.AllowedColumns);

                        RefreshSelections();
                        ReportDesignViewModel.Refresh();
                        ReportChanged = true;
                        // RefreshSelections above has already replaced the result with a blank
                        // one. This notification makes bindings read it again. No query runs.
                        RaisePropertyChanged(() => this.LastQueryResult);
                    }
                }
                else
                {
                    saved = true;
                }
            }
        }
        catch (Exception e)
        {
            var error = "An unexpected error occurred while editing dimension and member captions.";
            this.logger.LogError(e, error);
            // Failures are logged and shown in the message panel. The exception does not reach the
            // caller.
            MessagePanelViewModel.SetError([e]);
        }
    }

public void ShowRepeatedCaptions()
    {
        ExecuteSafely(() =>
        {
            // With no captions plugin there are no custom captions, so nothing happens.
            var captionPlugin = Report.PluginManager.GetIfExists<CaptionsPlugin>();
            if (captionPlugin != null)
            {
                foreach (var column in columnDefinitions.Where(cd => cd.ColumnType == ColumnType.Value))
                {
                    // Only captions that differ from the default are cleared. ReportChanged may
                    // already have been true, so a redraw can happen even if nothing was cleared
                    // here.
                    if (captionPlugin.GetColumnCaption(column.Tuple) != CaptionsPlugin.DefaultTupleCaption(column.Tuple, Report))
                    {
                        captionPlugin.ClearColumnCaption(column.Tuple);
                        ReportChanged = true;
                    }
                }

                if (ReportChanged)
                {
                    // The current result's column headers are updated from the plugin before the
                    // redraw, so the grid shows the restored captions without a new query.
                    CaptionsPlugin.UpdateColumnHeaders(LastQueryResult, Report);
                    RedrawGridWithMessage();
                }
            }
        });
    }

        public void HideRepeatedCaptions()
    {
        ExecuteSafely(() =>
        {
            // Get may create the plugin, because this command writes a caption for every visible
            // value column.
            var captionPlugin = Report.PluginManager.Get<CaptionsPlugin>();
            ColumnDefinition previousColumn = null;
            // Each visible data column's caption is built relative to the previous visible column.
            // Hidden columns do not break the chain.
            foreach (var column in columnDefinitions.Where(cd => cd.ColumnType == ColumnType.Value))
            {
                if (!column.Hidden)
                {
                    // The first visible value column gets null as its previous tuple, and each
                    // later one is captioned against the visible column before it. For columns A,
                    // hidden B and C, column C is compared with A.
                    captionPlugin.SetColumnCaption(column.Tuple,
                                                   CaptionsPlugin.CreatePrettyCaptionUsingVariables(column.Tuple, previousColumn?.Tuple, captionPlugin.MemberCaptions));
                    previousColumn = column;
                    ReportChanged = true;
                }
            }

            if (ReportChanged)
            {
                CaptionsPlugin.UpdateColumnHeaders(LastQueryResult, Report);
                this.RedrawGridWithMessage();
            }
        });
    }
public void RefreshSelections()
    {
        // Order matters: the results are cleared first, then the in-use list and the filter bar
        // are rebuilt from the report's selections in order.
        ClearResults();
        RebuildSelectionsInUseList();
        SelectionsViewModel.SetSelections(Report.Selections.SelectionsInOrder());
    }
    public void OnReportSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            this.MessagePanelViewModel.Clear();

            // The selection applies the change to the report and reports whether the report
            // changed. Only then is the report marked dirty.
            if (e.Selection.OnSelectionValueChanged(Report))
            {
                this.ReportChanged = true;
            }

            // When the change comes from the main window, the selection list is rebuilt from the
            // report, which drops filters that were only added in the view.
            if (sender is MainWindowViewModel)
            {
                // Remove any added filters.
                this.SelectionsViewModel.SetSelections(Report.Selections.SelectionsInOrder());
            }

            // The grid, the in-use list and the column menus are refreshed for every selection
            // change, whether or not the report was marked changed.
            this.ClearResults();
            this.RebuildSelectionsInUseList();
            this.VisibleColumnsChanged();

            // Connection dimensions change which fields are available, so the design panel is
            // refreshed only for them.
            if (e.Selection.Dimensions.OfType<ConnectionDimension>().Any())
            {
                this.ReportDesignViewModel.Refresh();
            }
        }
        catch (TooManyColumnsException)
        {
            // The warning names the captions of every dimension in the changed selection, joined
            // by commas.
            string warning = $"Too many columns were generated by changing the selections of dimension(s): " +
                             $"{e.Selection.Dimensions.Select(d => d.Caption).JoinNonNullOrWhitespace(", ")}.";
            this.MessagePanelViewModel.SetWarning(warning);
        }
        catch (SelectionMemberInvalidTypeException)
        {
            // This is handled in the control - no need for further action.
        }
        catch (Exception ex)
        {
            string error = $"An unexpected error occurred while changing the selection value.  Dimension: " +
                           $"{e.Selection.DimensionNames.JoinNonNullOrWhitespace(", ")}.";

            this.logger.LogError(ex, error);
            this.MessagePanelViewModel.SetError([ex], error);
        }
    }

        public void PrepareForDrillThroughToReport(DrillThroughEventArgs args)
    {
        // The drill-through plugin is fetched with Get, so it is created if the report has none.
        Report.PluginManager.Get<DrillThroughPlugin>()
              .PrepareForDrillThroughToReport(args);
    }

        public void OnGridPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Any grid property change marks the report changed. The event's property name is not
        // inspected.
        ReportChanged = true;
    }

        #region Column Commands - Drill throughs
public void EditDrillThroughs()
    {
        ExecuteSafely(
            () =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    var view = IocContainer.Instance.Get<DrillThroughCollectionView>();
                    // When SetReport returns false, only an info message is shown and no dialog
                    // opens.
                    if (view.ViewModel.SetReport(Report))
                    {
                        var uiFactory = IocContainer.Instance.Get<UIFactory>();
                        var result = uiFactory.ShowModalView(
                            view,
                            "Edit Drill Throughs",
                            view.ViewModel.Validate,
                            null,
                            ResizeMode.CanResize,
                            false);

                        if (result)
                        {
                            using (new QuasaRiaWaitCursor())
                            {
                                view.ViewModel.Save();
                                ReportChanged = true;
                                // Reloading rebuilds the full drill-through list and filters it
                                // again for the currently selected cell.
                                this.LoadDrillThroughCollection();
                            }
                        }
                    }
                    else
                    {
                        this.MessagePanelViewModel.SetInfo("Drill through loading cancelled.", true);
                    }
                }
            });
    }
    #endregion

internal void SetReportTitle(EditReportTitleViewModel viewModel)
    {
        viewModel.RequiresNotNull("viewModel");

        // Save writes the edited title to the report. The notifications afterwards let the title
        // toggle and the title text follow it.
        viewModel.Save();

        RaisePropertyChanged(() => ShowReportTitle);
        ReportChanged = true;
        RefreshReportTitle();

        RaisePropertyChanged(() => ReportTitleViewModel);
    }

internal void Save(string comment = "Incremental change")
    {
        // Old messages are cleared, so a save error, if any, is the only message shown.
        MessagePanelViewModel.Clear();

        var result = IocContainer.Instance
                                .Get<QuasaRiaServerApi>()
                                .RepositoryObjects
                                .Save(ParentFolder, Report, comment);

        if (!result.ResultOk)
        {
            // The user sees a generic message. The detailed text goes only to the log.
            MessagePanelViewModel.SetError(
                "An error occurred while saving the report. Please try again and if this continues, please contact your Administrator or QuasaRia Support.");

            var errorText = result.Errors;

            // When the result carries no error text, GetErrorMessage is asked for one, with a
            // default message supplied.
            if (string.IsNullOrEmpty(errorText))
                errorText = result.GetErrorMessage("An error occurred while saving the report.");

            this.logger.LogError("An error occurred while saving a report: " + errorText);

            return;
        }

        // Only a successful save clears the dirty flag. A failed save returns early and leaves it
        // unchanged.
        this.ReportChanged = false;
    }

internal bool ChangeSelectionControls(ManageSelectionsViewModel viewModel)
    {
        viewModel.RequiresNotNull("viewModel");

        try
        {
            // If Save throws TooManyColumnsException, the warned flag is not copied back, but the
            // removed-selection check below still runs.
            viewModel.Save();
            this.warnedOnAddingFilterForCalculatedDimension = viewModel.WarnedOnAddingFilterForCalculatedDimension;
        }
        catch (TooManyColumnsException)
        {
            // The message panel will be set by this point, so we can ignore
            // this exception.
        }

        bool calcSelectionHasValues = false;
        // A removed selection counts as having values if it is a single-dimension selection with
        // selected members, or if it is any other kind of selection. The caller clears results
        // only in that case.
        foreach (SelectionViewModel oldSelectionVM in this.SelectionsViewModel.Selections)
        {
            // For example, if the old filter bar held selections with ids 1, 2 and 3 and the
            // dialog now has 1 and 3, only selection 2 is checked. If it is a single-dimension
            // selection with no members, the result stays false.
            if (!viewModel.Selections.Any(s => s.Id == oldSelectionVM.Selection.Id))
            {
                if (oldSelectionVM.Selection is SingleDimensionSelection singleDimensionSelection)
                {
                    if (singleDimensionSelection.SelectedMembers.Any())
                    {
                        calcSelectionHasValues = true;
                    }
                }
                else
                {
                    calcSelectionHasValues = true;
                }
            }
        }

        // Update selection view model indexes in case a selection has been added or removed.
        this.SelectionsViewModel.SetSelections(this.Report.Selections.SelectionsInOrder());
        this.RebuildSelectionsInUseList();
        return calcSelectionHasValues;
    }

internal void SetSelectedCell(DataCellViewModel dataCellView, OlapTuple headerTuple)
    {
        // The cell is set before the header, so the cell's notifications fire first and then the
        // header's.
        this.SelectedCell = dataCellView;
        this.SelectedHeaderTuple = headerTuple;
    }

        internal void UpdateColumnIndexes(Dictionary<OlapTuple, int> newIndexes)
    {
        // After column indexes change, the results are cleared and the menus read the reloaded
        // definitions.
        this.Report.UpdateColumnIndexes(newIndexes);
        this.ClearResults();
        this.VisibleColumnsChanged();
    }

        #region exports
public void ExportToXml()
    {
        using (new QuasaRiaWaitCursor())
        {
            ExecuteSafely(
            () =>
            {
                // Export does nothing when there is no real result, so an unrun or blank report
                // writes no file.
                if (this.LastQueryResult?.HasResult == true)
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        Title = "Select Export File",
                        Filter = @"QuasaRia Catalog file (*.xml)|*.xml",
                        InitialDirectory = Paths.ApplicationDataFolder,
                        FileName = Path.ChangeExtension(this.Report.Name, "xml")
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            // The converter builds an XML document from the current result. The
                            // document is saved to the chosen path and then opened.
                            var reportResults = ResultsToXmlConverter.ToXml(this.LastQueryResult);

                            reportResults.Save(saveFileDialog.FileName);
                            // Opening the file is tried after writing. If the launch fails, only
                            // an info message is shown.
                            this.LaunchDefaultApplicationForFileType(saveFileDialog.FileName, "xml");
                        }
                    }
                }
            });
        }
    }

        public void ExportToJson()
    {
        using (new QuasaRiaWaitCursor())
        {
            ExecuteSafely(
            () =>
            {
                if (this.LastQueryResult?.HasResult == true)
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        Title = "Select Export File",
                        Filter = @"QuasaRia Json Data file (*.json)|*.json",
                        InitialDirectory = Paths.ApplicationDataFolder,
                        FileName = Path.ChangeExtension(this.Report.Name, "json")
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            // The JSON text is written in one call, which replaces any existing
                            // file at that path.
                            var jsonResults = ResultsToJsonConverter.ToJson(this.LastQueryResult);
                            File.WriteAllText(saveFileDialog.FileName, jsonResults);
                            this.LaunchDefaultApplicationForFileType(saveFileDialog.FileName, "json");
                        }
                    }
                }
            });
        }
    }
    #endregion
public void ShowRowsAndColumnsDialog()
    {
        ExecuteSafely(
            () =>
            {
                RowsAndColumnsView view;
                RowsAndColumnsViewModel viewModel;

                // The view and its view model are built under the wait cursor. The cursor ends
                // before the dialog opens, so the user is not left waiting with a busy cursor.
                using (new QuasaRiaWaitCursor())
                {
                    viewModel = new RowsAndColumnsViewModel(Report);
                    view = new RowsAndColumnsView();
                    view.DataContext = viewModel;
                    view.SetReport(Report);
                }

                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                if (uiFactory.ShowModalView(
                    view,
                    "Rows and Columns",
                    viewModel.Validate,
                    null,
                    ResizeMode.CanResize,
                    false
                ))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        // After Save the results are cleared, and the column cache, the across
                        // dimensions, the sort flags, the columns and the variable visibility are
                        // all refreshed from the report.
                        viewModel.Save();
                        this.ClearResults();
                        this.ReportChanged = true;
                        this.VisibleColumnsChanged();
                        this.RaisePropertyChanged(() => AcrossDimensions);
                        this.RefreshSortOrderProperties();
                        this.ResetColumns();
                        this.SelectionsViewModel.UpdateVariableSelectionVisibility();
                    }
                }
            }
        );
    }

        /// <summary>
    ///     Shows the calculated members dialog.
    /// </summary>
    public void ShowCalculatedMembersDialog()
    {
        // Any exception from the dialog helper is sent to the message panel by ExecuteSafely.
        ExecuteSafely(() => { ShowCalculatedMembersDialogInternal(); });
    }

        /// <summary>
    ///     Shows the calculated dimensions dialog.
    /// </summary>
    public void ShowCalculatedDimensionsDialog()
    {
        // Passing null opens the dialog with no calculated dimension preselected.
        ExecuteSafely(() => { ShowCalculatedDimensionsDialogInternal(null); });
    }

        #region Hierarchy Calculation Toolbar Commands
public void EditRowTotals()
    {
        ExecuteSafely(
            () =>
            {
                // The dialog validates the row subtotals before it can close with OK. Saving then
                // clears the results through OnDownAxisAggregationChanged.
                var rowTotalsView = IocContainer.Instance.Get<RowTotalsView>();
                rowTotalsView.ViewModel.SetReport(Report);
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                var result = uiFactory.ShowModalView(
                    rowTotalsView,
                    "Row Subtotals & Grand Total",
                    rowTotalsView.ViewModel.ValidateRowSubtotals,
                    null,
                    ResizeMode.CanResize,
                    false);

                if (result)
                {
                    rowTotalsView.ViewModel.SaveRowSubtotals();
                    OnDownAxisAggregationChanged();
                }
            });
    }

        public void EditColumnTotals()
    {
        ExecuteSafely(
            () =>
            {
                // Column subtotals follow the same pattern, with their own validator and save
                // method.
                var columnTotalsView = IocContainer.Instance.Get<ColumnTotalsView>();
                columnTotalsView.ViewModel.SetReport(Report);
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                var result = uiFactory.ShowModalView(
                    columnTotalsView,
                    "Column Subtotals & Grand Total",
                    columnTotalsView.ViewModel.ValidateColumnSubtotals,
                    null,
                    ResizeMode.CanResize,
                    false);
                if (result)
                {
                    columnTotalsView.ViewModel.SaveColumnSubtotals();
                    OnDownAxisAggregationChanged();
                }
            });
    }

        public void EditHierarchies()
    {
        ExecuteSafely(() =>
        {
            using (new QuasaRiaWaitCursor())
            {
                var view = IocContainer.Instance.Get<HierarchiesView>();
                view.ViewModel.SetReport(Report,
                                         this.addToHierarchyExpanded,
                                         this.showAllAddHierarchyNodeOptions);

                // The dialog receives the report's current planning state before it opens.
                view.ViewModel.IsPlanningEnabledInReport = IsPlanningEnabledInReport;
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                // Runs when a closing button is clicked. With unsaved changes the user confirms
                // first, and a confirmed close restores the original hierarchy calculations in the
                // dialog's view model.
                EventHandler<ButtonClickEventArgs> closingButtonClick =
                    (s, a) =>
                    {
                        if (view.ViewModel.HasChanges)
                        {
                            const string message = "Are you sure you want to discard your changes?";
                            // Closing with unsaved hierarchy changes asks for confirmation. If the
                            // user agrees, the original hierarchy calculations are restored.
                            a.CanContinue =
                                uiFactory.ShowMessageBox(message,
                                                         "Discard Changes",
                                                         MessageBoxButton.YesNo,
                                                         MessageBoxImage.Question) ==
                                MessageBoxResult.Yes;
                        }

                        if (a.CanContinue)
                        {
                            view.ViewModel.RestoreOriginalHierarchyCalculations();
                        }
                    };

                // No validator is passed. Closing is governed by the handler above.
                var result =
                    uiFactory.ShowModalView(
                        view,
                        "Hierarchies",
                        null,
                        closingButtonClick,
                        null,
                        true,
                        ResizeMode.CanResize,
                        false);

                if (result)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        // The dialog's layout choices are kept even when nothing was saved.
                        this.addToHierarchyExpanded = view.ViewModel.AddToHierarchyExpanded;
                        this.showAllAddHierarchyNodeOptions = view.ViewModel.ShowAllAddHierarchyNodeOptions;
                        if (this.SetHierarchies(view.ViewModel))
                        {
                            OnDownAxisAggregationChanged();
                        }
                    }
                }
            }
        });
    }
    #endregion

    /// <summary>
    ///     Shows the report title dialog.
    /// </summary>
    public void ShowReportTitleDialog()
    {
        ExecuteSafely(() =>
        {
            // Readers cannot open the title dialog. For them the command does nothing.
            if (!isQuasaRiaReader)
            {
                using (new QuasaRiaWaitCursor())
                {
                    messagePanelViewModel.Clear();
                    // The path handler is injected before the dialog is built, so the ReportName
                    // token resolves to the report's path while the title is edited.
                    InjectReportPathHandler();
                    var editView = new EditReportTitleView(Report);
                    var uiFactory = IocContainer.Instance.Get<UIFactory>();
                    var result = uiFactory.ShowModalView(
                        editView,
                        "Report Title",
                        editView.ViewModel.Validate,
                        null,
                        ResizeMode.CanResize,
                        false);

                    if (result)
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            this.SetReportTitle(editView.ViewModel);
                        }
                    }
                }
            }
        });
    }
public void ShowManageSelectionsDialog()
    {
        ExecuteSafely(
            () =>
            {
                var view = new ManageSelectionsView(Report,
                                                    this.warnedOnAddingFilterForCalculatedDimension);

                view.SetReport(Report);
                var ioc = IocContainer.Instance;
                var uiFactory = ioc.Get<UIFactory>();
                // No validator is passed, so the dialog closes on OK or cancel without extra
                // checks.
                if (uiFactory.ShowModalView(view, "Add/Remove Filters",
                                            null, null, null, true, ResizeMode.CanResize, false))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        // Results are cleared only when a removed filter had values. ReportChanged
                        // is still set afterwards either way.
                        if (ChangeSelectionControls(view.ViewModel))
                        {
                            this.ClearResults();
                            this.ReportChanged = true;
                            this.VisibleColumnsChanged();
                            this.ResetColumns();
                            this.SelectionsViewModel.UpdateVariableSelectionVisibility();
                        }
                    }
                    // Any OK marks the report changed, even when no removed filter had values.
                    this.ReportChanged = true;
                }
            }
        );
    }

        public void ShowReportStatistics()
    {
        ExecuteSafely(() =>
        {
            var statusView = new ReportStatusView();
            // Statistics come from the current result, which is blank before the first run.
            statusView.ViewModel.RefreshStatistics(Report, LastQueryResult.Statistics);
            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            uiFactory.ShowModalView(statusView, "Report Statistics",
                                    null, null, null, false, ResizeMode.CanResize, false);
        });
    }

public void ChangeReportPermissions()
    {
        ExecuteSafely(() =>
        {
            if (IsReportInRepository)
            {
                var permissionsView = IocContainer.Instance.Get<PermissionsView>();
                var serverApi = IocContainer.Instance.Get<QuasaRiaServerApi>();
                var ioc = IocContainer.Instance;
                var uiFactory = ioc.Get<UIFactory>();
                // Permissions are edited by report id and name through the server permissions API.
                // Loading runs under the wait cursor before the dialog opens.
                var viewModel = new PermissionsViewModel(Report.Id,
                                                         Report.Name,
                                                         serverApi.Permissions,
                                                         false);

                permissionsView.DataContext = viewModel;
                using (new QuasaRiaWaitCursor())
                {
                    viewModel.Initialize();
                }

                if (uiFactory.ShowModalView(permissionsView, "Change Permissions",
                                            viewModel.Validate, null, ResizeMode.NoResize, false))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        viewModel.Save();
                    }
                }
            }
        });
    }

        public void ManageAvailableDimensions()
    {
        ExecuteSafely(
            () =>
            {
                var view = IocContainer.Instance.Get<ManageHiddenDimensionsView>();
                view.ViewModel.SetReport(Report);
                var ioc = IocContainer.Instance;
                var uiFactory = ioc.Get<UIFactory>();
                if (uiFactory.ShowModalView(view, "Available Fields",
                                            null, null, null, true, ResizeMode.CanResize, false))
                {
                    // After hidden dimensions are saved, the design panel is refreshed so it lists
                    // only the available fields.
                    view.ViewModel.Save();
                    ReportDesignViewModel.Refresh();
                    ReportChanged = true;
                }
            }
        );
    }

        public void ManageAvailableMembers()
    {
        ExecuteSafely(
            () =>
            {
                var view = IocContainer.Instance.Get<ManageHiddenMembersView>();
                view.ViewModel.SetReport(Report);
                var ioc = IocContainer.Instance;
                var uiFactory = ioc.Get<UIFactory>();
                if (uiFactory.ShowModalView(view, "Available Field Items",
                                            null, null, null, true, ResizeMode.CanResize, false))
                {
                    // Saving hidden members marks the report changed. The design panel is not
                    // refreshed here.
                    view.ViewModel.Save();
                    ReportChanged = true;
                }
            }
        );
    }
public void EditReportProperties()
    {
        ExecuteSafely(
            () =>
            {
                var view = IocContainer.Instance.Get<ReportPropertiesView>();
                view.ViewModel.SetReport(Report, ReportPathName);
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                if (uiFactory.ShowModalView(view, "Report Properties",
                                            view.ViewModel.Validate, null, ResizeMode.CanResize, false))
                {
                    // Save reports whether a design and selection refresh is needed. The short
                    // code is copied back on every OK either way.
                    if (view.ViewModel.Save())
                    {
                        ReportDesignViewModel.Refresh();
                        RefreshSelections();
                    }

                    ReportChanged = true;
                    ShortCode = view.ViewModel.ShortCode;
                }
            });
    }

        public void EditReportDescription()
    {
        ExecuteSafely(() =>
        {
            var view = IocContainer.Instance.Get<ReportDescriptionView>();
            view.ViewModel.SetReport(Report);

            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            if (uiFactory.ShowModalView(view, "Edit Report Description", null, null, null, true, ResizeMode.CanResize, false))
            {
                // Here the dirty flag is set before Save runs.
                ReportChanged = true;
                view.ViewModel.Save();
            }
        });
    }
public void EditVariables(bool designMode)
    {
        ExecuteSafely(() =>
        {
            VariablesView view;

            using (new QuasaRiaWaitCursor())
            {
                view = IocContainer.Instance.Get<VariablesView>();
                // DesignMode follows the argument. The filter bar's Edit Variables command passes
                // false.
                view.DesignMode = designMode;
                view.ViewModel.SetReport(Report, designMode);
            }

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            var result = false;

            // The dialog reopens after a failed save. Cancel ends the loop with result set to true
            // and saves nothing.
            while (!result)
            {
                if (uiFactory.ShowModalView(view, "Variables",
                                            view.ViewModel.Validate,
                                            view.ViewModel.ValidationSelection,
                                            ResizeMode.CanResize,
                                            true))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        result = view.ViewModel.Save();

                        if (result)
                        {
                            this.ReportChanged = true;
                            // A saved variable change can alter dimensions, so the design panel,
                            // results, columns and selections are rebuilt and the
                            // runtime-variables flag is computed again.
                            this.UpdateUIOnDimensionsChange();
                            this.CheckHasRuntimeEditableVariables();
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
        });
    }
public void Dispose()
    {
        if (!disposed)
        {
            // LastQueryResult is never null after construction, so Clear can be called directly.
            LastQueryResult.Clear();

            SelectionsViewModel.SelectionChanged -= OnReportSelectionChanged;
            // This lambda is a new delegate instance, not the one subscribed in the constructor.
            SelectionsViewModel.SelectionRemoved -=
                (sender, args) => { Report.Selections.RemoveSelection(args.Selection); };

            // Clearing the command drops the filter bar's reference to this view model's
            // EditVariables.
            SelectionsViewModel.EditVariablesCommand = null;
            GridProperties.PropertyChanged -= OnGridPropertyChanged;

            // The message panel stops referencing the report.
            messagePanelViewModel.Report = null;
            disposed = true;
        }
    }
    #region Development Functions
public void GenerateCommonItemList()
    {
        ExecuteSafely(      () =>
            {
                // The curated dimensions plugin serialises its contents for this cube. The XML is
                // written to the console and copied to the clipboard.
                string textToCopy = Report.PluginManager.Get<CuratedDimensionsPlugin>().OutputAsXML(Report.CubeUniqueName);
                Console.WriteLine(textToCopy);
                ClipboardHelper.CopyToClipboard(textToCopy);
            });
    }

        public void ClearCommonItemList()
    {
        ExecuteSafely(      () =>
            {
                // Get creates the plugin if it is absent, and the plugin is then emptied.
                Report.PluginManager.Get<CuratedDimensionsPlugin>().Clear();
            });
    }

        public void ViewReportQueries()
    {
        ExecuteSafely(
            () =>
            {
                // Shows the report's queries in a modal view. Nothing is saved when it closes.
                var debugSqlView = IocContainer.Instance.Get<DebugSqlView>();
                debugSqlView.ViewModel.SetReport(Report);
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                uiFactory.ShowModalView(
                    debugSqlView,
                    "Report Queries",
                    null,
                    null,
                    null,
                    false,
                    ResizeMode.CanResize,
                    false);
            }
        );
    }
    #endregion

        public void OnSaveFormatting()
    {
        this.ReportChanged = true;

        // Formatting is applied to the existing result in place, so the grid updates without a new
        // query. The columns are rebuilt because grid virtualisation otherwise keeps some cell
        // formats from updating.
        this.SetRedrawInProgress();
        this.Report.Formatting.ApplyFormattingToQueryResult(this.LastQueryResult);
        this.GridProperties.OnSaveFormatting();

        this.ResetColumns();
        this.SetRedrawDone();
    }

public bool CanChangeReportPermissions()
    {
        return CanChangePermissions;
    }
public void EditBuckets()
    {
        ExecuteSafely(
            () =>
            {
                var view = IocContainer.Instance.Get<BucketingView>();
                view.ViewModel.SetReport(Report);
                var ioc = IocContainer.Instance;
                var uiFactory = ioc.Get<UIFactory>();

                // A failed save reopens the dialog with the user's edits kept. Cancel sets result
                // to true and leaves without saving.
                var result = false;
                while (!result)
                {
                    if (uiFactory.ShowModalView(view, "Edit Buckets", view.ViewModel.Validate,
                                                null, ResizeMode.CanResize, true))
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            result = view.ViewModel.Save();
                            if (result)
                            {
                                this.ReportChanged = true;
                                this.UpdateUIOnDimensionsChange();
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
        );
    }
    #region Dimension security
public void ViewDimensionSecurity()
    {
        ExecuteSafely(() =>
        {
            var securityView = IocContainer.Instance.Get<ReportDimensionSecurityView>();
            securityView.ViewModel.SetReport(Report);
            var ioc = IocContainer.Instance;
            var uiFactory = ioc.Get<UIFactory>();
            // The dimension security dialog is only viewed. Nothing is saved afterwards.
            uiFactory.ShowModalView(securityView, "Report Dimension Security",
                                    null, null, null, true, ResizeMode.CanResize, false);
        });
    }
    #endregion

public void ViewLibrary()
    {
        ExecuteSafely(() =>
        {
            // The view calls this function to build its list. The function marks which library
            // objects the report already subscribes to.
            Func<IEnumerable<AvailableLibraryObjectViewModel>> availableLibraryObjects =
                () =>
                {
                    var result = new List<AvailableLibraryObjectViewModel>();
                    foreach (var availableObject in LibraryPlugin
                                                   .AvailableLibraryObjects(Report))
                    {
                        bool isSubscribed =
                            LibraryPlugin.IsSubscribed(availableObject.LibraryObject.Id,
                                                       Report);

                        var availableObjectVm =
                            new AvailableLibraryObjectViewModel(availableObject,
                                                                isSubscribed)
                            { IsSubscribed = isSubscribed };

                        result.Add(availableObjectVm);
                    }

                    return result;
                };

            // An empty provider list is passed to the view.
            IEnumerable<LibraryObjectProvider> libraryObjectProviders = Enumerable.Empty<LibraryObjectProvider>();
            // The using declaration disposes the view when the lambda ends.
            using var view = new LibraryView();
            view.ViewModel.SetReport(Report, availableLibraryObjects, libraryObjectProviders, false);
            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            // Subscribing to a parent-child hierarchy makes hierarchies the active type before the
            // library changes are saved.
            if (uiFactory.ShowModalView(view, "Library",
                                        null, null, null, true, ResizeMode.CanResize, false))
                {
                    // If the library object was a hierarchy, set it to active.
                    if (view.ViewModel.NewlySubscribedLibraryObjects.Any(
                            o => o.LibraryObject is ParentChildHierarchy))
                    {
                        Report.PluginManager.Get<HierarchiesPlugin>()
                              .ActiveHierarchyType = ReportActiveHierarchyType.Hierarchy;

                        RaisePropertyChanged(() => ActiveHierarchyType);
                    }

                    // After saving, the design panel, selections, results and runtime-variables
                    // flag are refreshed, and the report is marked changed.
                    view.ViewModel.Save();
                    ReportDesignViewModel.Refresh();
                    RefreshSelections();
                    CheckHasRuntimeEditableVariables();
                    ReportChanged = true;
                    RaisePropertyChanged(() => LastQueryResult);
                }
        });
    }


        #region Report design mode

public void ToggleDesignMode()
    {
        // Toggling does nothing when the design panel is disabled, as it is when the constructor
        // received isReader set to true.
        if (this.ReportDesignViewModel.Enabled)
        {
            this.ReportDesignViewModel.Visible = !this.ReportDesignViewModel.Visible;
        }
    }

        public void DragOver(IDropInfo dropInfo)
    {
        // The drag helper runs this check as a callback. A dimension list item is unwrapped to its
        // dimension view model first.
        DragDropHelper.DragOver<ReportViewModel>(() =>
        {
            // Get the dimension being dropped on the report.
            DimensionViewModel dimensionVM = dropInfo.Data as DimensionViewModel;

            if (dimensionVM == null)
            {
                dimensionVM = (dropInfo.Data as DimensionListItem)?.Dimension;
            }

            // Anything other than a dimension view model or a dimension list item is refused.
            if (dimensionVM == null)
            {
                // We don't know what was being dragged at this point.
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            // If the dimension is already on the report (in either axis), don't allow the user to drop it.
            if (this.Report.AcrossAxis.Dimensions.Contains(dimensionVM.Dimension) ||
                this.Report.DownAxis.Dimensions.Contains(dimensionVM.Dimension))
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            dropInfo.Effects = DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
        });
    }

        public void Drop(IDropInfo dropInfo)
    {
        ExecuteSafely(
            () =>
            {
                // Get the dimension being dropped on the report.
                DimensionViewModel dimensionVM = dropInfo.Data as DimensionViewModel;

                if (dimensionVM == null)
                {
                    dimensionVM = (dropInfo.Data as DimensionListItem).Dimension;
                }

                if (dimensionVM != null)
                {
                    // The default drop position is after the last row dimension. A drop on a
                    // column header inserts after that column's ordinal.
                    int ordinal = Report.OrdinalOfLastDownDimension();
                    if (dropInfo.VisualTarget is DataGridColumnHeader header)
                    {
                        // Find the column where the user dropped the dimension.
                        DataGridColumn gridColumn = header.Column;
                        if (gridColumn is QuasaRiaGridColumn column)
                        {
                            // Add the dimension there.
                            var columnDefinition =
                                columnDefinitions.FirstOrDefault(c => c.Tuple == column.Tuple);
                            if (columnDefinition != null)
                            {
                                // For example, a drop on the header of a column at ordinal 2
                                // inserts the dimension at ordinal 3, just after that column.
                                ordinal = columnDefinition.Ordinal;
                            }
                        }
                    }

                    AddDownDimension(dimensionVM.Dimension, ordinal + 1);
                }
            }
        );
    }

        public void OnDesignViewDimensionDoubleClicked(DimensionSelectedEventArgs e)
    {
        // A double-clicked dimension is added to the rows only if it is not already across.
        if (!Report.AcrossAxis.Dimensions.Contains(e.Dimension))
        {
            AddDownDimension(e.Dimension, Report.OrdinalOfLastDownDimension() + 1);
        }
    }
    #endregion

        public void CopyReportName()
    {
        ExecuteSafely(() => ClipboardHelper.CopyToClipboard(ReportName));
    }

        public void CopyReportPathName()
    {
        ExecuteSafely(() => ClipboardHelper.CopyToClipboard(ReportPathName));
    }

        #region Planning
public void PlanningScenariosChanged(IEnumerable<PlanningScenario> scenarios)
    {
        // UpdatePlanningScenarios returns true only when the scenarios changed. Otherwise nothing
        // is refreshed.
        if (Report.UpdatePlanningScenarios(scenarios))
        {
            ReportChanged = true;
            UpdateUIOnDimensionsChange();
        }
    }

        public void SubmitPlanningValue()
    {
        ExecuteSafely(() =>
        {
            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            // These checks repeat the command's conditions, so a direct call still gets a message
            // instead of an error.
            if (SelectedCell == null)
            {
                uiFactory.ShowMessageBox("Please first select a planning value cell in the results grid.",
                                         "Submit Planning Value",
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Hand);
                return;
            }

            if (SelectedCell.CellType != CellType.Value)
            {
                uiFactory.ShowMessageBox("The selected cell isn't a value cell.",
                                         "Submit Planning Value",
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Hand);
                return;
            }

            var promptView = new PromptView();

            promptView.ViewModel.LabelText = "Planning Value: ";

            // Debug builds prefill a random value from 0 to 1000 to speed up manual testing.
            if (ConfigurationMode.IsDebug)
            {
                promptView.ViewModel.TextValue = (new Random().NextDouble() * 1000).ToString("#.00");
            }

            // Input is limited to 12 characters.
            promptView.ViewModel.MaxLength = 12;
            if (uiFactory.ShowModalView(
                    promptView,
                    "Submit Planning Value",
                    null,
                    null,
                    null,
                    true,
                    ResizeMode.CanResize,
                    false))
            {
                string result = null;
                string input = promptView.ViewModel.TextValue;
                // For example, 1250.50 parses under a culture that uses a dot as the decimal
                // separator and is submitted, blank input submits null, and 12a fails parsing and
                // reaches the message box below.
                decimal value = default(decimal);
                // Blank input is accepted and submits a null value. Anything else must parse as a
                // decimal.
                if (string.IsNullOrWhiteSpace(input) || decimal.TryParse(input, out value))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        try
                        {
                            // One planning cell is built for the selected cell's tuple.
                            var planningCell = new PlanningCell
                            {
                                NewValue = string.IsNullOrWhiteSpace(input) ? default(decimal?) : value,
                                Tuple = this.SelectedCell.Tuple
                            };

                            var submissionService = IocContainer.Instance.Get<PlanningSubmissionService>();

                            // result holds the text returned by the submission service. It stays
                            // null if the submission throws.
                            result = AsyncHelper.RunSync(() =>
                                                             submissionService.SubmitPlanningValues(Report,
                                                                                                    planningCell.Yield()));
                        }
                        catch (AggregateException ae)
                        {
                            // There can only be one child exception of type PlanningException (it is a terminal exception,
                            // see the AsyncHelper.GetException implementation).
                            var pe = ae.Flatten().InnerExceptions.OfType<PlanningException>().FirstOrDefault();
                            if (pe != null)
                            {
                                this.MessagePanelViewModel.SetWarning(
                                    [ae],
                                    $"Planning submission error: {pe.Message}");
                                return;
                            }

                            // Any other aggregate failure is rethrown, and ExecuteSafely reports
                            // it.
                            throw;
                        }
                    }

                    // The report is run again so the grid shows the submitted value. The
                    // submission result is shown only if the run left no message in the panel.
                    this.RunReport();
                    // RunReport is async void and is not awaited, so this check sees the panel as
                    // RunReport left it when it first yielded. By then the panel has been cleared,
                    // unless the run stopped on a security or no-rows message.
                    if (result != null && !this.MessagePanelViewModel.IsVisible)
                    {
                        this.MessagePanelViewModel.SetInfo(result, closeAutomatically: false);
                    }
                }
                else
                {
                    uiFactory.ShowMessageBox($"Your input '{input}' couldn't be understood as a decimal value.",
                                             "Submit Planning Value",
                                             MessageBoxButton.OK,
                                             MessageBoxImage.Hand);
                }
            }
        });
    }

        public void DiagnosePlanningSubmission()
    {
        ExecuteSafely(() =>
        {
            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            if (SelectedCell == null)
            {
                uiFactory.ShowMessageBox("Please first select a value cell in the results grid.",
                                         "Diagnose Planning Submission",
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Hand);
                return;
            }

            if (SelectedCell.CellType != CellType.Value)
            {
                uiFactory.ShowMessageBox("The selected cell isn't a value cell.",
                                         "Diagnose Planning Submission",
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Hand);
                return;
            }

            // The cell-level diagnosis runs only when the report-level checks find no problem. The
            // user's groups plus their own id are checked against the cell tuple.
            var messages = PlanningValidityHelper.CheckReportForPlanningValidity(Report, false).ToList();
            if (!messages.Any())
            {
                var ioc = IocContainer.Instance;
                var security = ioc.Get<ISecurityInfo>();
                var groups = AuthenticationHelper.AllQuasaRiaGroups(security.ClaimsPrincipal).ToList();
                // The user id is appended to the group list that the cell check receives.
                groups.Add(security.UserId);

                messages.AddRange(
                    PlanningValidityHelper.DiagnoseCellTuplePlanningValidity(Report,
                                                                            groups,
                                                                            SelectedCell.Tuple));
            }

            // Each diagnostic text becomes an error-level message for the validation view.
            var validationMessages = messages.Select(m => new ValidationMessage
            {
                Level = ValidationLevel.Error,
                Message = m
            }).ToList();

            // If no problems are found, a single information message says the cell can be
            // submitted.
            if (validationMessages.IsNullOrEmpty())
            {
                validationMessages.Add(
                    new ValidationMessage
                    {
                        Level = ValidationLevel.Info,
                        Message = "This cell can be submitted."
                    });
            }

            var validationMessage = new ValidationMessagesView(validationMessages);

            uiFactory.ShowModalView(
                validationMessage,
                "Diagnose Planning Submission",
                null,
                null,
                null,
                false,
                ResizeMode.CanResize,
                false);
        });
    }


        #endregion
/// <summary>
/// Runs the query with the token created by RunReport, so this must be called only after that token
/// has been set under the lock.
/// </summary>
private async Task<OlapQueryResult> RunReportAsync()
    {
        this.logger.LogDebug("Running report: {ReportName}", Report.Name);
        ReportStartTime = $"Report started at: {DateTime.Now:HH:mm:ss}";
        // Progress reports from the runner go to UpdateReportStatus.
        var notifyProgress = new ReportRunNotifyProgress(this.UpdateReportStatus);

        // The token created in RunReport is passed through, so CancelRunningReport can stop this
        // call.
        OlapQueryResult result =
          await IocContainer.Instance.Get<OlapReportRunner>().RunAsync(this.Report, notifyProgress, this.reportRunCancellationToken);

        // A log line for the run is built from the report name, the report type and the result,
        // and written at information level.
        var resultText = ReportRunLog.CreateLogMessage(this.Report.Name, this.ReportType, result);
        this.logger.LogInformation(resultText);
        return result;
    }

        private void ReportFinished()
    {
        // All run state is reset under the lock, so a cancel that takes the lock afterwards finds
        // no run and no token.
        lock (this.syncRoot)
        {
            this.ReportStartTime = null;
            this.ReportInProgress = false;
            this.reportRunCancellationToken = null;
            this.reportRunWasCancelledByUser = false;
        }
    }

        /// <summary>
        /// The old result is cleared and replaced with a blank one, and the grid is redrawn.
        /// Callers rely on this to invalidate stale data after any structural change.
        /// </summary>
        private void ClearResults()
    {
        // The old result's data is cleared first. The setter then installs a new blank instance,
        // which always differs by reference and so rebuilds the grid model and the columns.
        this.LastQueryResult?.Clear();
        this.LastQueryResult = BlankOlapQueryResult.GenerateBlankResult(Report, true);
        this.ReportHasBeenRun = false;
        // The redraw then refreshes the title and the filter display and rebuilds the columns for
        // the blank result.
        this.RedrawGrid();
        RaisePropertyChanged(() => ReportResultsVisibility);
    }

        /// <summary>
        /// The redraw reuses the report-in-progress flag, so a run cannot start while a redraw is
        /// in progress.
        /// </summary>
        private void SetRedrawInProgress()
    {
        // Setting the flag makes CanRunReport return false while the redraw runs.
        this.ReportInProgress = true;
        this.UpdateReportStatus("Redrawing ...");
    }

        private void SetRedrawDone()
    {
        this.ReportInProgress = false;
        // The status text is emptied when the redraw ends.
        this.UpdateReportStatus(string.Empty);
    }

        private void RedrawGridWithMessage(bool formattingOnly = false)
    {
        this.SetRedrawInProgress();
        RedrawGrid(formattingOnly);
        this.SetRedrawDone();
    }

        private void RedrawGrid(bool formattingOnly = false)
    {
        // The dispatcher is pumped only when the result is larger than one, so the "Redrawing"
        // status can paint before heavy column work starts.
        if (this.LastQueryResult.SizeOfResult > 1)
        {
            this.AllowUIToUpdate();
        }

        if (formattingOnly)
        {
            // A formatting-only redraw refreshes cell values in the grid model and leaves the
            // columns in place.
            this.gridResults.RefreshValues();
        }
        else
        {
            // Update the footer, and the sort and filter prompts.
            this.RefreshReportTitle();
            this.SelectionsViewModel.RefreshSelectionsDisplay();

            this.ResetColumns();
        }
    }

        /// <summary>
        /// A nested dispatcher frame runs until the Render-priority callback ends it. That lets
        /// pending layout and render work complete while the UI thread is still inside a handler.
        /// </summary>
        private void AllowUIToUpdate()
    {
        var frame = new DispatcherFrame();
        // The dispatcher runs higher priorities first, so queued Normal and DataBind work runs
        // before this Render-priority callback stops the frame.
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                                                 new DispatcherOperationCallback(parameter => {
                                                     frame.Continue = false;
                                                     return null;
                                                 }

                                                 ), null);

        // PushFrame keeps pumping messages here until the callback sets Continue to false.
        Dispatcher.PushFrame(frame);

        // A synchronous no-op at Background priority on the application dispatcher returns only
        // after queued work above Background priority, such as input and loaded work, has run.
        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));

        // Sometimes, the Current.Dispatcher thinks it is finished, but there seems to be some UI/WPF/.NET
        // magic going on that is asynchronous - sleeping for a millisecond seems to do the trick
        // without having a noticeable effect.
        Thread.Sleep(1);
    }

        /// <summary>
    ///     Resets the columns. This is necessary due to the agressive virtualization on the datagrid
    ///     that stop a number of cell formatting properties from being updated unless the changes are
    ///     immediately visible.
    /// </summary>
    /// <param name="benchmarkColumnHeaders">The benchmark column headers.</param>
    internal void ResetColumns(List<ColumnHeader> benchmarkColumnHeaders = null)
    {
        // The columns are rebuilt from scratch on every call.
        this.ColumnCollection.Clear();
        int i = 0;
        var memberCaptions = CaptionsPlugin.GetMemberCaptionsFromPlugin(Report);
        // ToDictionary throws ArgumentException if two visible definitions share a tuple.
        var visibleColumns = Report.ColumnDefinitions.Where(c => c.ColumnVisible)
                                                        .OrderBy(c => c.Ordinal)
                                                        .ToDictionary(c => c.Tuple, c => c);
        var columnHeaders = new List<ColumnHeader>();
        // LastQueryResult is not null after construction, so headers come from the result view.
        // The branch that builds headers from visible definitions runs only if it is null.
        if (this.LastQueryResult == null)
        {
            foreach (var columnDef in visibleColumns.Values)
            {
                columnHeaders.Add(columnDef.ToColumnHeader(memberCaptions));
            }
        }
        else
        {
            columnHeaders.AddRange(LastQueryResult.ResultsView.ColumnHeaders);
        }

        // For example, five headers give a maximum ordinal of 4. BuildTemplates receives each
        // column's index together with this maximum.
        var maxColumnOrdinal =
            columnHeaders.Count() - 1;

        int columnOrdinal = 0;
        foreach (var header in columnHeaders)
        {
            // Get the matching caption for the benchmark column if its defined
            string benchmarkCaption = null;

            // Each column is named Column0, Column1 and so on by its position. Its clipboard
            // content binds to that name's Value, such as Column0.Value.
            var newGridColumn = new QuasaRiaGridColumn
            {
                Tuple = header.Tuple,
                Caption = header.Caption,
                ColumnName = string.Format("{0}{1}", "Column",
                                           i),
            };
            newGridColumn.ClipboardContentBinding = new Binding(newGridColumn.ColumnName + ".Value");

            // A benchmark caption is used only when the benchmark has a header at the same
            // position. Extra columns get none.
            if (benchmarkColumnHeaders != null && columnOrdinal < benchmarkColumnHeaders.Count)
            {
                benchmarkCaption = benchmarkColumnHeaders[columnOrdinal].Caption;
            }

            // The templates are built from the header, the report formatting and the column's
            // position relative to the last column.
            newGridColumn.BuildTemplates(
                header,
                newGridColumn.Caption,
                benchmarkCaption,
                this.Report.Formatting,
                i, maxColumnOrdinal);

            this.ColumnCollection.Add(newGridColumn);
            i++;

            // The header's column caption may be an expression, so continue to
            // keep track of a simple column ordinal.
            columnOrdinal++;
        }

        // LastQueryResult is raised so bindings read the result again alongside the new column
        // set.
        this.RaisePropertyChanged(() => LastQueryResult);
    }

private void RebuildSelectionsInUseList()
    {
        SelectionsWithValues.Clear();

        // Only non-empty selections are listed. A selection whose dimension cannot be found is
        // logged and skipped.
        foreach (ISelection selection in Report.Selections.SelectionsInOrder().Where(s => !s.IsEmpty))
        {
            try
            {
                // Each view model is created with the simple control type.
                SelectionsWithValues.Add(
                    SelectionViewModel.Create(selection, Report, ControlType.Simple));
            }
            catch (InvalidOperationException)
            {
                this.logger.LogWarning($"Cannot find dimension for selection '{selection.DimensionNames}'.");
            }
        }
    }

        internal IEnumerable<ValidationMessage> ExecuteDrillThroughFromReport(DrillThroughEventArgs args)
    {
        // If the drill through throws, ExecuteSafely shows the error and the empty list is
        // returned.
        IEnumerable<ValidationMessage> result = new List<ValidationMessage>();
        ExecuteSafely(
            () =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    result = DrillThroughPlugin.DrillThroughFromReport(args, Report);
                    this.RefreshSelections();
                }

                // Selections are refreshed inside the wait cursor, then the report is run again
                // with the drill-through filters.
                this.RunReport();
            });

        return result;
    }

        #region Removing fields
private bool CanHideColumn()
    {
        bool result = false;
        // Hiding is refused for benchmark reports. The wrapper only guards the flag read.
        ExecuteSafely(() => { result = !this.IsBenchmark; });
        return result;
    }

        private void HideColumn()
    {
        ExecuteSafely(
            () =>
            {
                // The selected header is hidden on the report, and then the results and the column
                // cache are refreshed.
                this.Report.SetColumnVisibility(SelectedHeaderTuple, false);
                this.ClearResults();
                this.ReportChanged = true;
                this.VisibleColumnsChanged();
            });
    }

        private void UnhideColumn(object parameter)
    {
        ExecuteSafely(
            () =>
            {
                if (parameter != null)
                {
                    // The parameter must be a ColumnDefinition, typically one from HiddenColumns.
                    // A null parameter does nothing.
                    var column = (ColumnDefinition)parameter;
                    this.Report.SetColumnVisibility(column.Tuple, true);
                    this.ReportChanged = true;
                    this.ClearResults();
                    this.VisibleColumnsChanged();
                }
            });
    }

        /// <summary>
        /// A column can be removed only if it is a label column and this is not a benchmark report.
        /// </summary>
        private bool CanRemoveColumn()
    {
        var result = !this.IsBenchmark && this.SelectedColumnIsLabelColumn;

        // Check that removing the currently selected column will still leave data in the resultant report.
        if (result && !SelectedHeaderTuple.OfType<WhitespaceDimension>().Any())
        {
            // For example, rows Region, whitespace and Product count 2 non-whitespace dimensions,
            // so removal is allowed. Rows Region and whitespace count 1, so it is not.
            result = this.Report.DownAxis.Dimensions.Where(d => !(d is WhitespaceDimension)).Count() >
                     1;
        }

        return result;
    }

        private void RemoveColumn()
    {
        // Removal acts on the selected header tuple. The results and the column cache are
        // refreshed afterwards.
        this.Report.RemoveColumn(SelectedHeaderTuple);
        this.ClearResults();
        this.ReportChanged = true;
        this.VisibleColumnsChanged();
    }

        private void RemoveAllColumnsButThis()
    {
        // The report removes columns relative to the selected header. The follow-up is the same as
        // for a single removal.
        this.Report.RemoveAllColumnsButThis(SelectedHeaderTuple);
        this.ClearResults();
        this.ReportChanged = true;
        this.VisibleColumnsChanged();
    }

        #endregion

private void VisibleColumnsChanged()
    {
        // The cached definitions are reloaded from the report, because column edits can replace
        // the collection that the menu properties read.
        this.columnDefinitions = this.Report.ColumnDefinitions;

        // Update the context menu properties
        this.RaisePropertyChanged(() => HiddenColumns);
        this.RaisePropertyChanged(() => HasHiddenColumns);
        this.RaisePropertyChanged(() => CanHideCurrentColumn);
        this.RaisePropertyChanged(() => CanRemoveCurrentColumn);
        this.RaisePropertyChanged(() => ColumnMenuVisible);
        this.RaisePropertyChanged(() => this.SelectedColumnIsLabelColumn);
        this.RaisePropertyChanged(() => this.SelectedColumnIsValueColumn);
    }

private string GenerateReportStatistics()
    {
        var result = new StringBuilder();
        // ExecuteSafely keeps a formatting failure from breaking the run. The text built so far is
        // returned.
        ExecuteSafely(() =>
        {
            // If there is no result view, the count is formatted as empty text.
            result.AppendFormat(
                "{0} rows returned",
                LastQueryResult?.ResultsView?.Count);

            var statistics =
                LastQueryResult?.Statistics?.OfType<LastReportRunStatsitic>()
                               .FirstOrDefault();

            // For example, 120 rows and a report named Sales give 120 rows returned, followed by
            // the quoted name and the last run's short date and short time in the current culture.
            if (statistics != null)
            {
                // Format argument 0 is the last-run time, used as a short date and a short time.
                // Argument 1 is the report name.
                result.AppendFormat(
                    ".  \"{1}\" was last run on {0:d} at {0:t}.",
                    statistics.LastRun,
                    Report.Name);
            }
        });

        return result.ToString();
    }

private void ChangeCurrentColumnsMemberCaption(object parameter)
    {
        ExecuteSafely(
            () =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    // The parameter must be a CaptionType. Get creates the captions plugin if
                    // needed.
                    var captionType = (CaptionType)parameter;
                    Report.PluginManager.Get<CaptionsPlugin>().SetMemberCaption(this.SelectedHeaderTuple,
                                                                                new MemberCaption { CaptionType = captionType });

                    this.ReportChanged = true;
                    // Results are cleared, so the new caption type appears after the next run.
                    this.ClearResults();
                }
            });
    }

        private void CopyCurrentCellContentsToClipboard()
    {
        ExecuteSafely(
            () =>
            {
                try
                {
                    // Zeros are always copied, regardless of the grid's zero-hiding settings.
                    var zeroOverride = new ZeroHandling
                                           {
                                               ShowZerosInColumnTotals = true,
                                               ShowZerosInRowTotals = true,
                                               ShowZerosInDetailRows = true
                                           };

                    // Copy the cell contents using the cell view.
                    ClipboardHelper.CopyToClipboard(
                        CellFormatter.FormatCellValue(this.SelectedCell.Cell, zeroOverride));
                }
                catch (ClipboardUnavailableException)
                {
                    this.MessagePanelViewModel.SetWarning(
                        "Could not copy the cell's value to the clipboard: there was a problem accessing the Windows clipboard.");
                }
            });
    }

private void LoadDrillThroughCollection()
    {
        try
        {
            // On failure the previous list is kept and an error is shown. The visible list is
            // refreshed either way.
            this.drillThroughsForReport = DrillThroughMenuItemViewModelHelper
                                          .CreateDrillThroughMenuItems(Report, this.logger);
        }
        catch (Exception e)
        {
            this.messagePanelViewModel.SetError([e], "An unexpected error occurred while validating drill throughs.");
        }

        this.RefreshVisibleDrillThroughs();
    }

        private void RefreshVisibleDrillThroughs()
    {
        // The list is rebuilt from the drill throughs that apply to the selected cell's type. With
        // no selected cell it stays empty.
        this.DrillThroughCollection.Clear();
        this.logger.LogDebug($"Refreshing visible drill throughs.  Column type: '{SelectedCell?.CellType}'.");
        if (this.SelectedCell != null)
        {
            // Which items are visible depends on the selected cell. The helper filters the full
            // list for it.
            var visibleDrillThroughs = DrillThroughMenuItemViewModelHelper
            .VisibleDrillThroughs(this.drillThroughsForReport, this.SelectedCell
            .Cell);

            this.DrillThroughCollection.AddRange(visibleDrillThroughs);
        }

        this.logger.LogDebug(
            $"Finished refreshing visible drill throughs.  Column type: '{SelectedCell?.CellType}'.  Number of drill throughs: {this.DrillThroughCollection.Count}.");

        this.RaisePropertyChanged(() => DrillThroughEnabled);
    }

        private void CheckHasRuntimeEditableVariables()
    {
        var variablesPlugin = Report.PluginManager
                                    .GetIfExists<VariablesPlugin>();

        // Only an explicit true from the plugin sets the flag. A missing plugin gives false.
        this.SelectionsViewModel.HasRuntimeEditableVariables = variablesPlugin?.HasRuntimeEditableVariables() == true;
    }

private void CloseReport()
    {
        // Raised with empty arguments. With no subscribers, nothing happens.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

private void OnDownAxisAggregationChanged()
    {
        ExecuteSafely(
            () =>
            {
                // Both hierarchy properties are raised before the results are cleared.
                RaisePropertyChanged(() => AvailableActiveHierarchyTypes);
                RaisePropertyChanged(() => ActiveHierarchyType);
                this.ClearResults();
            });
    }

        /// <summary>
        /// For example, if the plugin stores CodeAndCaption for the selected header, only
        /// SelectedColumnDisplaysCodeAndCaption returns true.
        /// </summary>
        private bool CurrentColumnHasCaptionType(CaptionType captionType)
    {
        // With no stored member caption, a type matches only when it equals the default
        // MemberCaption type.
        var result = captionType == new MemberCaption().CaptionType;

        ExecuteSafely(() =>
        {
            if (this.HasSelectedHeaderTuple)
            {
                var captionsPlugin = Report.PluginManager.GetIfExists<CaptionsPlugin>();
                if (captionsPlugin != null)
                {
                    var caption = captionsPlugin.GetMemberCaption(this.SelectedHeaderTuple);
                    if (caption != null)
                    {
                        result = caption.CaptionType == captionType;
                    }
                }
            }
        });

        return result;
    }

        #region Whitespace
private void AddWhitespaceColumn()
    {
        ExecuteSafely(
            () =>
            {
                var column = GetCurrentColumnDefinition();
                if (column != null)
                {
                    // The whitespace column goes just after the current column. A current ordinal
                    // of 4 inserts at 5.
                    AddWhitespaceColumn(column.Ordinal + 1);
                }
            });
    }

        private void AddWhitespaceColumn(int ordinal)
    {
        // The report inserts the column at that ordinal. The column cache is reloaded after the
        // results are cleared.
        this.Report.AddWhitespaceColumn(ordinal);
        this.ClearResults();
        this.VisibleColumnsChanged();
        this.ReportChanged = true;
    }

        #endregion

private void AddDownDimension(Dimension dimension, int ordinal)
    {
        ExecuteSafely(
            () =>
            {
                Member measureMember = null;
                // Unless advanced features are on, a measure presented as an attribute dimension
                // is added to the Measure filter instead of to the rows.
                if (!IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false))
                {
                    // A non-null member means the dimension is a measure presented as an attribute
                    // dimension.
                    measureMember = MemberUtils.CheckForMeasureAsAttibuteDim(dimension);
                }

                if (measureMember != null)
                {
                    // Filter on Measure instead of placing in Down axis.
                    SingleDimensionSelection newSelection = this.Report.Selections.MeasuresSelection();
                    // The measures selection is fetched from the report, extended with the member
                    // and stored back.
                    newSelection.Add(measureMember);
                    this.Report.Selections.SetSelection(newSelection);
                    this.UpdateUIOnDimensionsChange();

                    // And tell the user.
                    this.MessagePanelViewModel.SetInfo(
                        $"{((AttributeDimension)dimension).ColumnName} is a Measure, so it has been added to the Measure filter. " +
                        "If you really want to add it is a Down Column, select 'File->Options->Advanced' and then repeat this action.",
                        true);
                }
                else if (dimension is WhitespaceDimension)
                {
                    // Whitespace dimensions take the whitespace-column path at the same ordinal.
                    this.AddWhitespaceColumn(ordinal);
                }
                else
                {
                    // Any other dimension is inserted into the rows at the given ordinal.
                    this.Report.AddDimension(dimension, ordinal);
                }

                // These run for every branch, including the measure-filter branch, which already
                // refreshed the UI.
                this.ClearResults();
                this.VisibleColumnsChanged();
                this.ReportChanged = true;
            }
        );
    }

        private void RemoveAcrossDimension(object parameter)
    {
        ExecuteSafely(
            () =>
            {
                // The parameter must be a DimensionViewModel. Its dimension is removed from the
                // across set and the null-column set, and the rows stay as they are.
                Dimension dim = ((DimensionViewModel)parameter).Dimension;
                IEnumerable<Dimension> acrossDims = this.Report.AcrossAxis.Dimensions.Except(new[] { dim });
                IEnumerable<Dimension> nullColumnDimensions =
                    this.Report.AcrossAxis.DimensionsAllowingNullColumns.Except(new[] { dim });

                this.Report.Pivot(
                    acrossDims,
                    this.Report.DownAxis.Dimensions,
                    nullColumnDimensions,
                    this.Report.AcrossAxis.AllowedColumns);

                this.ClearResults();
                this.VisibleColumnsChanged();
                this.ReportChanged = true;
            }
        );
    }

        private void PivotDimensionAcross()
    {
        ExecuteSafely(
            () =>
            {
                // Find the dimension to work with
                Dimension selectedDimension = SelectedHeaderTuple.OfType<Dimension>().FirstOrDefault();
                // The first dimension in the header tuple is the one moved. A tuple with no
                // dimension gets an info message.
                if (selectedDimension == null)
                {
                    this.MessagePanelViewModel.SetInfo(
                        "Could not find a field to pivot across.",
                        true);
                    return;
                }

                // Inserting at index 0 makes the moved dimension the first across dimension. For
                // across [Year] and rows [Region, Product], pivoting Region gives across [Region,
                // Year] and rows [Product].
                var acrossDimensions = this.Report.AcrossAxis.Dimensions.ToList();
                if (acrossDimensions.Contains(selectedDimension))
                {
                    this.MessagePanelViewModel.SetInfo(
                        $"{selectedDimension.Caption} is already pivoted across.",
                        true);
                    return;
                }

                // Get the Report Dimensions that are pivoted across
                acrossDimensions.Insert(0, selectedDimension);

                // Get the Report Dimensions that are pivoted down
                IEnumerable<Dimension> downDimensions = this.Report.DownAxis.Dimensions.Except(
                    new[] { selectedDimension });

                // The null-column dimensions and the allowed columns are passed through unchanged.
                this.Report.Pivot(
                    acrossDimensions,
                    downDimensions,
                    this.Report.AcrossAxis.DimensionsAllowingNullColumns,
                    this.Report.AcrossAxis.AllowedColumns);

                this.ClearResults();
                this.VisibleColumnsChanged();
                this.ReportChanged = true;
            }
        );
    }

        private void PivotDimensionDown(object parameter)
    {
        ExecuteSafely(
            () =>
            {
                // The parameter must be a DimensionViewModel. A dimension already in the rows gets
                // only an info message.
                Dimension dim = ((DimensionViewModel)parameter).Dimension;
                var down = this.Report.DownAxis.Dimensions.ToList();
                if (down.Contains(dim))
                {
                    this.MessagePanelViewModel.SetInfo(
                        $"{dim.Caption} is already pivoted down.",
                        true);
                    return;
                }

                // The dimension is appended as the innermost row dimension and removed from the
                // across and null-column sets.
                down.Add(dim);
                IEnumerable<Dimension> acrossDims = this.Report.AcrossAxis.Dimensions.Except(new[] { dim });
                IEnumerable<Dimension> nullColumnDimensions =
                    this.Report.AcrossAxis.DimensionsAllowingNullColumns.Except(new[] { dim });
                this.Report.Pivot(
                    acrossDims,
                    down,
                    nullColumnDimensions,
                    this.Report.AcrossAxis.AllowedColumns);

                this.ClearResults();
                this.VisibleColumnsChanged();
                this.ReportChanged = true;
            }
        );
    }

private void ClearAllColumnSorts()
    {
        ExecuteSafely(
            () =>
            {
                // Sorts are cleared on the report and in the cached definitions, so the menu flags
                // read correctly before the cache is reloaded.
                this.Report.ClearAllColumnSorts();
                columnDefinitions.ForEach(c => c.SortOrder = SortOrder.Unspecified);
                this.ClearResults();
                this.ReportChanged = true;
                this.RefreshSortOrderProperties();
            });
    }

        private void SortCurrentColumn(SortOrder sortOrder)
    {
        ExecuteSafely(
            () =>
            {
                var column = GetCurrentColumnDefinition();
                if (column != null)
                {
                    // The cached definition is updated as well as the report, so the sort menu
                    // state is correct before the next reload.
                    column.SortOrder = sortOrder;
                }

                // The report's sort is set from the selected header tuple even when no cached
                // definition matched it.
                this.Report.SetColumnSort(
                    SelectedHeaderTuple,
                    sortOrder);

                this.ClearResults();
                this.ReportChanged = true;
                this.RefreshSortOrderProperties();
            }
        );
    }

        private ColumnDefinition GetCurrentColumnDefinition()
    {
        ColumnDefinition result = null;
        if (this.HasSelectedHeaderTuple)
        {
            // Matches by tuple equality. The result is null when no header is selected or nothing
            // matches.
            result = columnDefinitions.FirstOrDefault(c => c.Tuple == SelectedHeaderTuple);
        }

        return result;
    }

        private void RefreshSortOrderProperties()
    {
        // Raised after any sort change, so the menu checks and separators follow the new state.
        this.RaisePropertyChanged(() => this.AnyColumnsHaveSorting);
        this.RaisePropertyChanged(() => this.CurrentColumnNotSorted);
        this.RaisePropertyChanged(() => this.CurrentColumnSortedAscending);
        this.RaisePropertyChanged(() => this.CurrentColumnSortedDescending);
        this.RaisePropertyChanged(() => this.DisplaySortContextMenuSeparator);
        this.RaisePropertyChanged(() => this.DisplaySortingContextMenu);
    }

        /// <summary>
    ///     Edits the calculated dimension of the selected column.
    /// </summary>
    private void EditCalculatedDimension()
    {
        ExecuteSafely(
            () =>
            {
                // The first calculated dimension in the header tuple is opened in the dialog.
                var calcDimension = SelectedHeaderTuple.OfType<CalculatedDimension>().FirstOrDefault();
                if (calcDimension == null)
                {
                    this.MessagePanelViewModel.SetInfo(
                        "Could not find a calculated dimension to edit.",
                        true);

                    return;
                }

                this.ShowCalculatedDimensionsDialogInternal(calcDimension);
            });
    }

        /// <summary>
    ///     Shows the calculated members dialog internal.
    /// </summary>
    private void ShowCalculatedMembersDialogInternal()
    {
        using (new QuasaRiaWaitCursor())
        {
            var calcView = IocContainer.Instance.Get<CalculatedMembersView>();
            calcView.ViewModel.SetReport(Report);
            var ioc = IocContainer.Instance;
            var uiFactory = ioc.Get<UIFactory>();

            var result = false;
            // A failed save reopens the dialog with the user's edits kept. Cancel ends the loop
            // without saving.
            while (!result)
            {
                if (uiFactory.ShowModalView(calcView, "Calculations", calcView.ViewModel.Validate,
                                            calcView.ViewModel.ValidationSelection, ResizeMode.CanResize, true))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        result = calcView.ViewModel.Save();
                        if (result)
                        {
                            this.ReportChanged = true;
                            this.UpdateUIOnDimensionsChange();
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
        }
    }

        private void ShowCalculatedDimensionsDialogInternal(CalculatedDimension calcDimToEdit)
    {
        using (new QuasaRiaWaitCursor())
        {
            var calcDimView = IocContainer.Instance.Get<CalculatedDimensionsView>();
            calcDimView.ViewModel.SetReport(Report);
            // A non-null argument preselects that calculated dimension. Null opens the dialog with
            // none chosen.
            if (calcDimToEdit != null)
            {
                calcDimView.ViewModel.SelectCalculatedDimension(calcDimToEdit);
            }

            var ioc = IocContainer.Instance;
            var uiFactory = ioc.Get<UIFactory>();

            var result = false;
            while (!result)
            {
                if (uiFactory.ShowModalView(calcDimView,
                                            "Calculated Fields",
                                            calcDimView.ViewModel.Validate,
                                            calcDimView.ViewModel.ValidationSelection,
                                            ResizeMode.CanResize,
                                            true))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        result = calcDimView.ViewModel.Save();
                        if (result)
                        {
                            this.ReportChanged = true;
                            this.UpdateUIOnDimensionsChange();
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
        }
    }

        private void AddDimensionToSelections()
    {
        ExecuteSafely(
            () =>
            {
                // First throws when the header tuple has no dimension. ExecuteSafely then shows
                // the error.
                Dimension selectedDimension = SelectedHeaderTuple.OfType<Dimension>().First();
                this.AddDimensionToSelections(selectedDimension);
            });
    }

        internal void AddDimensionToSelections(Dimension dimension)
    {
        Member measureMember = null;
        // Unless advanced features are enabled, a measure presented as an attribute dimension is
        // refused with an info message.
        if (!IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false))
        {
            measureMember = MemberUtils.CheckForMeasureAsAttibuteDim(dimension);
        }

        if (measureMember != null)
        {
            // And tell the user.
            this.MessagePanelViewModel.SetInfo(
                $"{((AttributeDimension)dimension).ColumnName} is a Measure, so you probably don't mean to filter on it. " +
                "If you really want to do this, select 'File->Options->Advanced' and then repeat this action.",
                true);

            return;
        }

        SelectionCollection selections = this.Report.Selections;
        ISelection selection = selections.GetSelection(dimension);

        // GetSelection may return an existing selection or a new one. Either way it is made
        // visible and stored, and the filter bar is rebuilt.
        selection.Visible = true;
        selections.SetSelection(selection);
        var selectionVMs = selections.SelectionsInOrder();

        // The filter bar is reset from the report's selections in order.
        this.SelectionsViewModel.SetSelections(selectionVMs);
    }

/// <summary>
    ///     Sets the hierarchies on the <see cref="Report" />.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    /// <returns>True if any hierarchy changes were saved.</returns>
    private bool SetHierarchies(HierarchiesViewModel viewModel)
    {
        viewModel.RequiresNotNull("viewModel");

        // Save returns whether anything changed. Only then is the report marked changed and
        // refreshed.
        var changed = viewModel.Save();
        if (changed)
        {
            this.ReportChanged = true;
            this.RefreshSelections();
            this.ClearResults();
        }

        return changed;
    }

        #region Hierarchies
private void ExpandCollapseHierarchyRows(object parameter)
    {
        ExecuteSafely(
            () =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    if (parameter != null)
                    {
                        // The parameter must be a DataCellViewModel. A cell that is not an
                        // expand/collapse cell is ignored.
                        var dataCellModel = (DataCellViewModel)parameter;
                        DataCellView targetCell = dataCellModel.Cell as DataCellView;
                        if (targetCell != null && targetCell.IsExpandCollapseColumn)
                        {
                            // Collapsing only refreshes the expanded state. Expanding also
                            // rebuilds the visible rows and rebinds the grid, because more rows
                            // appear.
                            targetCell.IsExpanded = !targetCell.IsExpanded;
                            this.gridResults.RefreshExpandedState(dataCellModel);

                            // If a row has just been expanded or collapsed we can expect to be
                            // changing the number of visible rows, so force the grid to redraw
                            // the cells by resetting the ItemsSource.
                            if (targetCell.IsExpanded)
                            {
                                // This will reset the original results from the Report results and then
                                // reapply the row virtualization/paging.
                                gridResults.UpdateVisibleRows();

                                // Reset the ItemsSource by forcing the grid to refresh
                                // itself from the GridResults data binding.
                                this.RaisePropertyChanged(() => this.GridResults);
                            }
                        }
                    }
                }
            });
    }

        private void CalculateHierarchyDepth()
    {
        ExecuteSafely(
            () =>
            {
                // The list is rebuilt after each completed run from the new result's hierarchy
                // depths, sorted in ascending order. For example, raw depths 2, 0 and 1 give menu
                // levels 1, 2 and 3.
                this.ExpandCollapseDepths.Clear();
                foreach (var depth in ExpandCollapseHelper
                                      .CalculateHierarchyDepths(this.LastQueryResult)
                                      .OrderBy(d => d))
                {
                    // Depths are shown one-based. A raw depth of 0 becomes menu level 1, and
                    // ExpandCollapseToDepth subtracts 1 again.
                    this.ExpandCollapseDepths.Add(new HierarchyDepth(depth + 1));
                }

                this.RaisePropertyChanged(() => this.CanExpandCollapseRows);
            }
        );
    }

        private void ExpandCollapseToDepth(object parameter)
    {
        ExecuteSafely(
            () =>
            {
                // Expand or contract the hierarchy columns to the nearest integral of the chosen depth.
                var depth = ((HierarchyDepth)parameter).Depth - 1;
                // No ordinals means the result has no expand/collapse columns, so nothing changes.
                var expandCollapseColumnOrdinals = ExpandCollapseHelper.GetExpandCollapseColumnOrdinals(LastQueryResult);
                if (expandCollapseColumnOrdinals.Any())
                {
                    // Every row in ResultsView is visited, and each expand/collapse cell's state
                    // is set from its depth.
                    foreach (var rowView in lastQueryResult.ResultsView)
                    {
                        foreach (var columnOrdinal in expandCollapseColumnOrdinals)
                        {
                            var cell = rowView.Cell(columnOrdinal);
                            // A cell is expanded when its depth is below the target. For example,
                            // menu level 3 expands depths 0 and 1 and collapses depths from 2
                            // down.
                            cell.IsExpanded = cell.Depth < depth;
                        }
                    }

                    gridResults.RefreshExpandedState();

                    // If a row has just been expanded or collapsed we can expect to be
                    // changing the number of visible rows, so force the grid to redraw
                    // the cells by resetting the ItemsSource.
                    // This will reset the original results from the Report results and then
                    // reapply the row virtualization/paging.
                    this.gridResults.UpdateVisibleRows();

                    // Reset the ItemsSource by forcing the grid to refresh
                    // itself from the GridResults data binding.
                    this.RaisePropertyChanged(() => this.GridResults);
                }
            });
    }

        private void CheckForHierarchyWarningConditions()
    {
        var hierarchies = this.Report.PluginManager.GetIfExists<HierarchiesPlugin>();
        if (hierarchies != null)
        {
            // Only one warning is shown. An active hierarchy missing from the rows takes priority
            // over expand/collapse being disabled.
            if (hierarchies.IsHierarchyActiveButNotInGrid())
            {
                var dimension = hierarchies.ActiveHierarchy().GetDimension();
                MessagePanelViewModel.SetInfo(
                    $"The report is set to use a hierarchy but the dimension '{dimension.Caption}' of the " +
                    "active hierarchy is not in the rows, so can't be displayed.",
                    true);
            }
            else if (hierarchies.ExpandCollapseDisabledDueToColumnsOnRight())
            {
                MessagePanelViewModel.SetInfo(
                    "Expand / Collapse has been disabled because there are label columns to the right of the hierarchy column.",
                    true);
            }
        }
    }
        #endregion

        private void InjectReportPathHandler()
    {
        // Get creates the title plugin if it is absent. The handler is a closure over this view
        // model, so it reads FullFolderPath and ReportName when it is called, not when it is
        // injected.
        var reportTitle = this.Report.PluginManager.Get<ReportTitlePlugin>();

        Func<string> pathFunction = () =>
        {
            string result = string.Empty;

            // Path can be the text in the report header.
            if (fullFolderPath == null)
            {
                result = $@"\Report Templates\{ReportName}";
            }
            else
            {
                result = $@"\{FullFolderPath}\{ReportName}";
            }

            return result;
        };

        reportTitle.AddExternalTokenHandler(TitleToken.ReportName, pathFunction);
    }

        private void RefreshReportTitle()
    {
        // The handler is injected only when the title plugin already exists. The Get call in
        // InjectReportPathHandler would otherwise create the plugin.
        if (this.Report.PluginManager.GetIfExists<ReportTitlePlugin>() != null)
        {
            this.InjectReportPathHandler();
        }

        this.ReportTitleViewModel.Update();
        RaisePropertyChanged(() => TextToDisplay);
    }

/// <summary>
    ///     Launches with the default application.
    /// </summary>
    /// <param name="fileName">Name of the file. This is the fully qualified path name.</param>
    /// <param name="fileType">Type of the file.</param>
    private void LaunchDefaultApplicationForFileType(string fileName, string fileType)
    {
        // Try to open the file with its default application.
        try
        {
            // Any exception from starting the process becomes an info message that names the file
            // type.
            Process.Start(fileName);
        }
        catch (Exception e)
        {
            this.MessagePanelViewModel.SetInfo(
                $"Can't launch default application for {fileType} files : " + e.Message,
                true);
        }
    }

        /// <summary>
        /// QuasaRia exceptions go to the dedicated handler. Everything else is logged and shown as
        /// an error, so these actions never throw into WPF bindings or commands.
        /// </summary>
        private void ExecuteSafely(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex) when (ex.IsExceptionOfType<QuasaRiaException>())
        {
            MessagePanelWriter.HandleQuasaRiaException(ex, this.MessagePanelViewModel, this.logger);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            this.MessagePanelViewModel.SetError([ex]);
        }
    }

        private void ShowErrorDialog(IEnumerable<Exception> exceptions)
    {
        // Invoke runs the update on the application's dispatcher and waits for it to finish.
        System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(
                () =>
                {
                    this.MessagePanelViewModel.SetError(exceptions);
                }));
    }

        /// <summary>
        /// Called directly and also as the runner's progress callback through
        /// ReportRunNotifyProgress.
        /// </summary>
        private void UpdateReportStatus(string statusText)
    {
        // The status is set synchronously on the current thread's dispatcher.
        Dispatcher.CurrentDispatcher.Invoke(
            new Action(
                () =>
                {
                    this.ReportStatus = statusText;

                    // Sleep rather than yield to let the binding updates complete.
                    Thread.Sleep(1);
                }));
    }

private void ViewColumnDetails()
    {
        ExecuteSafely(
            () =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    // Details need a definition that matches the selected header. Otherwise
                    // nothing opens.
                    var column = GetCurrentColumnDefinition();
                    if (column != null)
                    {
                        var detailsView = IocContainer.Instance.Get<ColumnDetailsView>();
                        detailsView.ViewModel.SetColumn(column, Report.Schema, Report.CubeUniqueName);
                        var ioc = IocContainer.Instance;
                        var uiFactory = ioc.Get<UIFactory>();

                        uiFactory.ShowModalView(detailsView, "Column Details",
                                                null, null, null, false, ResizeMode.CanResize, false);
                    }
                }
            });
    }

        private void ViewCalcErrors()
    {
        ExecuteSafely(
            () =>
            {
                var statusView = new ReportStatusView();
                // Uses the same statistics view as ShowReportStatistics, limited to calculation
                // errors.
                statusView.ViewModel.ShowCalculationErrorsOnly = true;
                statusView.ViewModel.RefreshStatistics(Report, LastQueryResult.Statistics);
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                uiFactory.ShowModalView(statusView, "Calculation Errors",
                                        null, null, null, false, ResizeMode.CanResize, false);
            });
    }

        /// <summary>
        /// The design panel is refreshed before results and selections are rebuilt from the
        /// report's current dimensions.
        /// </summary>
        private void UpdateUIOnDimensionsChange()
    {
        this.ReportDesignViewModel.Refresh();
        this.ClearResults();
        this.VisibleColumnsChanged();
        // RefreshSelections clears the results again and rebuilds the in-use list and the filter
        // bar from the report's selections.
        this.RefreshSelections();
    }
}
