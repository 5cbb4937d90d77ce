/*
 * A WPF user control that lets the user browse and search OLAP dimensions in two expanders: a
 * short "common items" grid and a full tree of all dimensions. Dimensions come from the
 * AvailableDimensions and CuratedDimensions properties or, when those are null, from the bound
 * Report's own dimensions (cached after the first fetch) and its CuratedDimensionsPlugin.
 * UpdateDimensions rebuilds the tree roots first and then the common list from them, and re-runs
 * the search if text is present. Typing search text starts DoSearch, which cancels the previous
 * search, waits briefly, scans on a background task, and publishes results only if it is still the
 * current search. Selections in the tree or grids set SelectedDimension, which drives the routed
 * commands and the events the host handles.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Threading;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.Views.DataDictionary;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.Views.Generic.Dimensions
{
    /// <summary>
    /// Interaction logic for DimensionTreeView.xaml
    /// </summary>
    public partial class DimensionTreeView : UserControl, ICanRequestClose, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SearchText. The worker search also reads the property through it,
        /// because it is a plain field and not a dependency property.
        /// </summary>
        private string searchText;
        /// <summary>
        /// Resolved from the IoC container once per instance, as a field initializer, before the
        /// constructor body runs.
        /// </summary>
        private readonly ILogger<DimensionTreeView> logger = IocContainer.Instance.Get<ILogger<DimensionTreeView>>();
        /// <summary>
        /// Filled the first time GetDefaultAvailableDims successfully queries the Report. After
        /// that it is returned on every call instead of querying again. Nothing in this class
        /// clears it.
        /// </summary>
        private IEnumerable<DimensionViewModel> cachedAvailableDimensions;
        /// <summary>
        /// Guards the two search token fields below, which DoSearch and SearchThreadCancelled read
        /// and replace.
        /// </summary>
        private readonly object synchRoot = new object();
        /// <summary>
        /// Paired with threadCancellationToken and identifying the current search. Both are null
        /// when no search is running, and DoSearch compares this reference to tell whether its own
        /// search is still current.
        /// </summary>
        private CancellationTokenSource searchCancellationTokenSource;
        private ThreadCancellationToken threadCancellationToken;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with the chosen dimension on a double-click in the tree or a grid, always
        /// followed by CloseRequested.
        /// </summary>
        public event EventHandler<DimensionSelectedEventArgs> DimensionDoubleClicked;
        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;
        public event EventHandler<DimensionSelectedEventArgs> AddDimensionToSelectionsRequested;
        public event EventHandler<DimensionSelectedEventArgs> AddDimensionToColumnsRequested;

        /// <summary>
        /// Computed on every read, so bindings only see a change when RaisePropertyChanged is
        /// called for it after the collection is edited.
        /// </summary>
        public bool HasSearchResultItems => SearchResultItems.Any();
        public bool HasCuratedDimensionItems => CuratedDimensionItems.Any();

        /// <summary>
        /// Shared by several dependency properties. A change to any of them rebuilds both the tree
        /// and the common list through UpdateDimensions.
        /// </summary>
        private static readonly PropertyChangedCallback updateDisplayDimensionsCallback = (d, args) => ((DimensionTreeView)d).UpdateDimensions();
        private static readonly PropertyChangedCallback updateReportCallback = (d, args) => ((DimensionTreeView)d).OnReportUpdated();

        /// <summary>
        /// Explicit list of common items. While it is null, the common list comes from the Report's
        /// CuratedDimensionsPlugin instead.
        /// </summary>
        public static readonly DependencyProperty CuratedDimensionsProperty = DependencyProperty.Register
            ("CuratedDimensions", typeof(IEnumerable<DimensionViewModel>), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, updateDisplayDimensionsCallback));

        /// <summary>
        /// Explicit tree contents. While it is null, the tree uses the Report's dimensions. An
        /// empty collection is used as is and gives an empty tree.
        /// </summary>
        public static readonly DependencyProperty AvailableDimensionsProperty = DependencyProperty.Register
            ("AvailableDimensions", typeof(IEnumerable<DimensionViewModel>), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, updateDisplayDimensionsCallback));

        /// <summary>
        /// Has no change callback, so the menu visibility notifications raised by the CLR setter
        /// are skipped when a binding changes the value directly.
        /// </summary>
        public static readonly DependencyProperty SelectedDimensionProperty = DependencyProperty.Register
            ("SelectedDimension", typeof(DimensionViewModel), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// When true, each rebuild appends a freshly created whitespace dimension near the bottom
        /// of the tree.
        /// </summary>
        public static readonly DependencyProperty DisplayWhitespaceDimensionProperty = DependencyProperty.Register
            ("DisplayWhitespaceDimension", typeof(bool), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, updateDisplayDimensionsCallback));

        /// <summary>
        /// Pushed into every available dimension view model on rebuild. Also read by the search to
        /// include hidden attributes.
        /// </summary>
        public static readonly DependencyProperty ShowAllAttributesProperty = DependencyProperty.Register
            ("ShowAllAttributes", typeof(bool), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, updateDisplayDimensionsCallback));

        /// <summary>
        /// Decides where the measures node goes in the tree and whether it heads the common list.
        /// Defaults to First.
        /// </summary>
        public static readonly DependencyProperty ShowMeasuresDimensionProperty = DependencyProperty.Register
            ("ShowMeasuresDimension", typeof(MeasureDimensionPosition), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(MeasureDimensionPosition.First, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, updateDisplayDimensionsCallback));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
            ("Title", typeof(string), typeof(DimensionTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Its callback only refreshes DimensionHelpVisible. The tree is rebuilt only when the CLR
        /// setter is used, because that setter calls Refresh.
        /// </summary>
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register
        ("Report", typeof(Core.Reports.Olap.OlapReport), typeof(DimensionTreeView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, updateReportCallback));

        /// <summary>
        /// Root nodes of the tree, cleared and refilled by UpdateAllDisplayDimensions.
        /// </summary>
        public ObservableCollection<IDimensionTreeViewTopLevelViewModel> DisplayDimensions { get; } =
                new ObservableCollection<IDimensionTreeViewTopLevelViewModel>();

        /// <summary>
        /// Rows of the search results grid, sorted by caption when a search publishes them.
        /// </summary>
        public ObservableCollection<DimensionListItem> SearchResultItems { get; } = new ObservableCollection<DimensionListItem>();

        /// <summary>
        /// Columns for the search grid, built in code in the constructor.
        /// </summary>
        public ObservableCollection<DataGridColumn> SearchResultColumns { get; } = new ObservableCollection<DataGridColumn>();

        /// <summary>
        /// Rows of the common items grid. Each underlying Dimension appears at most once, enforced
        /// by AddCuratedDimension.
        /// </summary>
        public ObservableCollection<DimensionListItem> CuratedDimensionItems { get; } = new ObservableCollection<DimensionListItem>();

        public ObservableCollection<DataGridColumn> CuratedDimensionColumns { get; } = new ObservableCollection<DataGridColumn>();

        public IEnumerable<DimensionViewModel> CuratedDimensions
        {
            get { return (IEnumerable<DimensionViewModel>)GetValue(CuratedDimensionsProperty); }
            set { SetValue(CuratedDimensionsProperty, value); }
        }

        public IEnumerable<DimensionViewModel> AvailableDimensions
        {
            get { return (IEnumerable<DimensionViewModel>)GetValue(AvailableDimensionsProperty); }
            set { SetValue(AvailableDimensionsProperty, value); }
        }

        /// <summary>
        /// Set from the tree, from both grids and by the right-click handler. The setter also tells
        /// bindings to re-read the three context-menu flags that depend on the selection.
        /// </summary>
        public DimensionViewModel SelectedDimension
        {
            get { return (DimensionViewModel)GetValue(SelectedDimensionProperty); }
            set
            {
                SetValue(SelectedDimensionProperty, value);
                RaisePropertyChanged(nameof(ShowAttributesForDimensionItemMenu));
                RaisePropertyChanged(nameof(ShowAddCommonItemMenu));
                RaisePropertyChanged(nameof(ShowRemoveCommonItemMenu));
            }
        }

        public bool DisplayWhitespaceDimension
        {
            get { return (bool)GetValue(DisplayWhitespaceDimensionProperty); }
            set { SetValue(DisplayWhitespaceDimensionProperty, value); }
        }

        public bool ShowAllAttributes
        {
            get { return (bool)GetValue(ShowAllAttributesProperty); }
            set { SetValue(ShowAllAttributesProperty, value); }
        }

        public MeasureDimensionPosition ShowMeasuresDimension
        {
            get { return (MeasureDimensionPosition)GetValue(ShowMeasuresDimensionProperty); }
            set { SetValue(ShowMeasuresDimensionProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Assigning through this setter rebuilds the tree and common list immediately. A change
        /// made through the property system only runs updateReportCallback.
        /// </summary>
        public Core.Reports.Olap.OlapReport Report
        {
            get { return (Core.Reports.Olap.OlapReport)GetValue(ReportProperty); }
            set
            {
                SetValue(ReportProperty, value);
                Refresh();
            }
        }

        /// <summary>
        /// Each distinct new value starts a new search. An equal value is ignored. Note that null
        /// and "" count as different values, so clearing from "" to null still runs DoSearch, which
        /// just empties the results.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    RaisePropertyChanged(nameof(SearchText));
                    DoSearch();
                }
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only text counts as no search. DoSearch then only clears
        /// results, and UpdateDimensions skips re-searching.
        /// </summary>
        public bool HasSearchCriteria => !string.IsNullOrWhiteSpace(searchText);

        /// <summary>
        /// True only when real search text produced zero rows. For example, "zzz" with no matches
        /// shows the no-results message, while blank text does not.
        /// </summary>
        public bool DisplayNoResultsFound => HasSearchCriteria && !HasSearchResultItems;

        /// <summary>
        /// Fill while the common expander is open, Auto otherwise. It is re-read when the expander
        /// handlers raise notifications.
        /// </summary>
        public StackPanelFill CommonFill
        {
            get
            {
                StackPanelFill fill = StackPanelFill.Auto;
                if (expanderCommon.IsExpanded)
                {
                    fill = StackPanelFill.Fill;
                }

                return fill;
            }
        }

        public StackPanelFill AdvancedFill
        {
            get
            {
                StackPanelFill fill = StackPanelFill.Auto;
                if (expanderAdvanced.IsExpanded)
                {
                    fill = StackPanelFill.Fill;
                }

                return fill;
            }
        }

        public RelayCommand DimensionHelpCommand { get; private set; }

        /// <summary>
        /// Reflects the Report at read time. OnReportUpdated raises its notification.
        /// </summary>
        public bool DimensionHelpVisible => Report != null;

        /// <summary>
        /// Plain property set by the host. It only feeds ShowCommonItemsMenu when that flag is
        /// recomputed.
        /// </summary>
        public bool ShowDimensionContextMenu { get; set; }

        /// <summary>
        /// "Show attributes" is offered only in the common list, and only when the selection is a
        /// DataDimension.
        /// </summary>
        public bool ShowAttributesForDimensionItemMenu
        {
            get
            {
                bool show = false;
                if (expanderCommon.IsExpanded)
                {
                    if (SelectedDimension?.Dimension is DataDimension)
                    {
                        show = true;
                    }
                }

                return show;
            }
        }

        /// <summary>
        /// Recomputed in UpdateCuratedDimensions and Expander_Expanded. It is true only when
        /// ShowDimensionContextMenu is set and the AdvancedFeaturesEnabled setting is true (default
        /// false).
        /// </summary>
        public bool ShowCommonItemsMenu { get; private set; }

        /// <summary>
        /// Adding is offered from the full tree (advanced expander) and removing from the common
        /// list. Both are limited to data, attribute and lookup dimensions.
        /// </summary>
        public bool ShowAddCommonItemMenu
        {
            get
            {
                bool show = false;
                Dimension dim = SelectedDimension?.Dimension;
                if (ShowCommonItemsMenu && expanderAdvanced.IsExpanded)
                {
                    if (dim is DataDimension || dim is AttributeDimension || dim is Core.Olap.Elements.Dimensions.Lookups.LookupDimension)
                    {
                        show = true;
                    }
                }

                return show;
            }
        }

        public bool ShowRemoveCommonItemMenu
        {
            get
            {
                bool show = false;
                Dimension dim = SelectedDimension?.Dimension;
                if (ShowCommonItemsMenu && expanderCommon.IsExpanded)
                {
                    if (dim is DataDimension || dim is AttributeDimension || dim is Core.Olap.Elements.Dimensions.Lookups.LookupDimension)
                    {
                        show = true;
                    }
                }

                return show;
            }
        }

        /// <summary>
        /// Static routed commands. Each has a matching _CanExecute and _Executed handler pair
        /// further down in this class.
        /// </summary>
        public static RoutedUICommand AddDimensionToSelectionsCommand { get; private set; } = new RoutedUICommand("Add to Filters", "AddDimensionToSelections", typeof(DimensionTreeView));

        public static RoutedUICommand AddDimensionToColumnsCommand { get; private set; } = new RoutedUICommand("Add to Columns", "AddDimensionToColumns", typeof(DimensionTreeView));

        public static RoutedUICommand GoToAttributesForDimensionCommand { get; private set; } =
            new RoutedUICommand("Show attributes for this dimension...", "GoToAttributesForDimension", typeof(DimensionTreeView));

        public static RoutedUICommand ViewFieldInfoCommand { get; private set; } = new RoutedUICommand("View Field Help", "ViewFieldInfo", typeof(DimensionTreeView));

        public static RoutedUICommand AddToCommonItemsCommand { get; private set; } = new RoutedUICommand("Add to Common Items", "AddToCommonItems", typeof(DimensionTreeView));

        public static RoutedUICommand RemoveFromCommonItemsCommand { get; private set; } = new RoutedUICommand("Remove from Common Items", "RemoveFromCommonItems", typeof(DimensionTreeView));

        /// <summary>
        /// Where the measures node sits among the tree roots. None leaves it out of the tree and
        /// out of the head of the common list, but its measure groups are still listed.
        /// </summary>
        public enum MeasureDimensionPosition
        {
            First,
            Last,
            None
        }

        public DimensionTreeView()
        {
            InitializeComponent();

            // Enabled only while something is selected. It shares ViewDimensionInfo with
            // ViewFieldInfoCommand.
            DimensionHelpCommand = new RelayCommand(
                "Dimension Information",
                new ClaimTypes().Unsecured,
                (p) => { ViewDimensionInfo(); },
                (p) => SelectedDimension != null);

            // The Field cell shows the row's Dimension view model through a ContentPresenter, so
            // its look comes from whatever template resolves for that view model type.
            Binding dimensionBinding = new Binding("Dimension");

            FrameworkElementFactory cpFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            cpFactory.SetBinding(ContentPresenter.ContentProperty, dimensionBinding);
            cpFactory.SetValue(ContentPresenter.MarginProperty, new Thickness(5d, 0d, 0d, 0d));

            DataTemplate dimensionTemplate = new DataTemplate();
            dimensionTemplate.VisualTree = cpFactory;
            DataGridTemplateColumn dimensionColumn = new DataGridTemplateColumn();
            dimensionColumn.Header = "Field";
            dimensionColumn.CellTemplate = dimensionTemplate;
            // Sorting uses the caption string instead of the view model in the cell.
            dimensionColumn.SortMemberPath = "DimensionCaption";

            FrameworkElementFactory tbFactory = new FrameworkElementFactory(typeof(TextBlock));
            tbFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            tbFactory.SetBinding(TextBlock.TextProperty, new Binding("Location"));
            DataTemplate tbTemplate = new DataTemplate();
            tbTemplate.VisualTree = tbFactory;
            DataGridTemplateColumn locationColumn = new DataGridTemplateColumn();
            locationColumn.Header = "Location";
            locationColumn.CellTemplate = tbTemplate;
            locationColumn.SortMemberPath = "Location";

            // Search result columns can be sorted by the user but not reordered.
            foreach (DataGridColumn column in new DataGridColumn[] { dimensionColumn, locationColumn })
            {
                column.CanUserReorder = false;
                column.CanUserSort = true;
                SearchResultColumns.Add(column);
            }

            // Reuses the same Field template. Only the Location style differs between the two
            // grids.
            DataGridTemplateColumn commonDimensionColumn = new DataGridTemplateColumn();
            commonDimensionColumn.Header = "Field";
            commonDimensionColumn.CellTemplate = dimensionTemplate;
            commonDimensionColumn.SortMemberPath = "DimensionCaption";

            DataTemplate commonTbTemplate = new DataTemplate();
            // A new factory is needed here: this one gives the common grid's location text a grey
            // italic style with a left margin.
            tbFactory = new FrameworkElementFactory(typeof(TextBlock));
            tbFactory.SetBinding(TextBlock.TextProperty, new Binding("Location"));
            tbFactory.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            tbFactory.SetValue(TextBlock.ForegroundProperty, Brushes.DarkGray);
            tbFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            tbFactory.SetValue(TextBlock.MarginProperty, new Thickness(5d, 0d, 0d, 0d));
            commonTbTemplate.VisualTree = tbFactory;
            DataGridTemplateColumn commonLocationColumn = new DataGridTemplateColumn();
            commonLocationColumn.Header = "Location";
            commonLocationColumn.CellTemplate = commonTbTemplate;
            commonLocationColumn.SortMemberPath = "Location";

            // Common grid columns are not user-sortable. Their row order comes from
            // UpdateCuratedDimensions, with curated items sorted by caption.
            foreach (DataGridColumn column in new DataGridColumn[] { commonDimensionColumn, commonLocationColumn })
            {
                column.CanUserReorder = false;
                column.CanUserSort = false;
                CuratedDimensionColumns.Add(column);
            }

            // The design-mode check keeps the IoC lookup out of the designer. When the setting is
            // on, the full tree starts open.
            if (!(DesignerProperties.GetIsInDesignMode(this)) && IocContainer.Instance.Get<IAppSettings>().Get<bool>("ShowAllDimensionsMeasuresByDefault", false))
            {
                expanderAdvanced.IsExpanded = true;
            }
        }

        /// <summary>
        /// Public entry point for rebuilding the tree, the common list and the current search.
        /// </summary>
        public void Refresh()
        {
            UpdateDimensions();
        }

        /// <summary>
        /// The tree must be rebuilt first, because UpdateCuratedDimensions reads DisplayDimensions.
        /// Any failure is logged and shown instead of being thrown to the caller.
        /// </summary>
        private void UpdateDimensions()
        {
            try
            {
                UpdateAllDisplayDimensions();
                UpdateCuratedDimensions();

                if (HasSearchCriteria)
                {
                    DoSearch();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"An error occurred while updating the display dimensions in the DimensionTreeView.");
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Resulting root order: measures (if First and it matches the filter), the measure groups,
        /// other nodes, calculated, variable, bucketing, scenario, whitespace, then measures (if
        /// Last). For example, with Measures, Geo, Time, Calc1 and Var1 under First, the order is
        /// Measures, its groups, Geo, Time, Calc1, Var1.
        /// </summary>
        private void UpdateAllDisplayDimensions()
        {
            DisplayDimensions.Clear();

            IEnumerable<DimensionViewModel> availableDimensions = AvailableDimensions?.AsEnumerable();

            // Falls back to the Report only when no explicit list is bound. With neither one
            // present, the tree stays empty.
            if (availableDimensions == null && Report != null)
            {
                availableDimensions = GetDefaultAvailableDims();
            }

            if (availableDimensions != null)
            {
                // Applies the current ShowAllAttributes flag to each node, so toggling it takes
                // effect on the rebuild its callback triggers.
                availableDimensions.ForEach(d => d.ShowAllAttributes = ShowAllAttributes);

                var variableDimensions = availableDimensions
                        .Where(d => d.Dimension is Core.Olap.Elements.Dimensions.Variables.VariableDimension);

                var bucketingDimensions = availableDimensions
                        .Where(tn => tn.Dimension is Core.Olap.Elements.Dimensions.Bucketing.BucketingDimension);

                var calculatedDimensions = availableDimensions
                        .Where(tn => tn.Dimension is CalculatedDimension);

                // Only the first planning scenario dimension gets the dedicated slot near the
                // bottom.
                var scenarioDimension = availableDimensions
                        .FirstOrDefault(d => d.Dimension is PlanningScenarioDimension);

                var measureDimension = availableDimensions.OfType<MeasuresDimensionNodeViewModel>().FirstOrDefault();
                // Collects every node that gets a fixed slot, so topNodes can exclude them. Union
                // also removes duplicates. A missing scenario or measures node is appended as
                // null.
                var mgDataDimensions = variableDimensions
                                        .Union(bucketingDimensions)
                                        .Append(scenarioDimension)
                                        .Append(measureDimension)
                                        .Union(calculatedDimensions);

                // there shouldn't ever be a measure group dimension added to topNodes.
                // measure group dimensions are tied to their parent MeasuresDimensionNodeViewModel.
                List<DimensionViewModel> topNodes = availableDimensions.Except(mgDataDimensions)
                                                                       .ToList();

                List<IDimensionTreeViewTopLevelViewModel> displayDimensions = new List<IDimensionTreeViewTopLevelViewModel>();

                //first add measure on top depending on config.
                if (measureDimension != null && measureDimension.MatchesFilter && ShowMeasuresDimension == MeasureDimensionPosition.First)
                {
                    displayDimensions.Add(measureDimension);
                }

                //Add measure groups if there is a measure dimension node.
                if (measureDimension != null)
                {
                    // Measure groups are listed whenever a measures node exists, even when the
                    // node itself is hidden by position None or the filter.
                    displayDimensions.AddRange(measureDimension.MeasureGroups);
                }

                //Add in the rest of the dims.
                displayDimensions.AddRange(topNodes);
                displayDimensions.AddRange(calculatedDimensions);
                displayDimensions.AddRange(variableDimensions);
                displayDimensions.AddRange(bucketingDimensions);

                if (scenarioDimension != null)
                {
                    displayDimensions.Add(scenarioDimension);
                }

                //Add in whitespace dimension.
                if (DisplayWhitespaceDimension)
                {
                    // A new instance is created on each rebuild, so it never matches an earlier
                    // whitespace node by reference.
                    displayDimensions.Add(DimensionViewModel.Create(new Core.Olap.Elements.Dimensions.WhitespaceDimension()));
                }

                //Lastly add measure on bottom depending on configuration.
                if (measureDimension != null && measureDimension.MatchesFilter && ShowMeasuresDimension == MeasureDimensionPosition.Last)
                {
                    displayDimensions.Add(measureDimension);
                }

                // finally add all of these to the list of root nodes
                DisplayDimensions.AddRange(displayDimensions);
            }
        }

        /// <summary>
        /// Builds the common list against the tree's current top-level DimensionViewModel entries.
        /// It therefore depends on UpdateAllDisplayDimensions having run first.
        /// </summary>
        private void UpdateCuratedDimensions()
        {
            List<DimensionViewModel> availableDimensions = DisplayDimensions.OfType<DimensionViewModel>().ToList();
            CuratedDimensionItems.Clear();
            IEnumerable<Dimension> curatedDimsToDisplay = null;
            if (CuratedDimensions != null)
            {
                // An explicit CuratedDimensions list wins over the Report's plugin. Both are
                // ordered by caption.
                curatedDimsToDisplay = CuratedDimensions.OrderBy(d => d.Dimension.Caption).Select(d => d.Dimension);
            }
            else if (Report != null)
            {
                curatedDimsToDisplay = Report.PluginManager.Get<CuratedDimensionsPlugin>().CuratedDimensions.OrderBy(d => d.Caption);
            }

            if (curatedDimsToDisplay != null)
            {
                DimensionViewModel measureDimension = availableDimensions.OfType<MeasuresDimensionNodeViewModel>().FirstOrDefault();
                // The measures dimension heads the list only under position First, and only if it
                // is not already among the curated items.
                if (measureDimension != null && ShowMeasuresDimension == MeasureDimensionPosition.First
                    && !curatedDimsToDisplay.Any(d => measureDimension.Dimension.UniqueName == d.UniqueName))
                {
                    AddCuratedDimension(measureDimension.Dimension);
                }
                foreach (var curatedDim in curatedDimsToDisplay)
                {
                    Dimension curatedDimToAdd = curatedDim;
                    // Swaps each curated dimension for the tree's instance with the same
                    // UniqueName, when one exists, so reference comparisons elsewhere line up. Two
                    // tree roots with the same UniqueName make SingleOrDefault throw, and
                    // UpdateDimensions catches that.
                    Dimension curatedDimToDisplay =
                        availableDimensions.Select(x => x.Dimension)
                            .SingleOrDefault(d => d.UniqueName == curatedDimToAdd.UniqueName) ?? curatedDimToAdd;
                    AddCuratedDimension(curatedDimToDisplay);
                }

                // Bucketing and calculated dimensions from the tree are always appended after the
                // curated ones. AddCuratedDimension skips any that are already listed.
                foreach (DimensionViewModel complexDim in availableDimensions.Where(d => d.Dimension is Core.Olap.Elements.Dimensions.Bucketing.BucketingDimension)
                                                                             .Union(availableDimensions.Where(d => d.Dimension is CalculatedDimension)))
                {
                    AddCuratedDimension(complexDim.Dimension);
                }

                RaisePropertyChanged(nameof(HasCuratedDimensionItems));
                RaisePropertyChanged(nameof(CuratedDimensionItems));

                // With neither source available, the method leaves the list empty and skips the
                // notifications and the menu flag update below.
                ShowCommonItemsMenu = (ShowDimensionContextMenu && IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false));

                RaisePropertyChanged(nameof(ShowCommonItemsMenu));
                RaisePropertyChanged(nameof(ShowAddCommonItemMenu));
                RaisePropertyChanged(nameof(ShowRemoveCommonItemMenu));
            }
        }

        /// <summary>
        /// Returns the cache when set. Otherwise it asks the Report for its dimensions and wraps
        /// each one in a view model. On a SchemaInterceptorException it logs, shows a dialog and
        /// returns an empty list without caching, so the next call tries again.
        /// </summary>
        private IEnumerable<DimensionViewModel> GetDefaultAvailableDims()
        {
            IEnumerable<DimensionViewModel> dims = new List<DimensionViewModel>();
            if (cachedAvailableDimensions != null)
            {
                dims = cachedAvailableDimensions;
            }
            else
            {
                try
                {
                    IEnumerable<Dimension> availableDims = Report.AvailableDimensions();
                    var dimNodes = new List<DimensionViewModel>();
                    foreach (var dim in availableDims)
                    {
                        dimNodes.Add(DimensionViewModel.Create(dim));
                    }

                    dims = dimNodes;
                    cachedAvailableDimensions = dimNodes;
                }
                catch (SchemaInterceptorException ex)
                {
                    string errorMsg = $"An error occurred while retrieving the dimensions for cube: {Report.CubeUniqueName.RemoveSquareBrackets()}.";
                    logger.LogError(ex, errorMsg);
                    IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex, errorMsg);
                }
            }

            return dims;
        }

        /// <summary>
        /// The duplicate check compares the underlying Dimension by reference. Location is the
        /// parent dimension's caption for attributes and the measure group caption for measure
        /// attributes. Other dimensions have no location.
        /// </summary>
        private void AddCuratedDimension(Dimension dim)
        {
            if (!CuratedDimensionItems.Any(cdi => cdi.Dimension.Dimension == dim))
            {
                if (dim is DataDimension dataDim)
                {
                    CuratedDimensionItems.Add(new DimensionListItem
                    {
                        Dimension = DimensionViewModel.CreateSearchResultViewModel(dataDim),
                        Location = null
                    });
                }
                else if (dim is AttributeDimension attrDim)
                {
                    var location = attrDim.ParentDimension.Caption;
                    if (attrDim is MeasuresAttributeDimension mAttrDim)
                    {
                        location = mAttrDim.MeasureGroupCaption;
                    }

                    CuratedDimensionItems.Add(new DimensionListItem
                    {
                        Dimension = DimensionViewModel.CreateSearchResultViewModel(attrDim),
                        Location = location
                    });
                }
                else
                {
                    CuratedDimensionItems.Add(new DimensionListItem
                    {
                        Dimension = DimensionViewModel.CreateSearchResultViewModel(dim),
                        Location = null
                    });
                }
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Walks up visual parents from the clicked element until it reaches a TreeViewItem. It
        /// returns null if the root is reached first.
        /// </summary>
        private static TreeViewItem VisualAncestorSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source as TreeViewItem;
        }

        /// <summary>
        /// Refreshes the three computed search flags that the search UI binds to.
        /// </summary>
        private void RefreshSearchUI()
        {
            RaisePropertyChanged(nameof(HasSearchCriteria));
            RaisePropertyChanged(nameof(HasSearchResultItems));
            RaisePropertyChanged(nameof(DisplayNoResultsFound));
        }

        /// <summary>
        /// Runs on the UI thread, with the await resuming there. Results are cleared at once so
        /// stale rows vanish while typing. For example, typing "ge" then "geo" within 100 ms
        /// cancels the first search: its delayed task returns nothing, and its source no longer
        /// matches, so only "geo" publishes.
        /// </summary>
        private async void DoSearch()
        {
            try
            {
                SearchResultItems.Clear();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    List<DimensionListItem> searchResultItems;
                    ThreadCancellationToken searchToken;
                    CancellationTokenSource searchSource;
                    // Cancels any running search and installs a fresh token pair. The pair is also
                    // copied to locals so this call keeps checking its own search after the fields
                    // are replaced.
                    lock (synchRoot)
                    {
                        if (searchCancellationTokenSource != null && threadCancellationToken != null)
                        {
                            threadCancellationToken.Cancel();
                            searchCancellationTokenSource.Cancel();
                        }

                        threadCancellationToken = new ThreadCancellationToken();
                        searchCancellationTokenSource = new CancellationTokenSource();
                        searchToken = threadCancellationToken;
                        searchSource = searchCancellationTokenSource;
                    }

                    searchResultItems = await DoSearchAsync(searchToken, searchSource);
                    lock (synchRoot)
                    {
                        // A search that was superseded sees a source other than its own here and
                        // drops its results instead of mixing them into the list.
                        if (searchCancellationTokenSource == searchSource && !searchSource.IsCancellationRequested)
                        {
                            SearchResultItems.AddRange(searchResultItems.OrderBy(s => s.DimensionCaption).ToList());
                            RaisePropertyChanged(nameof(HasSearchResultItems));
                            RaisePropertyChanged(nameof(DisplayNoResultsFound));
                        }

                        // Clearing both tokens, only when this search is still the current one,
                        // marks no search as running; SearchThreadCancelled then reports true.
                        if (searchCancellationTokenSource == searchSource)
                        {
                            threadCancellationToken = null;
                            searchCancellationTokenSource = null;
                        }
                    }
                }

                // Runs whether or not this search published, so the criteria and no-results flags
                // follow the current text.
                RefreshSearchUI();
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
            catch (Exception ex)
            {
                logger.LogError(ex, "An unexpected error occurred while searching within a DimensionTreeView.");
            }
        }

        /// <summary>
        /// True when no search is running or the current one has been cancelled. The answer is read
        /// under the same lock DoSearch uses.
        /// </summary>
        public bool SearchThreadCancelled()
        {
            lock (synchRoot)
            {
                return threadCancellationToken == null || threadCancellationToken.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Waits 100 ms so rapid typing cancels earlier searches before they scan. The dimension
        /// list and ShowAllAttributes are read here, before the worker starts, because dependency
        /// properties must be read on the UI thread.
        /// </summary>
        private async Task<List<DimensionListItem>> DoSearchAsync(ThreadCancellationToken searchToken, CancellationTokenSource searchSource)
        {
            List<DimensionListItem> result = new List<DimensionListItem>();
            await System.Threading.Tasks.Task.Delay(100);
            if (searchToken.IsCancellationRequested) { return result; }

            IEnumerable<DimensionViewModel> availableDimensions;
            if (AvailableDimensions != null)
            {
                availableDimensions = new List<DimensionViewModel>(AvailableDimensions);
            }
            else
            {
                availableDimensions = GetDefaultAvailableDims();
            }

            bool showAllAttributes = ShowAllAttributes;
            // The scan checks the token before each dimension and each attribute and returns
            // whatever it has found so far. DoSearch drops such partial results for superseded
            // searches.
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Case-insensitive substring match on either the unique name (through ToName)
                    // or the caption. For example, "geo" matches a caption of "Geography".
                    Func<string, Dimension, bool> isMatchingDimension = (searchText, dimension) =>
                        dimension.UniqueName.ToName().IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                        || dimension.Caption.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;

                    //thread-safe searchText field variable.
                    string localSearchText = SearchText;
                    foreach (DimensionViewModel dimNode in availableDimensions)
                    {
                        if (searchToken.IsCancellationRequested) { return result; }

                        if (isMatchingDimension(localSearchText, dimNode.Dimension))
                        {
                            result.Add(new DimensionListItem
                            {
                                Dimension = DimensionViewModel.CreateSearchResultViewModel(dimNode.Dimension),
                                Location = null
                            });
                        }

                        // Attributes of a matching or non-matching dimension are searched too.
                        // Hidden ones are skipped unless showAllAttributes is set. A dimension and
                        // its attributes can all appear as separate rows.
                        if (dimNode.Dimension is IHasAttributes)
                        {
                            foreach (AttributeDimension attr in (dimNode.Dimension as IHasAttributes).Attributes)
                            {
                                if (searchToken.IsCancellationRequested) { return result; }

                                if (showAllAttributes || attr.Visible)
                                {
                                    if (isMatchingDimension(searchText, attr))
                                    {
                                        string location = dimNode.Dimension.Caption;
                                        if (attr is MeasuresAttributeDimension mAttr)
                                        {
                                            location = mAttr.MeasureGroupCaption;
                                        }

                                        result.Add(new DimensionListItem
                                        {
                                            Dimension = DimensionViewModel.CreateSearchResultViewModel(attr),
                                            Location = location
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException) { }
                catch (Exception ex)
                {
                    logger.LogError(ex, "An unexpected error occurred while searching for '{SearchText}'.", searchText);
                }

                return result;
            }, searchSource.Token);
        }

        /// <summary>
        /// Setting null goes through the SearchText setter, so the results and search flags are
        /// cleared.
        /// </summary>
        private void ClearSearchText(object sender, RoutedEventArgs e)
        {
            SearchText = null;
        }

        /// <summary>
        /// Makes the two expanders behave like an accordion. Opening one collapses the other and
        /// clears selection in the collapsed part. The null check covers expanderAdvanced not being
        /// assigned yet.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            ShowCommonItemsMenu = (ShowDimensionContextMenu && IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false));

            if (sender == expanderCommon)
            {
                if (expanderAdvanced != null)
                {
                    expanderAdvanced.IsExpanded = false;
                    tvAvailableDimensions.ClearSelectedItems();
                }
            }
            else
            {
                expanderCommon.IsExpanded = false;
                gridCuratedDimensions.SelectedItem = null;
            }

            RaisePropertyChanged(nameof(ShowCommonItemsMenu));
            RaisePropertyChanged(nameof(ShowAddCommonItemMenu));
            RaisePropertyChanged(nameof(ShowRemoveCommonItemMenu));
            RaisePropertyChanged(nameof(CommonFill));
            RaisePropertyChanged(nameof(AdvancedFill));
            RaisePropertyChanged(nameof(ShowAttributesForDimensionItemMenu));
        }

        /// <summary>
        /// Keeps one expander open at all times. Collapsing one runs the expand logic for the
        /// other, then opens it. For example, closing the common list opens the full tree.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (sender == expanderCommon)
            {
                if (!expanderAdvanced.IsExpanded)
                {
                    Expander_Expanded(expanderAdvanced, e);
                    expanderAdvanced.IsExpanded = true;
                }
            }
            else
            {
                if (!expanderCommon.IsExpanded)
                {
                    Expander_Expanded(expanderCommon, e);
                    expanderCommon.IsExpanded = true;
                }
            }

            RaisePropertyChanged(nameof(CommonFill));
            RaisePropertyChanged(nameof(AdvancedFill));
            RaisePropertyChanged(nameof(ShowAttributesForDimensionItemMenu));
        }

        private void GoToAttributesForDimension_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = true; }

        /// <summary>
        /// Switches to the full tree, then finds the top node whose Dimension is the same object as
        /// the selection, and expands and selects it. Clearing the grid selection only removes
        /// items, and DimensionListItemSelectionChanged ignores removals, so SelectedDimension is
        /// still set.
        /// </summary>
        private void GoToAttributesForDimension_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Expander_Expanded(expanderAdvanced, e);
            Dimension selectedDimension = SelectedDimension.Dimension;
            DataDimensionTopNodeViewModel dimensionNode = DisplayDimensions.OfType<DimensionViewModel>()
                .FirstOrDefault(tn => tn.Dimension == selectedDimension) as DataDimensionTopNodeViewModel;
            if (dimensionNode != null)
            {
                dimensionNode.IsExpanded = true;
                dimensionNode.IsSelected = true;
            }
        }

        /// <summary>
        /// Turns whatever the tree reports as selected into a DimensionViewModel. Raw dimensions
        /// and selectable tree items are wrapped in newly created view models. Anything else clears
        /// the selection.
        /// </summary>
        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                SelectedDimension = null;
                return;
            }

            if (e.NewValue is DimensionViewModel dimNode)
            {
                SelectedDimension = dimNode;
            }
            else if (e.NewValue is ISelectableDimensionTreeItem dimTreeItem)
            {
                SelectedDimension = DimensionViewModel.Create(dimTreeItem.Dimension);
            }
            else if (e.NewValue is Dimension dim)
            {
                SelectedDimension = DimensionViewModel.Create(dim);
            }
            else
            {
                SelectedDimension = null;
            }
        }

        /// <summary>
        /// Scrolls the selected item into view. The event is marked handled so ancestor items do
        /// not also react to it.
        /// </summary>
        private void SelectedTreeViewItemChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem item)
            {
                item.BringIntoView();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Finds the dimension from the clicked element's DataContext, which may be a Dimension or
        /// a DimensionViewModel. It raises the double-click event and then asks the host to close.
        /// </summary>
        private void OnPreviewDoubleClickTreeViewItem(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement fwe)
            {
                Dimension dim = null;
                if (fwe.DataContext is Dimension dimension)
                {
                    dim = dimension;
                }
                else if (fwe.DataContext is DimensionViewModel dimNode)
                {
                    dim = dimNode.Dimension;
                }

                if (dim != null)
                {
                    DimensionDoubleClicked?.Invoke(this, new DimensionSelectedEventArgs(dim));
                    CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
                }

                if (fwe.DataContext is IDimensionTreeViewTopLevelViewModel)
                {
                    //This fixes an issue where toggle node expand fires when you enter a textbox on the top level nodes.
                    //Not sure why this works but it gets the job done.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Focusing the item under the cursor selects it before the context menu opens. A
        /// right-click on empty space clears the selection.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Select item on right click - from: https://stackoverflow.com/a/8354066
            TreeViewItem treeViewItem = VisualAncestorSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
            else
            {
                SelectedDimension = null;
            }
        }

        /// <summary>
        /// Only newly added rows update the selection, using the first one. Deselections leave
        /// SelectedDimension as it was.
        /// </summary>
        private void DimensionListItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SelectedDimension = ((DimensionListItem)e.AddedItems[0]).Dimension;
            }
        }

        /// <summary>
        /// Acts on the current SelectedDimension, which the grid's selection handler has already
        /// set from the clicked row.
        /// </summary>
        private void OnDimensionListItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if (SelectedDimension != null)
            {
                DimensionDoubleClicked?.Invoke(this, new DimensionSelectedEventArgs(SelectedDimension.Dimension));

                CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
            }
        }

        /// <summary>
        /// Filters accept data, attribute, variable, lookup and calculated dimensions, and only
        /// while a Report is bound.
        /// </summary>
        private void AddDimensionToSelections_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Dimension dim = SelectedDimension?.Dimension;
            e.CanExecute = Report != null && dim != null
                                && (dim is DataDimension || dim is AttributeDimension || dim is Core.Olap.Elements.Dimensions.Variables.VariableDimension
                                    || dim is Core.Olap.Elements.Dimensions.Lookups.LookupDimension || dim is CalculatedDimension);
        }

        private void AddDimensionToSelections_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedDimension != null)
            {
                AddDimensionToSelectionsRequested?.Invoke(this, new DimensionSelectedEventArgs(SelectedDimension.Dimension));
            }
        }

        /// <summary>
        /// Columns additionally accept the whitespace dimension. They reject any dimension already
        /// on the down or across axis, checked by Contains on each axis.
        /// </summary>
        private void AddDimensionToColumns_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Dimension dim = SelectedDimension?.Dimension;
            e.CanExecute = (Report != null && dim != null
                                && (dim is DataDimension || dim is AttributeDimension || dim is Core.Olap.Elements.Dimensions.Variables.VariableDimension
                                    || dim is Core.Olap.Elements.Dimensions.Lookups.LookupDimension || dim is WhitespaceDimension || dim is CalculatedDimension)
                                && !(Report.DownAxis.Dimensions.Contains(dim) || Report.AcrossAxis.Dimensions.Contains(dim)));
        }

        private void AddDimensionToColumns_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedDimension != null)
            {
                AddDimensionToColumnsRequested?.Invoke(this, new DimensionSelectedEventArgs(SelectedDimension.Dimension));
            }
        }

        private void ViewFieldInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Report != null && SelectedDimension != null;
        }

        private void ViewFieldInfo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewDimensionInfo();
        }

        private void AddToCommonItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Report != null && SelectedDimension != null;
        }

        /// <summary>
        /// Stores the dimension in the report's plugin, then appends it to the visible list without
        /// a rebuild. That puts it at the end instead of in caption order until the next refresh.
        /// </summary>
        private void AddToCommonItems_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Report.PluginManager.Get<CuratedDimensionsPlugin>().Add(SelectedDimension.Dimension);
            AddCuratedDimension(SelectedDimension.Dimension);
            RaisePropertyChanged(nameof(HasCuratedDimensionItems));
            RaisePropertyChanged(nameof(CuratedDimensionItems));
        }

        private void RemoveFromCommonItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Report != null && SelectedDimension != null;
        }

        /// <summary>
        /// Removes from the plugin, then removes the grid row whose view model is the same object
        /// as SelectedDimension. If no row matches, Remove receives null and the list is unchanged.
        /// </summary>
        private void RemoveFromCommonItems_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Report.PluginManager.Get<CuratedDimensionsPlugin>().Remove(SelectedDimension.Dimension);
            CuratedDimensionItems.Remove(CuratedDimensionItems.FirstOrDefault(dli => dli.Dimension == SelectedDimension));
            RaisePropertyChanged(nameof(HasCuratedDimensionItems));
            RaisePropertyChanged(nameof(CuratedDimensionItems));
        }

        /// <summary>
        /// Shows the data dictionary view as a modal dialog for the selected dimension, using the
        /// Report's schema and cube. Any failure is logged and shown as an error dialog.
        /// </summary>
        private void ViewDimensionInfo()
        {
            try
            {
                DataDictionaryView dataDictionary = IocContainer.Instance.Get<DataDictionaryView>();
                dataDictionary.ViewModel.SetDimension(SelectedDimension.Dimension, Report.Schema, Report.CubeUniqueName);
                IocContainer.Instance.Get<UIFactory>().ShowModalView(dataDictionary, "Field Help");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Triggered by the Report property callback. It only refreshes the help visibility.
        /// </summary>
        private void OnReportUpdated()
        {
            RaisePropertyChanged(nameof(DimensionHelpVisible));
        }

        /// <summary>
        /// One row in either grid. DimensionCaption serves as the sort key and is null when no view
        /// model is set.
        /// </summary>
        public class DimensionListItem
        {
            public string DimensionCaption => Dimension?.Dimension.Caption;
            public DimensionViewModel Dimension { get; set; }
            public string Location { get; set; }
        }
    }
}
