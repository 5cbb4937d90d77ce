/*
 * View model for the report formatting screen. SetReport loads the report's formats into a master
 * Formats list and into per-kind lists for column, row and cell formats, and loads the default
 * formats into their own list. The commands add, delete, reorder, copy and paste items in those
 * lists. Each change to a kind list is mirrored in Formats. Save pushes every view model's edits
 * into its model and lets the library change tracker process default-format changes; only if that
 * reports no failures does it write Formats and DefaultFormats back into the report. SetReport
 * must run before any command or Save, because it sets the report and the tracker they read.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Cells;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Conditionals;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Settings;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.Formatting.Cells;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.Defaults;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Conditionals;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Formatting;
using QuasaRia.UI.WPF.Views.Library;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FFormat = QuasaRia.Core.Olap.Reports.Formatting.Format;

namespace QuasaRia.UI.WPF.ViewModels.Formatting
{
    /// <summary>
    /// Hosts the four formatting tabs. It keeps one selection per kind list, and each selection's
    /// Has flag is derived from the selection's field.
    /// </summary>
    public class FormattingViewModel : QuasaRiaViewModel
    {
        #region Constructors

        public FormattingViewModel()
        {
            // Every command below is built with this same Unsecured claim set.
            var claimTypes = new ClaimTypes().Unsecured;
            AddColumnFormatCommand = new RelayCommand("Add Column Format", claimTypes, (object p) => { AddColumnFormat(); });
            AddColumnHeaderFormatCommand = new RelayCommand("Add Column Header Format", claimTypes, (object p) => { AddColumnHeaderFormat(); });
            AddConditionalRowFormatCommand = new RelayCommand("Add Conditional Row Format", claimTypes, (object p) => { AddConditionalRowFormat(); });
            AddConditionalCellFormatCommand = new RelayCommand("Add Conditional Cell Format", claimTypes, (object p) => { AddConditionalCellFormat(); });
            DeleteFormatCommand = new RelayCommand("Delete Format", claimTypes, (object p) => { DeleteFormat(p); });
            // The move commands pass the current selection together with its kind list. The
            // can-execute check looks only at the item's position in that kind list, while the
            // execute side moves the item in both Formats and the kind list.
            MoveColumnFormatUpCommand = new RelayCommand("Move Column Format Up", claimTypes, (object p) => { MoveFormatUp(SelectedColumnFormat, ColumnFormats); }, (object p) => CanMoveFormatUp(SelectedColumnFormat, ColumnFormats));
            MoveColumnFormatDownCommand = new RelayCommand("Move Column Format Down", claimTypes, (object p) => { MoveFormatDown(SelectedColumnFormat, ColumnFormats); }, (object p) => CanMoveFormatDown(SelectedColumnFormat, ColumnFormats));
            MoveRowFormatUpCommand = new RelayCommand("Move Row Format Up", claimTypes, (object p) => { MoveFormatUp(SelectedRowFormat, RowFormats); }, (object p) => CanMoveFormatUp(SelectedRowFormat, RowFormats));
            MoveRowFormatDownCommand = new RelayCommand("Move Row Format Down", claimTypes, (object p) => { MoveFormatDown(SelectedRowFormat, RowFormats); }, (object p) => CanMoveFormatDown(SelectedRowFormat, RowFormats));
            MoveCellFormatUpCommand = new RelayCommand("Move Cell Format Up", claimTypes, (object p) => { MoveFormatUp(SelectedCellFormat, CellFormats); }, (object p) => CanMoveFormatUp(SelectedCellFormat, CellFormats));
            MoveCellFormatDownCommand = new RelayCommand("Move Cell Format Down", claimTypes, (object p) => { MoveFormatDown(SelectedCellFormat, CellFormats); }, (object p) => CanMoveFormatDown(SelectedCellFormat, CellFormats));
            ViewLibraryCommand = new RelayCommand("View Library", claimTypes, _ => ViewLibrary());

            // Reads the AdvancedFeaturesEnabled setting and passes false as the fallback; the
            // result is exposed for binding as DebuggingFeaturesEnabled.
            DebuggingFeaturesEnabled = IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false);

            // Copy is enabled only while a column format is selected. Paste is enabled only when
            // the clipboard helper reports data under fcClipboardIdentifier.
            CopyCommand = new RelayCommand("Copy", claimTypes, p => Copy(), p => CanCopy());
            PasteCommand = new RelayCommand("Paste", claimTypes, p => Paste(), p => CanPaste());
            ClipboardHelper.RegisterCommandBindings(this, CopyCommand, CopyCommand, PasteCommand);
        }

        #endregion Constructors

        #region Private Constants

        /// <summary>
        /// Clipboard key shared by Copy, CanPaste and Paste, so the three pair up through it.
        /// </summary>
        private const string fcClipboardIdentifier = "FCColumnFormatFormat";

        #endregion Private Constants

        #region Private Fields

        /// <summary>
        /// Set by SetReport and null before then. The add commands, Paste and Save all dereference
        /// it.
        /// </summary>
        private OlapReport report;

        private FormatViewModel selectedColumnFormat;

        private DefaultFormatViewModel selectedDefaultFormat;

        private RowFormatViewModel selectedRowFormat;

        private CellFormatViewModel selectedCellFormat;

        /// <summary>
        /// Tab index bound to the view; SetReport sets it from a VisibleTabs value cast to int.
        /// </summary>
        private int selectedTab;

        /// <summary>
        /// Created in SetReport from the loaded default formats. Save passes it the current
        /// DefaultFormats, and ViewLibrary hands it to the library view.
        /// </summary>
        private LibraryChangeTracker libraryChangeTracker;

        #endregion Private Fields

        #region Public Properties

        public bool DebuggingFeaturesEnabled { get; private set; }

        public bool HasSelectedColumnFormat => selectedColumnFormat != null;

        /// <summary>
        /// Notifies only when the reference actually changes, and raises HasSelectedColumnFormat
        /// with it because that flag is computed from the same field.
        /// </summary>
        public FormatViewModel SelectedColumnFormat
        {
            get => selectedColumnFormat;
            set
            {
                if (selectedColumnFormat != value)
                {
                    selectedColumnFormat = value;
                    RaisePropertyChanged(() => SelectedColumnFormat);
                    RaisePropertyChanged(() => HasSelectedColumnFormat);
                }
            }
        }

        /// <summary>
        /// Master list of every non-default format, in report order. Save passes this list, in its
        /// current order, to ReplaceAllFormats, so any add, delete or move that misses it never
        /// reaches the report.
        /// </summary>
        public ObservableCollection<FormatViewModel> Formats { get; } = new ObservableCollection<FormatViewModel>();

        /// <summary>
        /// Holds both ColumnFormatViewModel and ColumnHeaderFormatViewModel items. Code that needs
        /// just one kind filters the list with OfType.
        /// </summary>
        public ObservableCollection<FormatViewModel> ColumnFormats { get; } = new ObservableCollection<FormatViewModel>();

        public ObservableCollection<DefaultFormatViewModel> DefaultFormats { get; } = new ObservableCollection<DefaultFormatViewModel>();

        public bool HasSelectedDefaultFormat => selectedDefaultFormat != null;

        public DefaultFormatViewModel SelectedDefaultFormat
        {
            get => selectedDefaultFormat;
            set
            {
                if (selectedDefaultFormat != value)
                {
                    selectedDefaultFormat = value;
                    RaisePropertyChanged(() => SelectedDefaultFormat);
                    RaisePropertyChanged(() => HasSelectedDefaultFormat);
                }
            }
        }

        public ObservableCollection<RowFormatViewModel> RowFormats { get; } = new ObservableCollection<RowFormatViewModel>();

        public bool HasSelectedRowFormat => selectedRowFormat != null;

        /// <summary>
        /// Also raises SelectedRowFormatConditions, since that property reads the current
        /// selection.
        /// </summary>
        public RowFormatViewModel SelectedRowFormat
        {
            get => selectedRowFormat;
            set
            {
                if (selectedRowFormat != value)
                {
                    selectedRowFormat = value;
                    RaisePropertyChanged(() => SelectedRowFormat);
                    RaisePropertyChanged(() => HasSelectedRowFormat);
                    RaisePropertyChanged(() => SelectedRowFormatConditions);
                }
            }
        }

        /// <summary>
        /// Null when nothing is selected or when the selected row format is not a
        /// ConditionalRowFormatViewModel.
        /// </summary>
        public ConditionalFormatCollectionViewModel SelectedRowFormatConditions => (SelectedRowFormat as ConditionalRowFormatViewModel)?.FormatConditions;

        public ObservableCollection<CellFormatViewModel> CellFormats { get; } = new ObservableCollection<CellFormatViewModel>();

        public bool HasSelectedCellFormat => selectedCellFormat != null;

        public CellFormatViewModel SelectedCellFormat
        {
            get => selectedCellFormat;
            set
            {
                if (selectedCellFormat != value)
                {
                    selectedCellFormat = value;
                    RaisePropertyChanged(() => SelectedCellFormat);
                    RaisePropertyChanged(() => HasSelectedCellFormat);
                    RaisePropertyChanged(() => SelectedCellFormatConditions);
                }
            }
        }

        /// <summary>
        /// Null when nothing is selected or when the selected cell format is not conditional.
        /// </summary>
        public ConditionalFormatCollectionViewModel SelectedCellFormatConditions => (SelectedCellFormat as ConditionalCellFormatViewModel)?.FormatConditions;

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (selectedTab != value)
                {
                    selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);
                }
            }
        }

        /// <summary>
        /// Tab indices follow declaration order: DefaultColumnFormats is 0, ColumnFormats 1,
        /// RowFormats 2 and CellFormats 3. The tab order in the view must match this order.
        /// </summary>
        public enum VisibleTabs
        {
            DefaultColumnFormats,
            ColumnFormats,
            RowFormats,
            CellFormats
        }

        #endregion Public Properties

        #region Public Commands

        public RelayCommand MoveColumnFormatUpCommand { get; private set; }

        public RelayCommand MoveColumnFormatDownCommand { get; private set; }

        public RelayCommand MoveRowFormatUpCommand { get; private set; }

        public RelayCommand MoveRowFormatDownCommand { get; private set; }

        public RelayCommand MoveCellFormatUpCommand { get; private set; }

        public RelayCommand MoveCellFormatDownCommand { get; private set; }

        public RelayCommand AddColumnFormatCommand { get; private set; }

        public RelayCommand AddColumnHeaderFormatCommand { get; private set; }

        public RelayCommand AddConditionalRowFormatCommand { get; private set; }

        public RelayCommand AddConditionalCellFormatCommand { get; private set; }

        public RelayCommand DeleteFormatCommand { get; private set; }

        public RelayCommand CopyCommand { get; private set; }

        public RelayCommand PasteCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        #endregion Public Commands

        #region Public Methods

        /// <summary>
        /// Rebuilds all lists from the report, selects the first item of each kind and opens the
        /// requested tab.
        /// </summary>
        public void SetReport(OlapReport report, VisibleTabs activeTab = VisibleTabs.ColumnFormats)
        {
            Contract.RequiresNotNull(report, "report");
            this.report = report;

            // Clearing first lets the method be called again for another report without carrying
            // over old items.
            Formats.Clear();
            ColumnFormats.Clear();
            RowFormats.Clear();
            CellFormats.Clear();
            DefaultFormats.Clear();

            ReportFormatting reportFormatting = report.Formatting;

            // The type checks are separate ifs, not else-ifs. A view model whose type matches
            // several checks lands in each matching list, and one matching none stays only in
            // Formats.
            foreach (var format in reportFormatting.FormatsInOrder)
            {
                var vm = FormatViewModel.Create(format, report);
                Formats.Add(vm);
                if (vm is ColumnFormatViewModel columnFormatVM)
                {
                    ColumnFormats.Add(columnFormatVM);
                }
                if (vm is ColumnHeaderFormatViewModel columnHeaderFormatVM)
                {
                    ColumnFormats.Add(columnHeaderFormatVM);
                }
                if (vm is RowFormatViewModel rowFormatVM)
                {
                    RowFormats.Add(rowFormatVM);
                }
                if (vm is CellFormatViewModel cellFormatVM)
                {
                    CellFormats.Add(cellFormatVM);
                }
            }

            foreach (DefaultFormat defaultFormat in reportFormatting.DefaultFormats)
            {
                DefaultFormats.Add(DefaultFormatViewModel.Create(defaultFormat, report));
            }

            //check for a level default format on the active hierarchy
            OlapReport olapReport = report;
            // The null-conditionals mean the warning is skipped when the plugin is absent, when
            // there is no active hierarchy, when it is not a ParentChildHierarchy, or when it has
            // no LeafFormat.
            HierarchiesPlugin hierarchiesPlugin = olapReport.PluginManager.GetIfExists<HierarchiesPlugin>();
            ParentChildHierarchy activeHierarchy = hierarchiesPlugin?.ActiveHierarchy() as ParentChildHierarchy;
            var leafDefault = activeHierarchy?.LeafFormat;
            if (leafDefault != null)
            {
                MessagePanelViewModel.SetWarning("The active hierarchy has a leaf level format applied which will override any formats defined here. The leaf format can be removed in the Hierarchies screen.");
            }

            // FirstOrDefault leaves a selection null when its list is empty, which turns the
            // matching Has flag off.
            SelectedTab = (int)activeTab;
            SelectedCellFormat = CellFormats.FirstOrDefault();
            SelectedRowFormat = RowFormats.FirstOrDefault();
            SelectedColumnFormat = ColumnFormats.FirstOrDefault();

            // Built after DefaultFormats is filled, so the default formats it tracks are the ones
            // just loaded.
            libraryChangeTracker = new LibraryChangeTracker(report);
            libraryChangeTracker.TrackChanges(DefaultFormats.OfType<ILibraryObjectViewModel>());
        }

        public void SetSelectedDefaultFormat(DefaultFormatType defaultFormatType)
        {
            // Leaves the selection null when no default format has the given type.
            SelectedDefaultFormat = DefaultFormats.FirstOrDefault(f => f.DefaultFormatType == defaultFormatType);
        }

        /// <summary>
        /// Returns true only when the library tracker reports no failures. The report's formatting
        /// is replaced only on that path.
        /// </summary>
        public bool Save()
        {
            bool canContinue = true;
            IEnumerable<LibrarySaveFailure> failures;

            // Each view model saves its edits into its underlying model first, so that the Format
            // and DefaultFormat objects read below are current.
            foreach (var format in Formats)
            {
                format.Save();
            }

            foreach (DefaultFormatViewModel df in DefaultFormats)
            {
                df.Save();
            }

            failures = libraryChangeTracker.HandleChanges(DefaultFormats.OfType<ILibraryObjectViewModel>(), MessagePanelViewModel, LibraryObjectProvider.FormattingSubsystem);
            if (failures.Any())
            {
                // Failure messages are joined with newlines, so failures with errors A and B give
                // a warning reading A, then B on the next line.
                string error = failures.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);
                MessagePanelViewModel.SetWarning(error);
                canContinue = false;
            }
            else
            {
                // Formats order becomes the report's format order, and DefaultFormats replaces the
                // report's default formats.
                report.Formatting.ReplaceAllFormats(Formats.Select(f => f.Format).AsEnumerable());
                report.Formatting.SetDefaultFormats(DefaultFormats.Select(f => f.DefaultFormat).AsEnumerable());
            }

            return canContinue;
        }

        /// <summary>
        /// Used when a column header is picked: it reuses a column format for that tuple if one
        /// exists and creates one otherwise, then selects it. Column header formats are not
        /// searched, and the match uses OlapTuple's == operator.
        /// </summary>
        public void SelectOrCreateColumnFormatViewModel(OlapTuple selectedHeaderTuple)
        {
            //a LINQ query will search for an existing ColumnFormatViewModel with the specified tuple, and return it or 'null'
            ColumnFormatViewModel tempViewModel = ColumnFormats.OfType<ColumnFormatViewModel>().FirstOrDefault(f => f.PlacementTuple == selectedHeaderTuple);

            if (tempViewModel == null)     //such a ColumnFormatViewModel was not found (i.e. it's null)
            {
                // The new format is placed on the given tuple and appended to the end of both
                // Formats and ColumnFormats.
                ColumnFormat tempColumnFormat = new ColumnFormat();
                tempColumnFormat.PlacementTuple.AddRange(selectedHeaderTuple);
                tempViewModel = new ColumnFormatViewModel(tempColumnFormat, report);
                Formats.Add(tempViewModel);
                ColumnFormats.Add(tempViewModel);
            }

            SelectedColumnFormat = tempViewModel;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Opens the column picker with the tuples that column formats already use. The validation
        /// handler keeps the dialog open until at least one column is chosen. Each chosen column
        /// gets its own new ColumnFormat, appended in selection order, and the first one becomes
        /// selected.
        /// </summary>
        private void AddColumnFormat()
        {
            ColumnSelectionView view = IocContainer.Instance.Get<ColumnSelectionView>();
            view.ViewModel.SetReport(report, ColumnFormats.OfType<ColumnFormatViewModel>().Select(f => f.PlacementTuple));
            UIFactory factory = IocContainer.Instance.Get<UIFactory>();
            EventHandler<ButtonClickEventArgs> validationFunc = (s, a) =>
            {
                a.CanContinue = view.ViewModel.SelectedColumns.Any();
            };
            if (factory.ShowModalView(view, "Select Column", validationFunc))
            {
                ColumnFormatViewModel firstViewModel = null;

                //create a new column format for each tuple in the report column labels list
                foreach (var selectedColumn in view.ViewModel.SelectedColumns)
                {
                    ColumnFormat tempColumnFormat = new ColumnFormat();
                    tempColumnFormat.PlacementTuple.AddRange(selectedColumn.Tuple);
                    ColumnFormatViewModel formatVm = new ColumnFormatViewModel(tempColumnFormat, report);
                    Formats.Add(formatVm);
                    ColumnFormats.Add(formatVm);

                    if (firstViewModel == null)
                    {
                        firstViewModel = formatVm;
                    }
                }             
                
                // Guards the selection in case the confirmed dialog still returns no columns.
                if (firstViewModel != null)
                {
                    SelectedColumnFormat = firstViewModel;
                }
            }
        }

        /// <summary>
        /// Same flow as AddColumnFormat, but it creates ColumnHeaderFormat items. Only
        /// header-format tuples are passed as already used, so a column can have both a column
        /// format and a header format.
        /// </summary>
        private void AddColumnHeaderFormat()
        {
            ColumnSelectionView view = IocContainer.Instance.Get<ColumnSelectionView>();
            view.ViewModel.SetReport(report, ColumnFormats.OfType<ColumnHeaderFormatViewModel>().Select(f => f.PlacementTuple));
            UIFactory factory = IocContainer.Instance.Get<UIFactory>();
            EventHandler<ButtonClickEventArgs> validationFunc = (s, a) =>
            {
                a.CanContinue = view.ViewModel.SelectedColumns.Any();
            };
            if (factory.ShowModalView(view, "Select Column", validationFunc))
            {
                ColumnHeaderFormatViewModel firstViewModel = null;

                //create a new column format for each tuple in the report column labels list
                foreach (var selectedColumn in view.ViewModel.SelectedColumns)
                {
                    ColumnHeaderFormat tempColumnFormat = new ColumnHeaderFormat();
                    tempColumnFormat.PlacementTuple.AddRange(selectedColumn.Tuple);
                    ColumnHeaderFormatViewModel formatVm = new ColumnHeaderFormatViewModel(tempColumnFormat, report);
                    Formats.Add(formatVm);
                    ColumnFormats.Add(formatVm);

                    if (firstViewModel == null)
                    {
                        firstViewModel = formatVm;
                    }
                }

                if (firstViewModel != null)
                {
                    SelectedColumnFormat = firstViewModel;
                }
            }
        }

        /// <summary>
        /// Creates a conditional row format seeded with one condition, built from the LINQ Union of
        /// down-axis and across-axis dimensions, which drops duplicates. Selecting it also
        /// refreshes SelectedRowFormatConditions.
        /// </summary>
        private void AddConditionalRowFormat()
        {
            ConditionalRowFormat newConditionalRowFormat = new ConditionalRowFormat();
            newConditionalRowFormat.ReplaceConditionalFormats(new[] { newConditionalRowFormat.CreateConditionalFormat(report.DownAxis.Dimensions.Union(report.AcrossAxis.Dimensions)) });
            ConditionalRowFormatViewModel conditionalRowFormatVM = new ConditionalRowFormatViewModel(newConditionalRowFormat, report);
            RowFormats.Add(conditionalRowFormatVM);
            Formats.Add(conditionalRowFormatVM);
            SelectedRowFormat = conditionalRowFormatVM;
        }

        /// <summary>
        /// Cell counterpart of AddConditionalRowFormat: same seeding, then appended to CellFormats
        /// and Formats and selected.
        /// </summary>
        private void AddConditionalCellFormat()
        {
            ConditionalCellFormat newConditionalCellFormat = new ConditionalCellFormat();
            newConditionalCellFormat.ReplaceConditionalFormats(new[] { newConditionalCellFormat.CreateConditionalFormat(report.DownAxis.Dimensions.Union(report.AcrossAxis.Dimensions)) });
            ConditionalCellFormatViewModel conditionalCellFormatVM = new ConditionalCellFormatViewModel(newConditionalCellFormat, report);
            CellFormats.Add(conditionalCellFormatVM);
            Formats.Add(conditionalCellFormatVM);
            SelectedCellFormat = conditionalCellFormatVM;
        }

        /// <summary>
        /// The cast fails for a parameter that is not a FormatViewModel. The item leaves Formats
        /// and every kind list whose type it matches. Each affected kind's selection resets to that
        /// list's first item, or to null, even when a different item was selected.
        /// </summary>
        private void DeleteFormat(object parameter)
        {
            FormatViewModel fmt = (FormatViewModel)parameter;

            Formats.Remove(fmt);

            FormatViewModel columnFormatViewModel = parameter as ColumnFormatViewModel;
            if (columnFormatViewModel == null)
            {
                columnFormatViewModel = parameter as ColumnHeaderFormatViewModel;
            }
            if (columnFormatViewModel != null)
            {
                ColumnFormats.Remove(columnFormatViewModel);
                SelectedColumnFormat = ColumnFormats.FirstOrDefault();
            }

            RowFormatViewModel rowFormatVM = parameter as RowFormatViewModel;
            if (rowFormatVM != null)
            {
                RowFormats.Remove(rowFormatVM);
                SelectedRowFormat = RowFormats.FirstOrDefault();
            }

            CellFormatViewModel cellFormatVM = parameter as CellFormatViewModel;
            if (cellFormatVM != null)
            {
                CellFormats.Remove(cellFormatVM);
                SelectedCellFormat = CellFormats.FirstOrDefault();
            }

        }

        /// <summary>
        /// Checks only the kind list's order, not Formats. A null selection reaches the extension
        /// as a one-element array holding null.
        /// </summary>
        private bool CanMoveFormatDown<T>(object parameter, ObservableCollection<T> collection)
        {
            T selectedFormatWrapper = (T)parameter;
            return collection.CanMoveDown(new[] { selectedFormatWrapper });
        }

        /// <summary>
        /// Both lists move the same one-item array, so the item shifts in Formats, whose order Save
        /// writes to the report, as well as in the visible kind list.
        /// </summary>
        private void MoveFormatDown<T>(object parameter, ObservableCollection<T> collection)
            where T : FormatViewModel
        {
            T[] toMove = new[] { (T)parameter };
            Formats.MoveDown(toMove);
            collection.MoveDown(toMove);
        }

        private bool CanMoveFormatUp<T>(object parameter, ObservableCollection<T> collection)
        {
            T selectedFormatWrapper = (T)parameter;
            return collection.CanMoveUp(new[] { selectedFormatWrapper });
        }

        private void MoveFormatUp<T>(object parameter, ObservableCollection<T> collection)
            where T : FormatViewModel
        {
            T[] toMove = new[] { (T)parameter };
            Formats.MoveUp(toMove);
            collection.MoveUp(toMove);
        }

        /// <summary>
        /// Opens the library view for default formats. It passes callbacks so the view can read and
        /// change DefaultFormats and the selection, and any exception is reported through
        /// ExecuteSafely.
        /// </summary>
        private void ViewLibrary()
        {
            ExecuteSafely(() =>
            {
                const LibraryObjectProvider libraryProvider = LibraryObjectProvider.FormattingSubsystem;

                // Being a delegate, this is evaluated whenever the library view calls it, so each
                // call reflects DefaultFormats and their subscription flags at that moment.
                Func<IEnumerable<AvailableLibraryObjectViewModel>> availableSubsystemEntriesInLibraryView = () =>
                {
                    List<AvailableLibraryObjectViewModel> avail = new List<AvailableLibraryObjectViewModel>();
                    foreach (var defaultFormat in DefaultFormats)
                    {
                        AvailableLibraryObjectViewModel viewModel = new AvailableLibraryObjectViewModel(
                            new AvailableLibraryObject(defaultFormat.LibraryObject, libraryProvider), defaultFormat.IsSubscribedFromLibrary)
                        { IsSubscribed = defaultFormat.IsSubscribedFromLibrary };
                        avail.Add(viewModel);
                    }
                    return avail.AsEnumerable();
                };

                LibraryView.ViewLibraryForSubsystem(new LibraryView.SubsystemLibraryArgs<DefaultFormat, DefaultFormatViewModel>
                {
                    Collection = DefaultFormats,
                    LibraryObjectProvider = libraryProvider,
                    Report = report,
                    LibraryChangeTracker = libraryChangeTracker,
                    GetAvailableObjectsFunc = availableSubsystemEntriesInLibraryView,
                    CreateViewModelFunc = (lo) => DefaultFormatViewModel.Create((DefaultFormat)((ICloneable)lo).Clone(), report),
                    SelectedObjectFunc = () => SelectedDefaultFormat,
                    SetSelectedObjectAction = vm => SelectedDefaultFormat = vm,
                });
            });
        }

        /// <summary>
        /// Copy works only on the column tab, since only SelectedColumnFormat is checked.
        /// </summary>
        private bool CanCopy() => SelectedColumnFormat != null;

        private void Copy()
        {
            ExecuteSafely(() =>
            {
                if (CanCopy())
                {
                    // Puts a one-element array holding the selected view model's Format on the
                    // clipboard under this screen's key.
                    ClipboardHelper.CopyToClipboard(new[] { SelectedColumnFormat.Format }, fcClipboardIdentifier);
                }
            });
        }

        /// <summary>
        /// The same check gates the command and is repeated inside Paste.
        /// </summary>
        private bool CanPaste() => ClipboardHelper.CanPaste(fcClipboardIdentifier);

        private void Paste()
        {
            ExecuteSafely(() =>
            {
                if (CanPaste())
                {
                    // Only the first clipboard item is used. Whether it is a header format decides
                    // both the tuples reported as used and the view model type created below.
                    FFormat format = ClipboardHelper.GetFromClipboard<FFormat>(fcClipboardIdentifier).First();
                    bool isHeader = format is ColumnHeaderFormat;

                    // The selection is cleared before the dialog opens, so if the dialog is
                    // cancelled the column tab is left with nothing selected.
                    SelectedColumnFormat = null;
                    IEnumerable<OlapTuple> alreadyUsedTuples = null;
                    if (isHeader)
                    {
                        alreadyUsedTuples = ColumnFormats.OfType<ColumnHeaderFormatViewModel>().Select(f => f.PlacementTuple);
                    }
                    else
                    {
                        alreadyUsedTuples = ColumnFormats.OfType<ColumnFormatViewModel>().Select(f => f.PlacementTuple);
                    }
                    ColumnSelectionView view = IocContainer.Instance.Get<ColumnSelectionView>();
                    view.ViewModel.SetReport(report, alreadyUsedTuples);
                    UIFactory factory = IocContainer.Instance.Get<UIFactory>();
                    EventHandler<ButtonClickEventArgs> validationFunc = (s, a) =>
                    {
                        a.CanContinue = view.ViewModel.SelectedColumns.Any();
                    };
                    if (factory.ShowModalView(view, "Select Column", validationFunc))
                    {
                        FormatViewModel firstVm = null;

                        foreach (var tuple in view.ViewModel.SelectedColumns)
                        {
                            // Each chosen column gets its own clone, with the clone's placement
                            // tuple emptied and refilled from that column. One copied format
                            // pasted onto three columns therefore yields three formats, each on
                            // one column.
                            IHasPlacementTuple newFormat = (IHasPlacementTuple)format.Clone();
                            newFormat.PlacementTuple.Clear();
                            newFormat.PlacementTuple.AddRange(tuple.Tuple);
                            FormatViewModel newVm;

                            if (isHeader)
                            {
                                newVm = new ColumnHeaderFormatViewModel((ColumnHeaderFormat)newFormat, report);
                            }
                            else
                            {
                                // A clipboard format that is neither a ColumnHeaderFormat nor a
                                // ColumnFormat makes this cast throw, and ExecuteSafely then
                                // reports the exception.
                                newVm = new ColumnFormatViewModel((ColumnFormat)newFormat, report);
                            }
                            Formats.Add(newVm);
                            ColumnFormats.Add(newVm);

                            if (firstVm == null)
                            {
                                firstVm = newVm;
                            }
                        }

                        if (firstVm != null)
                        {
                            SelectedColumnFormat = firstVm;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Catches any exception from the action, logs it through the container's logger and shows
        /// it in the message panel, so it does not propagate out of the command.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var _logger = IocContainer.Instance.Get<ILogger<FormattingViewModel>>();
                _logger.LogError(ex, "An unexpected error occurred while in the formatting screen.");
                MessagePanelViewModel.SetError(new[] { ex });
            }
        }

        #endregion Private Methods
    }
}
