using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Bars;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.UI.WPF.Application.Layout;
using QuasaRia.UI.WPF.Application.ViewModels;
using QuasaRia.UI.WPF.Application.ViewModels.Reports.Results;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Converters;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using Microsoft.Extensions.Logging;
using Serilog;

namespace QuasaRia.UI.WPF.Application
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : RibbonWindow {

        #region Private Variables

        /// <summary>
        /// Backing field for ViewModel; the event handlers read it directly and assume it has been
        /// set before any of them fire.
        /// </summary>
        private MainWindowViewModel viewModel;

        #endregion Private Variables

        #region Properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public MainWindowViewModel ViewModel {
            get {
                return this.viewModel;
            }

            set {
                // Setting the DataContext together with the field keeps the XAML bindings and the
                // code-behind looking at the same view model instance.
                this.viewModel = value;
                DataContext = this.viewModel;
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow() {
            // InitializeComponent must run first so that named elements and the XAML event hookups
            // exist before the subscriptions below.
            InitializeComponent();
           
            // On MainWindow-Construct subscribe to the 
            // UnhandledException Event of the
            // Current AppDomain.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.OnUnhandledError);
            // Only terminating errors close the window; the Closing handler below then runs as it
            // would for any other close.
            this.Closing += this.MainWindow_Closing;
            this.Closed += this.MainWindow_Closed;

            // Done once per window construction; it changes a process-wide static, so it affects
            // every menu and popup in the application.
            SetDropDownMenuAlignment();

            // Registers this window with the UI factory so that dialogs it shows later can be
            // owned by the main window.
            IocContainer.Instance.Get<UIFactory>().PushMainWindow(this);

            // WPF bindings format numbers and dates with en-US by default; this makes them use the
            // user's current culture instead.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Called on Unhandled Error.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnUnhandledError(object sender, UnhandledExceptionEventArgs e) {
            ILogger<MainWindow> logger = IocContainer.Instance.Get<ILogger<MainWindow>>();
            // ExceptionObject is typed as object; the cast assumes that only Exception instances
            // are thrown.
            Exception ex = (Exception)e.ExceptionObject;

            // When IsTerminating is true the process ends after this handler returns, so the
            // message box is the user's last chance to see why.
            if (e.IsTerminating) {
                string message = "The application is shutting down due to an unhandled error.";
                logger.LogCritical(ex, message);
                Dispatcher.Invoke(new Action(() => {
                    IocContainer.Instance.Get<UIFactory>().ShowMessageBox(message, "Shutting Down", MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                }));
            } else {
                logger.LogError(ex, "An unhandled exception was caught.");
            }
        }

        /// <summary>
        /// Executes the specified action safely.
        /// </summary>
        /// <param name="action">The action.</param>
        private void ExecuteSafely(Action action) {
            try {
                // CatalogValidationException is caught first because it carries a list of
                // validation errors that are each logged before the dialog is shown. Any other
                // exception is logged with its message and shown as-is.
                action.Invoke();
            } catch (CatalogValidationException ex) {
                ILogger<MainWindow> logger = IocContainer.Instance.Get<ILogger<MainWindow>>();
                foreach (string error in ex.ValidationErrors) {
                    logger.LogError("Catalog Validation Error " + error);
                }
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            } catch (Exception ex) {
                IocContainer.Instance.Get<ILogger<MainWindow>>().LogError(ex, ex.Message);
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Sets the drop down menu alignment so that dock tabs are not covered by a context menu
        /// on the PlanningView.
        /// https://stackoverflow.com/a/8858357
        /// https://social.msdn.microsoft.com/Forums/en-US/e13b410e-6d54-49a5-a71a-9561fed32c5c/contextmenu-placement-using-mvvm-and-style?forum=wpf
        /// </summary>
        private static void SetDropDownMenuAlignment() {
            // This reflects into a private static field of SystemParameters. GetField returns null
            // if the field is absent, and the SetValue call below would then throw inside the
            // constructor.
            FieldInfo f1 = typeof(SystemParameters).GetField("_menuDropAlignment",
                           BindingFlags.NonPublic | BindingFlags.Static);

            // false means left-aligned drop-downs, so menus open to the right of their target and
            // do not cover the dock tabs regardless of the user's handedness setting.
            f1.SetValue(null, false);
        }

        /// <summary>
        /// Handles the CanExecute event of the CommandBinding control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs" /> instance containing the event data.</param>
        private void CanExitApplication(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles the Executed event of the CommandBinding control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs" /> instance containing the event data.</param>
        private void ExitApplication(object sender, ExecutedRoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Called when one or more cells are selected in the grid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectedCellsChangedEventArgs"/> instance containing the event data.</param>
        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Only a selection change that adds exactly one cell becomes the selected cell; a
            // range selection passes null, which clears the selected cell.
            DataCellViewModel selectedCell = GetSelectedDataCellView(e.AddedCells);
            BuildSummingMessage((DataGrid)sender);
            // When selectedCell is null, the header tuple is also passed as null.
            ViewModel.ActiveReport.SetSelectedCell(selectedCell, selectedCell?.HeaderTuple);
        }

        /// <summary>
        /// Gets the grid cell if it is the only cell in the selection.
        /// </summary>
        /// <param name="cells">The cells.</param>
        /// <returns>The grid cell.</returns>
        private DataCellViewModel GetSelectedDataCellView(IList<DataGridCellInfo> cells) {
            if (cells.Count == 1) {
                return GetDataCellView(cells[0]);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Gets the DataCellViewModel of the specified data grid cell.
        /// </summary>
        /// <param name="gridCell">The grid cell.</param>
        /// <returns>The data cell view model.</returns>
        private DataCellViewModel GetDataCellView(DataGridCellInfo gridCell) {
            if (gridCell.Item is ResultsRowViewModel dataRow) {
                // The model index is parsed from the column name, e.g. "Column12" gives 12, rather
                // than taken from DisplayIndex, so the mapping survives column reordering. A name
                // without a numeric suffix throws FormatException.
                int index = Convert.ToInt32(((QuasaRiaGridColumn)gridCell.Column).ColumnName.Replace("Column", string.Empty));
                return dataRow.Cell(index);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Builds the summing message based on the value of the selected cells in the grid.
        /// </summary>
        /// <param name="grid">The grid.</param>
        private void BuildSummingMessage(DataGrid grid) {
            string sms = string.Empty;
            // A single selected cell produces an empty message, which clears any summary left from
            // a previous selection.
            if (grid.SelectedCells.Count > 1) {
                List<decimal> numbers = new List<decimal>();
                int numericCount = 0;
                foreach (var cell in grid.SelectedCells) {
                    // Rows hidden by collapse can still be inside the selection; they are skipped
                    // so the totals only reflect what the user sees.
                    if (((ResultsRowViewModel)cell.Item).RowVisible) {
                        Variant varValue = GetDataCellView(cell).Cell.VariantValue;
                        if (varValue.IsNumberType) {
                            // Zero values are left out of both the sum and the count. For example,
                            // the cells 5, 0 and "abc" give numbers {5} and a count of 2.
                            if (!varValue.IsZero) {
                                decimal decValue = varValue.GetValueAsDecimal();
                                numbers.Add(decValue);
                                numericCount++;
                            }
                        } else if (varValue.HasValue && varValue.GetValueAsString() != string.Empty) {
                            // Non-empty text adds to the count but not to the sum.
                            numericCount++;
                        }
                    }
                }
                // With exactly two numbers the absolute difference is also shown. For example, 7
                // and 10 give Sum: 17.00, Diff: ±3.00. When the difference is zero the "±" sign is
                // left off.
                if (numbers.Count == 2) {
                    decimal diffVal = Math.Abs(numbers[0] - numbers[1]);
                    string diff = (diffVal == decimal.Zero) ? string.Empty : "±";
                    sms = string.Format("Sum: {0:N}   Diff: {1}{2:N}   Count: {3}", numbers.Sum(), diff, diffVal, numericCount);
                } else if (numbers.Count > 1) {
                    sms = string.Format("Sum: {0:N}   Count: {1}", numbers.Sum(), numericCount);
                } else if (numericCount > 1) {
                    // When there are fewer than two non-zero numbers but more than one non-empty
                    // cell, only the count is shown.
                    sms = string.Format("Count: {0}", numericCount);
                }
            }
            ViewModel.ActiveReport.SummingMessage = sms;
        }

        /// <summary>
        /// Called when [copying row clipboard content].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataGridRowClipboardEventArgs"/> instance containing the event data.</param>
        private void OnCopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // Header rows are copied only for multi-cell copies; a single-cell copy produces no
            // header line.
            if (e.IsColumnHeadersRow)
            {
                DataGrid grid = (DataGrid)sender;
                if (grid.SelectedCells.Count > 1)
                {
                    List<DataGridClipboardCellContent> newContents = new List<DataGridClipboardCellContent>();
                    foreach (DataGridClipboardCellContent oldContent in e.ClipboardRowContent)
                    {
                        // Use the unformatted header value instead of the formatted header in the data table format.
                        string content = ((QuasaRiaGridColumn)oldContent.Column).Caption;
                        // Classic Excel caveat: If a multi-line heading is copied, embedded newlines and carriage
                        // returns must be quoted as some versions of Excel paste it similar to a CSV format instead of
                        // the tab delimited format it is meant to use.
                        if (content.Contains("\r\n"))
                        {
                            // Only CRLF triggers the quoting. Embedded double quotes in the
                            // caption are not escaped.
                            content = "\"" + content + "\"";
                        }
                        DataGridClipboardCellContent newContent = new DataGridClipboardCellContent(oldContent.Item, oldContent.Column, content);
                        newContents.Add(newContent);
                    }
                    // The contents are rebuilt and swapped in after the loop because
                    // ClipboardRowContent cannot be modified while it is being enumerated.
                    e.ClipboardRowContent.Clear();
                    e.ClipboardRowContent.AddRange(newContents);
                }
                else
                {
                    e.ClipboardRowContent.Clear();
                }
            }
            else
            {
                // Hidden collapsed rows are dropped from the copy. This assumes every data row has
                // at least one cell, since First() throws on an empty list.
                ResultsRowViewModel row = (ResultsRowViewModel)e.ClipboardRowContent.First().Item;
                if (!row.RowVisible)
                {
                    e.ClipboardRowContent.Clear();
                }
            }
        }

        /// <summary>
        /// Called when [data grid mouse right button down].
        /// Sets the <see cref="DataGrid"/> as the active document; records the current cell and sets
        /// the selected cells to just the one the mouse is over.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnDataGridMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // Iteratively traverse the visual tree looking for a DataGridCell or DataGridColumnHeader.
                while (dep != null && !(dep is DataGridCell || dep is DataGridColumnHeader))
                {
                    // Clicks usually land on inner template elements such as a TextBlock, so the
                    // handler walks up the visual tree to the containing cell or header.
                    dep = VisualTreeHelper.GetParent(dep);
                }

                // If the click is on a DataGridCell or DataGridColumnHeader.
                if (dep != null)
                {
                    DataGrid dataGrid = (DataGrid)sender;
                    ReportViewModel report = (ReportViewModel)dataGrid.DataContext;
                    // The layout is forced so the cell is realised before the selection is
                    // replaced below.
                    dataGrid.UpdateLayout();

                    // The active document is switched to this grid's report, so the right-click
                    // context menu acts on the report that was clicked.
                    if (ViewModel.ActiveReport == null)
                    {
                        ViewModel.ActiveDocument = report;
                    }
                    else if (ViewModel.ActiveDocument != dataGrid.DataContext) {
                        ViewModel.ActiveDocument = report;
                    }

                    if (dep is DataGridColumnHeader) {
                        QuasaRiaGridColumn header = (QuasaRiaGridColumn)((DataGridColumnHeader)dep).Column;
                        ViewModel.ActiveReport.SetSelectedCell(null, header.Tuple);
                    }

                    if (dep is DataGridCell)
                    {
                        DataGridCell dataGridCell = dep as DataGridCell;
                        DataGridCellInfo dataGridCellInfo = new DataGridCellInfo(dataGridCell);
                        // The selection is replaced so the context menu acts on the cell under the
                        // mouse, not on an earlier range.
                        dataGrid.SelectedCells.Clear();
                        dataGrid.SelectedCells.Add(dataGridCellInfo);

                        // GetDataCellView parses the model index from the column name, so the
                        // mapping survives column reordering.
                        DataCellViewModel cell = GetDataCellView(dataGridCellInfo);
                        ViewModel.ActiveReport.SetSelectedCell(cell, cell.HeaderTuple);
                    }
                }
            } catch (Exception ex) {
                // Errors here are only logged, with no dialog, so a failed right-click never
                // interrupts the context menu.
                IocContainer.Instance.Get<ILogger<MainWindow>>().LogError(ex, "An unexpected error occurred while setting the selected cell on a right click action.");
            }
        }

        /// <summary>
        /// Called when a column is reordered in the data grid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataGridColumnEventArgs"/> instance containing the event data.</param>
        private void OnColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            ExecuteSafely(() => {
                ReportViewModel report = ViewModel.ActiveReport;
                if (report != null) {
                    DataGrid grid = (DataGrid)sender;
                    if (grid != null) {
                        Dictionary<OlapTuple, int> indexes = new Dictionary<OlapTuple, int>();
                        foreach (QuasaRiaGridColumn column in grid.Columns) {
                            // Keyed by tuple; if two columns share a tuple, the later column's
                            // index wins.
                            indexes[column.Tuple] = column.DisplayIndex;
                        }
                        report.UpdateColumnIndexes(indexes);
                    }
                }
            });
        }

        /// <summary>
        /// Called when the window is closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            // Cancelling running reports must happen before the reports are closed; answering No
            // aborts the whole shutdown.
            if (viewModel.OpenReports.Any(r => r.ReportInProgress)) {
                MessageBoxResult result = IocContainer.Instance.Get<UIFactory>().ShowMessageBox("There are reports in progress, are you sure you want to close QuasaRia?", "Reports in Progress", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes) {
                    ViewModel.OpenReports.ForEach(r => r.CancelRunningReport());
                } else {
                    e.Cancel = true;
                    return;
                }
            }

            // ToList takes a snapshot because CloseReport removes reports from OpenReports. The
            // first report that refuses to close (for example, an unsaved-changes prompt that is
            // cancelled) stops the window from closing, and reports already closed stay closed.
            foreach (ReportViewModel report in viewModel.OpenReports.ToList()) {
                if (!ViewModel.CloseReport(report.ContentId)) {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Called when the window is closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MainWindow_Closed(object sender, EventArgs e) {
            viewModel.Logout();
            // The Serilog flush runs last so that any log entries written during logout reach
            // their sinks.
            Log.CloseAndFlush();
        }

        /// <summary>
        /// Called when a dimension in the design view is double clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DimensionSelectedEventArgs"/> instance containing the event data.</param>
        private void OnDesignViewDimensionDoubleClicked(object sender, DimensionSelectedEventArgs e)
        {
            ExecuteSafely(() => ViewModel.ActiveReport.OnDesignViewDimensionDoubleClicked(e));
        }

        /// <summary>
        /// Called when the report title is double clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnReportTitleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExecuteSafely(() => ViewModel.ActiveReport.ShowReportTitleDialog());
        }

        /// <summary>
        /// Called when the expand and collapse button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnExpandCollapseClick(object sender, RoutedEventArgs e)
        {
            ExecuteSafely(() => {
                using (new QuasaRiaWaitCursor()) {
                    Button button = sender as Button;
                    RelayCommand command = ViewModel.ActiveReport.ExpandCollapseCommand;
                    if (command.CanExecute(button.CommandParameter)) {
                        // The expansion state is read before Execute changes it. Only an expand
                        // refreshes the grid, because newly shown child rows need re-rendering.
                        bool wasExpanded = ((DataCellViewModel)button.DataContext).IsExpanded;
                        command.Execute(button.CommandParameter);
                        if (!wasExpanded) {
                            UpdateGrid((DependencyObject)e.OriginalSource);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Called when the expand to depth button menu item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnExpandToDepthClick(object sender, RoutedEventArgs e)
        {
            RelayCommand command = viewModel?.ActiveReport?.ExpandToDepthCommand;
            if (command != null) {
                ExpandCollapseMenuItemClick(sender, command);
            }
        }

        /// <summary>
        /// Called when the expand all button menu item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnExpandAllClick(object sender, RoutedEventArgs e)
        {
            RelayCommand command = viewModel?.ActiveReport?.ExpandAllRowsCommand;
            if (command != null) {
                ExpandCollapseMenuItemClick(sender, command);
            }
        }

        /// <summary>
        /// Called when the collapse all button menu item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCollapseAllClick(object sender, RoutedEventArgs e)
        {
            RelayCommand command = viewModel?.ActiveReport?.CollapseAllRowsCommand;
            if (command != null) {
                ExpandCollapseMenuItemClick(sender, command);
            }
        }

        /// <summary>
        /// Called when an expand/collapse menu item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="command">The command to execute.</param>
        private void ExpandCollapseMenuItemClick(object sender, RelayCommand command)
        {
            ExecuteSafely(() => {
                using (new QuasaRiaWaitCursor()) {
                    MenuItem clickedItem = (MenuItem)sender;
                    if (command.CanExecute(clickedItem.CommandParameter)) {
                        command.Execute(clickedItem.CommandParameter);
                        // https://stackoverflow.com/a/3666274
                        ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(clickedItem);
                        if (parent is MenuItem) {
                            parent = ItemsControl.ItemsControlFromItemContainer(parent);
                        }
                        if (parent is ContextMenu context) {
                            UpdateGrid(context.PlacementTarget);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Updates the grid.
        /// </summary>
        /// <param name="dep">A Dependency Object contained in the grid.</param>
        private void UpdateGrid(DependencyObject dep) {
            // If no DataGrid ancestor is found, nothing is refreshed.
            while (dep != null && !(dep is DataGrid)) {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep != null) {
                ((DataGrid)dep).Items.Refresh();
            }
        }

        /// <summary>
        /// Registers the closed event handler on styling combobox upon it being loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void StylingComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((BarComboBox)sender).PopupClosed -= OnStylingDropDownClosed;
            ((BarComboBox)sender).PopupClosed += OnStylingDropDownClosed;
        }

        /// <summary>
        /// Called when the styling drop down is closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnStylingDropDownClosed(object sender, RoutedEventArgs e)
        {
            ExecuteSafely(() => {
                if (ViewModel.FormatCommands.ApplySelectedStylingCommand.CanExecute(ViewModel.ActiveReport)) {
                    ViewModel.FormatCommands.ApplySelectedStylingCommand.Execute(ViewModel.ActiveReport);
                }
            });
        }

        /// <summary>
        /// Called when main window is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void mainWindow_Loaded(object sender, RoutedEventArgs e) {
            // Add CopyReportNameCommand and CopyReportNameAndPathCommand to context menu on AvalonDock documents.
            dockManager.DocumentContextMenu.Items.Add(new System.Windows.Controls.MenuItem() {
                Header = "Copy Report Name",
                Command = ViewModel.CopyReportNameCommand
            });
            // This runs on each Loaded event, so a repeated load would add the menu items twice.
            dockManager.DocumentContextMenu.Items.Add(new System.Windows.Controls.MenuItem() {
                Header = "Copy Report Path & Name",
                Command = ViewModel.CopyReportPathNameCommand
            });
        }

        /// <summary>
        /// Sets the command bindings to register on the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The command bindings.</param>
        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value) {
            element?.SetValue(RegisterCommandBindingsProperty, value);
        }

        /// <summary>
        /// Gets the command bindings registered on the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The command bindings.</returns>
        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element) {
            if (element == null) {
                return null;
            }
            return (CommandBindingCollection)element.GetValue(RegisterCommandBindingsProperty);
        }

        /// <summary>
        /// Adds the new command bindings to the element's command bindings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            if (sender is UIElement element) {
                if (e.NewValue is CommandBindingCollection bindings) {
                    // Bindings are appended, never replaced; changing the value again keeps the
                    // earlier bindings.
                    element.CommandBindings.AddRange(bindings);
                }
            }
        }

        /// <summary>
        /// Called when a hyperlink in a cell is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCellHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            ExecuteSafely(() => {
                Hyperlink link = (Hyperlink)e.OriginalSource;
                try {
                    // Opens the link in the shell's default handler. A failure is shown as a
                    // warning in the message panel rather than as an error dialog.
                    Process.Start(link.NavigateUri.AbsoluteUri);
                } catch (Exception ex) {
                    ViewModel.MessagePanelViewModel.SetWarning(new Exception[] { ex }, string.Format("Could not launch '{0}'.", link.NavigateUri));
                }
            });
        }

        /// <summary>
        /// Called when the design view requests a dimension to be added to the selections.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DimensionSelectedEventArgs"/> instance containing the event data.</param>
        private void OnDesignViewAddDimensionToSelectionsRequested(object sender, DimensionSelectedEventArgs e)
        {
            ViewModel.AddDimensionToSelections(e.Dimension);
        }

        /// <summary>
        /// Zooms the results grid when the mouse wheel is turned while Ctrl is held.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void GridResults_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Ctrl with the wheel zooms and handles the event; plain wheel scrolling passes
            // through. Each notch changes the zoom by 10 in either direction.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                if (e.Delta != 0) {
                    viewModel.ZoomCommand.Execute(e.Delta > 0 ? "+10" : "-10");
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Attached property registering command bindings on an element.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty = DependencyProperty.RegisterAttached("RegisterCommandBindings", typeof(CommandBindingCollection), typeof(MainWindow), new PropertyMetadata(null, OnRegisterCommandBindingChanged));
    }
}
