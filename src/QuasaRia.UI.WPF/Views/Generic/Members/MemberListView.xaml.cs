/*
 * Shows the members of one OLAP dimension as a searchable, sortable grid whose rows can be
 * selected and checked. A member refresh starts when the control loads, when the dimension, items
 * source or refresh command property changes, or when the user acts; it runs the bound
 * RefreshMembersCommand on a background task and turns the returned members into view models in
 * ItemsSource. BindGrid then groups ItemsSource into MembersInDimension, rebuilds the columns and
 * applies the search filter. For a measures dimension with a report, BindGrid also fills a second
 * "common" list from the report's curated measures, and two expanders act as an accordion between
 * the two lists. The token fields, guarded by synchRoot, let a cancelled or replaced run know it
 * no longer owns the progress state. Nothing is fetched until OnLoaded has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Threading;
using QuasaRia.SharedClientServices.Helpers;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.SharedClientServices.MemberSelection.MemberGrouping;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Controls.ListViews;
using QuasaRia.UI.WPF.Helpers.Converters.Cells;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;

namespace QuasaRia.UI.WPF.Views.Generic.Members;

public partial class MemberListView : INotifyPropertyChanged
{
    /// <summary>
    /// Rebuilt from ItemsSource on every BindGrid call, cleared first, in the order returned by the
    /// grouping step. Unlike ItemsSource, it is the grouped view.
    /// </summary>
    public ObservableCollection<MemberViewModel> MembersInDimension { get; } = new();
    /// <summary>
    /// Filled only for a measures dimension when Report is set: calculated measures from
    /// ItemsSource first, then the curated measures that were found in MembersInDimension. The add
    /// and remove routed commands also change it.
    /// </summary>
    public ObservableCollection<MemberViewModel> CommonMembersInMeasuresDimension { get; } = new();

    /// <summary>
    ///     Gets whether or not the list is virtualized.
    /// </summary>
    public bool VirtualizeListView => MembersInDimension.Count > 100;

    /// <summary>
    /// The default view of the grid's ItemsSource, captured in BindGrid. SetFilterOnCollectionView
    /// does nothing while this is null, so the search filter applies only after the first bind.
    /// </summary>
    private ICollectionView? memberListCollectionView;

    private string? getMembersStartTime;
    private bool isGetMembersInProgress;

    /// <summary>
    /// Read once in the constructor and left false in design mode. When true, RefreshMemberColumns
    /// appends a "Member Type" column.
    /// </summary>
    private readonly bool advancedFeaturesEnabled;
    /// <summary>
    /// Static, so every instance shares it, and each constructed instance outside design mode
    /// overwrites it with the setting value. It chooses which expander opens first for measures.
    /// </summary>
    private static bool showAllMeasuresByDefault;
    /// <summary>
    /// Kept in step with the grid's SelectionChanged events and cleared when the dimension changes.
    /// The same list is what SelectedItems receives.
    /// </summary>
    private readonly List<MemberViewModel?> selectedItems = new();

    /// <summary>
    /// Until OnLoaded sets this, RefreshMembers only clears the lists. Property callbacks that fire
    /// during construction or binding therefore start no fetch.
    /// </summary>
    private bool onLoadedCalled;
    private bool displayInGroups = true;

    /// <summary>
    /// Guards reportRunCancellationTokenSource and threadCancellationToken, which RefreshMembers
    /// replaces and clears and CancelGetMembers reads.
    /// </summary>
    private readonly object synchRoot = new();
    private CancellationTokenSource? reportRunCancellationTokenSource;

    /// <summary>
    /// The token of the run that currently owns the progress state. A run compares it with its own
    /// local token to learn whether a newer run has replaced it.
    /// </summary>
    private ThreadCancellationToken? threadCancellationToken;
    private readonly ListViewSorter listViewSorter = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Holds the raw member view models of the last fetch. RefreshMembers clears and refills it,
    /// and assigning a new collection triggers a refresh through refreshMembersCallback.
    /// </summary>
    public ObservableCollection<MemberViewModel> ItemsSource
    {
        get => (ObservableCollection<MemberViewModel>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public OlapReport? Report
    {
        get => (OlapReport?)GetValue(ReportProperty);
        set => SetValue(ReportProperty, value);
    }

    public DimensionViewModel? Dimension
    {
        get => (DimensionViewModel?)GetValue(DimensionProperty);
        set
        {
            // Bindings set the dependency property without calling this setter.
            // dimensionChangedCallback raises the same two notifications, so they fire in both
            // cases.
            SetValue(DimensionProperty, value);
            RaisePropertyChanged(nameof(IsMeasuresDim));
            RaisePropertyChanged(nameof(IsNotMeasuresDim));
        }
    }

    /// <summary>
    /// Executed on a background thread with a RefreshMembersEventArgs that it is expected to fill
    /// with MembersInDimension and, optionally, CheckedMembers. Assigning it triggers a refresh.
    /// </summary>
    public RelayCommand? RefreshMembersCommand
    {
        get => (RelayCommand?)GetValue(RefreshMembersCommandProperty);
        set => SetValue(RefreshMembersCommandProperty, value);
    }

    /// <summary>
    /// Receives the whole SelectedItems sequence as its parameter when a row is double-clicked.
    /// </summary>
    public RelayCommand? DoubleClickMemberCommand
    {
        get => (RelayCommand?)GetValue(DoubleClickMemberCommandProperty);
        set => SetValue(DoubleClickMemberCommandProperty, value);
    }

    /// <summary>
    /// Two-way by default. SelectedMembersChanged writes it back to the owner on every selection
    /// change.
    /// </summary>
    public IEnumerable<MemberViewModel?> SelectedItems
    {
        get => (IEnumerable<MemberViewModel?>)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }

    /// <summary>
    /// When true, RefreshMemberColumns adds a first column bound to IsChecked and headed by
    /// StatusColumnTitle, so StatusColumnTitle must then be set.
    /// </summary>
    public bool DisplayStatusColumn
    {
        get => (bool)GetValue(DisplayStatusColumnProperty);
        set => SetValue(DisplayStatusColumnProperty, value);
    }

    public string? StatusColumnTitle
    {
        get => (string?)GetValue(StatusColumnTitleProperty);
        set => SetValue(StatusColumnTitleProperty, value);
    }

    /// <summary>
    /// Passed to the grouping request, and a change regroups the grid through
    /// canGroupChangedCallback without fetching again.
    /// </summary>
    public bool CanGroup
    {
        get => (bool)GetValue(CanGroupProperty);
        set => SetValue(CanGroupProperty, value);
    }

    /// <summary>
    /// True for any dimension that is not a DataDimension, or for a DataDimension with at least one
    /// visible key column. BindGrid hides the group-by-code checkbox when this is false.
    /// </summary>
    public bool CanUngroup => Dimension?.Dimension is not DataDimension dimension ||
                              dimension.KeyColumns.Any(d => d.Visible);

    public bool DisplayInGroups
    {
        get => displayInGroups;
        set
        {
            // Regroups the existing ItemsSource only on an actual change; the members are not
            // fetched again.
            if (displayInGroups != value)
            {
                displayInGroups = value;
                BindGrid();
            }
        }
    }

    /// <summary>
    /// Assigned in the constructor; the null! initializer only satisfies nullable analysis until
    /// then.
    /// </summary>
    public RelayCommand CancelGetMembersCommand { get; private set; } = null!;

    public RelayCommand RefreshButtonClickedCommand { get; private set; } = null!;

    public bool IsMeasuresDim => Dimension?.Dimension is MeasuresDimension;

    public bool IsNotMeasuresDim => !IsMeasuresDim;

    /// <summary>
    /// A non-measures dimension always shows the full list, while a measures dimension shows it
    /// only while the advanced expander is open.
    /// </summary>
    public bool AdvancedListVisible => !IsMeasuresDim || expanderAdvanced.IsExpanded;

    /// <summary>
    /// Read only in OnLoaded, so setting it later has no effect on the common-items menus.
    /// </summary>
    public bool ShowMeasureMembersContextMenu { get; set; }


    /// <summary>
    /// Set once in OnLoaded. Expander_Expanded passes its value to whichever of the add and remove
    /// menu flags fits the open list.
    /// </summary>
    public bool ShowCommonItemsMenu { get; private set; }

    public bool ShowAddCommonItemMenu { get; private set; }

    public bool ShowRemoveCommonItemMenu { get; private set; }

    /// <summary>
    /// Holds text such as "Retrieval started at: 14:05:09" while a fetch runs, and null once the
    /// owning run ends.
    /// </summary>
    public string? GetMembersStartTime
    {
        get => getMembersStartTime;
        set
        {
            if (value != getMembersStartTime)
            {
                getMembersStartTime = value;
                RaisePropertyChanged(nameof(GetMembersStartTime));
            }
        }
    }

    public bool IsGetMembersInProgress
    {
        get => isGetMembersInProgress;
        set
        {
            if (value != isGetMembersInProgress)
            {
                isGetMembersInProgress = value;
                RaisePropertyChanged(nameof(IsGetMembersInProgress));
            }
        }
    }

    /// <summary>
    /// Computed from the text box. It is raised by hand after the search text changes or is
    /// cleared.
    /// </summary>
    public bool HasSearchCriteria => txtSearch.Text.Length > 0;

    private StackPanelFill CommonFill
    {
        get
        {
            // Auto while the common expander is closed, Fill while it is open.
            StackPanelFill result = StackPanelFill.Auto;

            if (expanderCommon.IsExpanded)
            {
                result = StackPanelFill.Fill;
            }

            return result;
        }
    }

    private StackPanelFill AdvancedFill
    {
        get
        {
            // Auto while the advanced expander is closed, Ignored while it is open.
            StackPanelFill result = StackPanelFill.Auto;

            if (expanderAdvanced.IsExpanded)
            {
                result = StackPanelFill.Ignored;
            }

            return result;
        }
    }

    /// <summary>
    ///     It is not possible to add custom event to .NET control as we want to do.
    ///     That's why the workaround is to create RoutedCommand as part of the control and use the Binding attribute
    /// </summary>
    public static RoutedUICommand AddToCommonItemsCommand { get; private set; } = new(
        "Add to Common Items",
        "AddToCommonItems", typeof(MemberListView));

    /// <summary>
    ///     It is not possible to add custom event to .NET control as we want to do.
    ///     That's why the workaround is to create RoutedCommand as part of the control and use the Binding attribute
    /// </summary>
    public static RoutedUICommand RemoveFromCommonItemsCommand { get; private set; } = new(
        "Remove from Common Items",
        "RemoveFromCommonItems", typeof(MemberListView));

    /// <summary>
    /// Shared by the Dimension, RefreshMembersCommand and ItemsSource properties. It always allows
    /// cached reads, unlike the refresh button.
    /// </summary>
    private static readonly PropertyChangedCallback refreshMembersCallback = (d, args) =>
        {
            MemberListView view = (MemberListView)d;
            view.RefreshMembers(true);
        };

    /// <summary>
    /// Resets the search text and the selection before refreshing, so the previous dimension's
    /// filter and selection never carry over to the new member list.
    /// </summary>
    private static readonly PropertyChangedCallback dimensionChangedCallback = (d, args) =>
    {
        if (args.NewValue != args.OldValue)
        {
            MemberListView view = (MemberListView)d;
            view.ClearSearchText();
            view.selectedItems.Clear();
            refreshMembersCallback(d, args);
            view.RaisePropertyChanged(nameof(IsMeasuresDim));
            view.RaisePropertyChanged(nameof(IsNotMeasuresDim));
            // For measures, the setting chooses the full (advanced) list or the common list. Other
            // dimensions always open the full list.
            if (view.IsMeasuresDim)
            {
                view.Expander_Expanded(showAllMeasuresByDefault ? view.expanderAdvanced : view.expanderCommon,
                    new RoutedEventArgs());
            }
            else
            {
                view.Expander_Expanded(view.expanderAdvanced, new RoutedEventArgs());
            }
        }
    };

    /// <summary>
    /// One-way by default. It supplies the curated-measures plugin for the common list and the add
    /// and remove commands.
    /// </summary>
    public static readonly DependencyProperty ReportProperty
        = DependencyProperty.Register(nameof(Report),
            typeof(OlapReport), typeof(MemberListView),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = false });

    public static readonly DependencyProperty DimensionProperty
        = DependencyProperty.Register(nameof(Dimension),
            typeof(DimensionViewModel), typeof(MemberListView),
            new PropertyMetadata(dimensionChangedCallback));

    public static readonly DependencyProperty RefreshMembersCommandProperty
        = DependencyProperty.Register(nameof(RefreshMembersCommand),
            typeof(RelayCommand), typeof(MemberListView),
            new PropertyMetadata(refreshMembersCallback));

    public static readonly DependencyProperty DoubleClickMemberCommandProperty
        = DependencyProperty.Register(nameof(DoubleClickMemberCommand),
            typeof(RelayCommand), typeof(MemberListView));

    public static readonly DependencyProperty SelectedItemsProperty
        = DependencyProperty.Register(nameof(SelectedItems),
            typeof(IEnumerable<MemberViewModel?>),
            typeof(MemberListView),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });

    public static readonly DependencyProperty DisplayStatusColumnProperty
        = DependencyProperty.Register(nameof(DisplayStatusColumn),
            typeof(bool), typeof(MemberListView),
            new FrameworkPropertyMetadata(false) { BindsTwoWayByDefault = true });

    public static readonly DependencyProperty StatusColumnTitleProperty
        = DependencyProperty.Register(nameof(StatusColumnTitle),
            typeof(string), typeof(MemberListView),
            new FrameworkPropertyMetadata {BindsTwoWayByDefault = true});

    /// <summary>
    /// The default collection in the metadata would be shared by every instance. The constructor
    /// gives each instance its own through SetCurrentValue.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty
        = DependencyProperty.Register(nameof(ItemsSource),
            typeof(ObservableCollection<MemberViewModel>),
            typeof(MemberListView),
            new FrameworkPropertyMetadata(new ObservableCollection<MemberViewModel>(), refreshMembersCallback));

    /// <summary>
    /// Regroups and rebinds the current ItemsSource whenever CanGroup changes.
    /// </summary>
    private static readonly PropertyChangedCallback canGroupChangedCallback = (d, args) =>
    {
        MemberListView view = (MemberListView)d;
        view.BindGrid();
    };

    public static readonly DependencyProperty CanGroupProperty
        = DependencyProperty.Register(nameof(CanGroup),
            typeof(bool), typeof(MemberListView),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                canGroupChangedCallback));

    public MemberListView()
    {
        // InitializeComponent runs first so that the named controls used by the callbacks exist
        // before any property is set.
        InitializeComponent();
        // This fires refreshMembersCallback, but onLoadedCalled is still false, so RefreshMembers
        // only clears the lists.
        SetCurrentValue(ItemsSourceProperty, new ObservableCollection<MemberViewModel>());
        ClaimTypes claims = new();
        // The refresh button passes false, so the command is asked not to read from cache. All
        // other triggers pass true.
        RefreshButtonClickedCommand = new RelayCommand("Refresh Members", claims.Unsecured,
            p => { RefreshMembers(false); });
        RaisePropertyChanged(nameof(RefreshButtonClickedCommand));
        // Enabled only while IsGetMembersInProgress is true.
        CancelGetMembersCommand = new RelayCommand("Cancel Refresh Members", claims.Unsecured,
            p => { CancelGetMembers(); },
            p => IsGetMembersInProgress);
        RaisePropertyChanged(nameof(CancelGetMembersCommand));

        // Skips the IoC container in the designer, leaving both flags false.
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();
            advancedFeaturesEnabled = settings.Get("AdvancedFeaturesEnabled", false);
            showAllMeasuresByDefault = settings.Get("ShowAllDimensionsMeasuresByDefault", false);
        }
    }

    /// <summary>
    /// Lets callers regroup and redraw after changing members in ItemsSource, without fetching
    /// again.
    /// </summary>
    public void MemberListUpdated()
    {
        BindGrid();
    }

    /// <summary>
    /// Reads the command, the token, the dimension and the checkbox on the UI thread before
    /// starting the task, because WPF dependency properties and controls cannot be read from the
    /// worker. It requires threadCancellationToken and Dimension to be set, which RefreshMembers
    /// ensures.
    /// </summary>
    private Task<RefreshMembersEventArgs> RefreshMembersAsync(bool allowReadCache)
    {
        RelayCommand refreshMembersCmd = RefreshMembersCommand!;
        RefreshMembersEventArgs args = new()
        {
            CancellationToken = threadCancellationToken!.CancellationToken,
            AllowReadCache = allowReadCache
        };
        // ExcludeInactiveMembers is set only when the inactive-members option applies to this
        // dimension; otherwise it keeps its default.
        if (ActiveAttributeHelper.ShowIncludeInactiveMembersOption(Dimension!.Dimension))
        {
            args.ExcludeInactiveMembers = !chkIncludeInactiveMembers.IsChecked.GetValueOrDefault();
        }
        // Exceptions from the command are caught into args.Error instead of faulting the task. The
        // awaiting code always gets args back and reports the failure through HasError.
        return Task.Factory.StartNew(() =>
        {
            try
            {
                refreshMembersCmd.Execute(args);
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            return args;
        });
    }

    /// <summary>
    /// Runs on the UI thread. All exceptions are handled inside, because an async void method has
    /// no caller to observe them.
    /// </summary>
    private async void RefreshMembers(bool allowReadCache)
    {
        // A call made while a fetch is running is dropped, not queued.
        if (IsGetMembersInProgress)
        {
            return;
        }

        if (!onLoadedCalled || Dimension == null || RefreshMembersCommand == null)
        {
            MembersInDimension.Clear();
            CommonMembersInMeasuresDimension.Clear();
            return;
        }

        ThreadCancellationToken? localToken = null;
        try
        {
            IsGetMembersInProgress = true;
            GetMembersStartTime = $"Retrieval started at: {DateTime.Now:HH:mm:ss}";
            // Every run gets a fresh pair of tokens, and the local copy identifies this run later
            // on.
            lock (synchRoot)
            {
                reportRunCancellationTokenSource = new CancellationTokenSource();
                threadCancellationToken = localToken = new ThreadCancellationToken();
            }

            // Cleared before the await, so the grid is empty while the fetch runs.
            ItemsSource.Clear();
            RefreshMembersEventArgs args = await RefreshMembersAsync(allowReadCache);
            // A cancelled run skips showing an error only if the command did not fail. When both
            // happen, the error dialog is still shown.
            if (args.HasError)
            {
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(args.Error!);
            }
            else if (localToken?.IsCancellationRequested == false)
            {
                // Each fetched member is wrapped in a new view model, and those whose Member
                // appears in CheckedMembers start checked.
                List<MemberViewModel> list =
                    args.MembersInDimension!.Select(m => new MemberViewModel(m)).ToList();
                if (args.CheckedMembers is { } checkedMembers && checkedMembers.Any())
                {
                    list.Where(viewModel => checkedMembers.Contains(viewModel.Member)).ForEach(
                        // ReSharper disable once RedundantLambdaParameterType
                        (MemberViewModel viewModel) =>
                        {
                            viewModel.IsChecked = true;
                        });
                }
                list.ForEach(ItemsSource.Add);
            }

            // Runs for errors and cancellations too, so the grid is regrouped from whatever
            // ItemsSource holds, which may be empty.
            BindGrid();

            lock (synchRoot)
            {
                // Clears the fields only if no newer run has replaced them, so a newer run's
                // tokens are never dropped.
                if (threadCancellationToken == localToken)
                {
                    reportRunCancellationTokenSource = null;
                    threadCancellationToken = null;
                }
            }
        }
        catch (Exception ex)
        {
            IocContainer.Instance.Get<IOldLogger>()
                .Error<MemberListView>(
                    $@"Exception while refreshing member list for dimension " +
                    $"{Dimension.Dimension.UniqueName}.", ex);
            IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
        }
        finally
        {
            // Example: run A is cancelled, so CancelGetMembers clears the progress flag, and run B
            // then installs its own token. When A later reaches this point, the field holds B's
            // token rather than A's, so A leaves B's start time and progress flag alone.
            if (threadCancellationToken == null || threadCancellationToken == localToken)
            {
                GetMembersStartTime = null;
                IsGetMembersInProgress = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds MembersInDimension, the columns, the filter and, for measures, the common list from
    /// ItemsSource. The wait cursor is disposed at the end of the method.
    /// </summary>
    private void BindGrid()
    {
        using QuasaRiaWaitCursor cursor = new();
        // Clears the sort before regrouping so that the grouping order is what the grid shows.
        MembersInDimension.Clear();
        ICollectionView collectionView = CollectionViewSource.GetDefaultView(MembersInDimension);
        if (collectionView != null) {
            collectionView.SortDescriptions.Clear();
        }

        // Returns with an empty list when the control is not ready.
        if (Dimension == null || RefreshMembersCommand == null)
        {
            return;
        }

        // Maps each grouping key back to its existing view model, so the grouped output reuses the
        // same instances and their checked state. The indexer overwrites a repeated key instead of
        // throwing.
        Dictionary<GroupedMemberInterim, MemberViewModel> dicInterimToMember = new();
        foreach (MemberViewModel memberViewModel in ItemsSource)
        {
            GroupedMemberInterim interim = new(memberViewModel.Member, memberViewModel.IsChecked);
            dicInterimToMember[interim] = memberViewModel;
        }
        
        // The grouping result decides the row order, whether key columns and captions are shown,
        // and whether the group-by-code option applies.
        GroupMembersResult memberGroupResult = GroupMembersByCodeCaption.Group(
            new GroupMembersRequest(dicInterimToMember.Keys,
                Dimension.Dimension, CanGroup, DisplayInGroups));
        chkGroupByCode.Visibility =
            CanUngroup && memberGroupResult.ShowGroupByCodeOption ? Visibility.Visible : Visibility.Collapsed;
        foreach (GroupedMemberInterim groupedMemberInterim in memberGroupResult.GroupedMembers)
        {
            // The indexer throws if the grouping returns a key that was not in the request.
            MemberViewModel memberViewModel = dicInterimToMember[groupedMemberInterim];
            MembersInDimension.Add(memberViewModel);
        }

        chkIncludeInactiveMembers.Visibility =
            ActiveAttributeHelper.ShowIncludeInactiveMembersOption(Dimension.Dimension) ? Visibility.Visible : Visibility.Collapsed;

        RefreshMemberColumns(memberGroupResult.DisplayKeyColumns, memberGroupResult.HasCaptions, gridAvailableMembers);
        // Captured after the columns are rebuilt. SetFilterOnCollectionView filters this view.
        memberListCollectionView =
            CollectionViewSource.GetDefaultView(gridAvailableMembers.ItemsSource);

        SetFilterOnCollectionView();

        // VirtualizeListView depends on the new count, for example 101 members turns
        // virtualization on.
        RaisePropertyChanged(nameof(VirtualizeListView));
        collectionView?.Refresh();

        if (!IsMeasuresDim)
        {
            return;
        }
        // Measures open sorted by "Measure Group", then "Code", both ascending.
        listViewSorter.Sort(gridAvailableMembers, ListSortDirection.Ascending,
            new[] {"Measure Group", "Code"});

        CommonMembersInMeasuresDimension.Clear();
        if (Report == null)
        {
            return;
        }
        RefreshMemberColumns(memberGroupResult.DisplayKeyColumns, memberGroupResult.HasCaptions,
            gridCommonMeasureMembers);
        // Curated measures are ordered by group caption, then by code value, before they are
        // matched.
        IOrderedEnumerable<MeasureMember> commonMeasures =
            Report.PluginManager.Get<CuratedDimensionsPlugin>().CuratedMeasures
                .OrderBy(d => d.MeasureGroupCaption).ThenBy(d => d.CodeValue);
        foreach (MemberViewModel item in ItemsSource)
        {
            // Calculated members of the measures dimension are always treated as common, ahead of
            // the curated ones.
            if (item.Member is CalculatedMember {Dimension: MeasuresDimension})
            {
                CommonMembersInMeasuresDimension.Add(item);
            }
        }
        foreach (MeasureMember measureMem in commonMeasures)
        {
            // A curated measure is listed only if it was fetched; one not in MembersInDimension is
            // skipped silently.
            MemberViewModel? vm = MembersInDimension.FirstOrDefault(m => m.Member == measureMem);
            if (vm != null)
            {
                CommonMembersInMeasuresDimension.Add(vm);
            }
        }

        RaisePropertyChanged(nameof(CommonMembersInMeasuresDimension));
    }

    /// <summary>
    /// The filter lambda captures the search text as it was at call time, so the filter must be
    /// reassigned on every text change, as SearchTextChanged does. Items without a Member always
    /// pass.
    /// </summary>
    private void SetFilterOnCollectionView()
    {
        string searchText = txtSearch.Text;

        if (memberListCollectionView is not null)
        {
            // Clears the sort descriptions on the MembersInDimension view each time the filter is
            // set.
            ICollectionView? collectionView = CollectionViewSource.GetDefaultView(this.MembersInDimension);
            if (collectionView != null) {
                collectionView.SortDescriptions.Clear();
            }
            memberListCollectionView.Filter = x =>
            {
                MemberViewModel? mem = x as MemberViewModel;
                return mem?.Member == null || MemberFilters.SearchFilter(mem.Member, searchText);
            };
        }
    }

    /// <summary>
    /// Column order is: status (optional), Code, Caption when present, Measure Group, key columns
    /// when shown, then Member Type with advanced features.
    /// </summary>
    private void RefreshMemberColumns(bool displayKeyColumns, bool hasCaptions, ListView gridToBind)
    {
        ((GridView)gridToBind.View).Columns.Clear();
        DataCellViewValueConverter valueConverter = new();

        if (DisplayStatusColumn)
        {
            AddColumnToGrid(StatusColumnTitle!, new Binding("IsChecked")
            {
                Converter = valueConverter
            }, gridToBind);
        }

        UniqueList<string> columnNames = new() { "Code" };
        if (hasCaptions)
        {
            columnNames.Add("Caption");
        }

        // Tests the view model type, unlike IsMeasuresDim, which tests the dimension model.
        if (Dimension is MeasuresDimensionNodeViewModel)
        {
            columnNames.Add("Measure Group");
        }

        // Key columns are added only when the grouping result asks for them.
        if (Dimension!.Dimension is DataDimension dataMember && displayKeyColumns)
        {
            columnNames.AddRange(dataMember.KeyColumns.Select(k => k.ColumnName));
        }

        foreach (string columnName in columnNames)
        {
            AddColumn(columnName, valueConverter, gridToBind);
        }

        if (advancedFeaturesEnabled)
        {
            AddColumnToGrid("Member Type", new Binding("Member Type")
            {
                Converter = valueConverter
            }, gridToBind);
        }
    }

    /// <summary>
    /// Picks the value type for the column: an attribute dimension uses its own type, and a data
    /// dimension looks up the attribute with this column name, which overrides the first choice
    /// when found.
    /// </summary>
    private void AddColumn(string columnName, DataCellViewValueConverter valueConverter, ListView gridToBind)
    {
        Binding b = new(columnName) { Converter = valueConverter };
        VariantType variantType = VariantType.Unknown;
        AttributeDimension? d = Dimension!.Dimension as AttributeDimension;
        if (d != null)
        {
            variantType = d.VariantType;
        }

        DataDimension? dm = Dimension.Dimension as DataDimension;
        if (dm != null)
        {
            d = dm.Attribute(columnName);
            if (d != null)
            {
                variantType = d.VariantType;
            }
        }

        // Only DateTime and Timespan get a format. For example, under the en-US ShortDatePattern
        // "M/d/yyyy", a Timespan column is shown as "M/d/yyyy HH:mm:ss". Other date types are left
        // unformatted.
        if (variantType.HasDates())
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            if (variantType == VariantType.DateTime)
            {
                b.StringFormat = format.ShortDatePattern;
            }
            else if (variantType == VariantType.Timespan)
            {
                b.StringFormat = format.ShortDatePattern + " HH:mm:ss";
            }
        }

        AddColumnToGrid(columnName, b, gridToBind);
    }

    /// <summary>
    /// The same binding instance serves as both the DisplayMemberBinding and the TextBlock binding
    /// of the cell template.
    /// </summary>
    private static void AddColumnToGrid(string columnName, Binding binding, ListView gridToBind)
    {
        GridViewColumn column = new() {Header = columnName, DisplayMemberBinding = binding};
        DataTemplate cellTemplate = new();
        FrameworkElementFactory factory = new(typeof(TextBlock));
        factory.SetBinding(TextBlock.TextProperty, binding);
        cellTemplate.VisualTree = factory;
        column.CellTemplate = cellTemplate;
        ((GridView)gridToBind.View).Columns.Add(column);
    }

    /// <summary>
    /// Walks up the visual tree from the clicked element, so the command runs only when the click
    /// landed inside a row and not on a header or empty space.
    /// </summary>
    private void MemberMouseDoubleClicked(object sender, MouseButtonEventArgs e)
    {
        if (SelectedItems != null && SelectedItems.Any())
        {
            DependencyObject? depObj = (DependencyObject?)e.OriginalSource;

            while (depObj != null && depObj is not ListViewItem)
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }

            if (depObj is ListViewItem)
            {
                DoubleClickMemberCommand?.Execute(SelectedItems);
            }
        }
    }

    /// <summary>
    /// Reapplies the filter with the new text. For measures it also switches to the full list,
    /// because the filter works on that list.
    /// </summary>
    private void SearchTextChanged(object sender, TextChangedEventArgs e)
    {
        using QuasaRiaWaitCursor desktopCursor = new();
        SetFilterOnCollectionView();
        RaisePropertyChanged(nameof(HasSearchCriteria));
        if (!IsMeasuresDim)
        {
            return;
        }
        Expander_Expanded(expanderAdvanced, new RoutedEventArgs());
        expanderAdvanced.IsExpanded = true;
    }

    /// <summary>
    /// Fetches again so the command can apply the new ExcludeInactiveMembers value; cached reads
    /// stay allowed.
    /// </summary>
    private void chkIncludeInactiveMembers_Changed(object sender, RoutedEventArgs e)
    {
        using QuasaRiaWaitCursor desktopCursor = new();
        RefreshMembers(true);
    }

    private void ClearSearchText(object sender, RoutedEventArgs e)
    {
        ClearSearchText();
    }

    private void ClearSearchText()
    {
        // Setting the text also raises SearchTextChanged, which reapplies the now empty filter.
        txtSearch.Text = string.Empty;
        RaisePropertyChanged(nameof(HasSearchCriteria));
    }

    private void SelectedMembersChanged(object sender, SelectionChangedEventArgs e)
    {
        // Applies the change incrementally, removing deselected items and appending newly selected
        // ones, rather than re-reading the grid selection.
        e.RemovedItems.OfType<MemberViewModel>().ForEach(m => { selectedItems.Remove(m); });
        selectedItems.AddRange(e.AddedItems.OfType<MemberViewModel>());
        SelectedItems = selectedItems.AsEnumerable();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Must be set before RefreshMembers, whose guard otherwise just clears the lists.
        onLoadedCalled = true;
        // The common-items menus require the context-menu flag, a measures dimension and the
        // advanced-features setting together.
        ShowCommonItemsMenu =
            ShowMeasureMembersContextMenu && IsMeasuresDim &&
            IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false);
        RefreshMembers(true);
        // The expander state is set after the refresh starts. Expander_Expanded then closes the
        // other expander and sets the matching menu flags.
        expanderAdvanced.IsExpanded = showAllMeasuresByDefault;
        Expander_Expanded(showAllMeasuresByDefault ? expanderAdvanced : expanderCommon, e);
    }

    private void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void CancelGetMembers()
    {
        lock (synchRoot)
        {
            // Acts only while a run is in progress and owns both tokens. Clearing the progress
            // flag at once lets a new fetch start while the cancelled run still finishes in the
            // background.
            if (IsGetMembersInProgress && threadCancellationToken != null && reportRunCancellationTokenSource != null)
            {
                threadCancellationToken.Cancel();
                reportRunCancellationTokenSource.Cancel();
                IsGetMembersInProgress = false;
            }
        }

        // Logged on every call, even when nothing was running.
        IocContainer.Instance.Get<IOldLogger>().Debug<MemberListView>($@"Refresh Members cancelled.");
    }

    private void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
    {
        listViewSorter.ColumnHeaderClickedHandler(sender, e);
    }

    /// <summary>
    /// Keeps the two expanders mutually exclusive: opening one closes the other and offers either
    /// the add or the remove menu. The null checks cover calls made before the named elements
    /// exist.
    /// </summary>
    private void Expander_Expanded(object sender, RoutedEventArgs e)
    {
        if (sender == expanderCommon)
        {
            ShowAddCommonItemMenu = false;
            ShowRemoveCommonItemMenu = ShowCommonItemsMenu;

            if (expanderAdvanced != null)
            {
                expanderAdvanced.IsExpanded = false;
            }
        }
        else
        {
            ShowAddCommonItemMenu = ShowCommonItemsMenu;
            ShowRemoveCommonItemMenu = false;
            expanderCommon.IsExpanded = false;
        }

        RaisePropertyChanged(nameof(ShowCommonItemsMenu));
        RaisePropertyChanged(nameof(ShowAddCommonItemMenu));
        RaisePropertyChanged(nameof(ShowRemoveCommonItemMenu));
        RaisePropertyChanged(nameof(AdvancedListVisible));
        RaisePropertyChanged(nameof(CommonFill));
        RaisePropertyChanged(nameof(AdvancedFill));
        // Column widths are recomputed after a switch, because the newly shown list may have been
        // laid out while hidden.
        if (gridAvailableMembers != null && gridCommonMeasureMembers != null)
        {
            ListViewColumnSizingHelper.AutoSizeColumns(gridAvailableMembers);
            ListViewColumnSizingHelper.AutoSizeColumns(gridCommonMeasureMembers);
        }
    }

    /// <summary>
    /// Collapsing one expander reopens the other, so one list is always visible; the handler is
    /// called first so its flags are set before IsExpanded changes.
    /// </summary>
    private void Expander_Collapsed(object sender, RoutedEventArgs e)
    {
        // Make it so that you can't collapse everything. One list must always be expanded
        if (sender == expanderCommon)
        {
            if (!expanderAdvanced.IsExpanded)
            {
                Expander_Expanded(expanderAdvanced, e);
                expanderAdvanced.IsExpanded = true;
            }
        }
        else if (!expanderCommon.IsExpanded)
        {
            Expander_Expanded(expanderCommon, e);
            expanderCommon.IsExpanded = true;
        }

        RaisePropertyChanged(nameof(CommonFill));
        RaisePropertyChanged(nameof(AdvancedFill));
    }

    private void AddToCommonItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Requires a report, because the curated measures live in its plugin, and a non-empty
        // selection.
        e.CanExecute = Report != null && SelectedItems?.Any() == true;
    }

    private void AddToCommonItems_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        CuratedDimensionsPlugin commonItemsPlugin = Report!.PluginManager.Get<CuratedDimensionsPlugin>();
        // Copied with ToList before looping. Each member is cast with as, so a non-measure reaches
        // the plugin as null and is still added to the common list.
        foreach (MemberViewModel vm in SelectedItems.ToList())
        {
            commonItemsPlugin.Add(vm.Member as MeasureMember);
            CommonMembersInMeasuresDimension.Add(vm);
        }

        RaisePropertyChanged(nameof(CommonMembersInMeasuresDimension));
    }

    private void RemoveFromCommonItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = Report != null && SelectedItems?.Any() == true;
    }

    /// <summary>
    /// Removes each selected item from both the plugin and the visible common list; the member is
    /// cast as in the add handler.
    /// </summary>
    private void RemoveFromCommonItems_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        CuratedDimensionsPlugin commonItemsPlugin = Report!.PluginManager.Get<CuratedDimensionsPlugin>();
        foreach (MemberViewModel vm in SelectedItems.ToList())
        {
            commonItemsPlugin.Remove(vm.Member as MeasureMember);
            CommonMembersInMeasuresDimension.Remove(vm);
        }

        RaisePropertyChanged(nameof(CommonMembersInMeasuresDimension));
    }
}
