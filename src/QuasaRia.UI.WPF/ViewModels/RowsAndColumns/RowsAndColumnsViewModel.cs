/*
 * Coordinates three tab view models over one OlapReport (a pivot layout, a column order list and
 * an allowable-columns selection) and defines a per-dimension grid item view model. Whenever the
 * selected tab changes, and before Save or Validate, the tab being left pushes its state into the
 * other two. Leaving the pivot refreshes allowable columns and rebuilds column order. Leaving
 * column order rewrites the pivot dimensions. Leaving allowable columns rebuilds column order with
 * the current selection. The coordinator also forwards the too-many-columns flag from the
 * allowable-columns model and refreshes its columns when pivot dimensions change while that flag
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Validation;

using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.ViewModels.Columns;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns.AllowableColumns;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns.Pivot;
using QuasaRia.Core.Olap.Selections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Reports.Olap.Captions;

namespace QuasaRia.UI.WPF.ViewModels.RowsAndColumns
{
    public class RowsAndColumnsViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// List positions match SelectedTabIndex values because of the add order in the
        /// constructor: pivot at 0, column order at 1 and allowable columns at 2.
        /// </summary>
        private readonly List<IRowsAndColumnsTabDataContext> viewModelsInOrder = new List<IRowsAndColumnsTabDataContext>();
        private int selectedTabIndex = 0; // 0 = pivot, 1 = Column Order, 2 = Allowable Columns

        /// <summary>
        /// Rebuilt from AcrossAxis.MaxColumnCount on every read and used as the lead text of the
        /// prompt in Validate.
        /// </summary>
        public static string TooManyColumnsGeneratedMessage =>
            TooManyColumnsException.GetErrorMessage(AcrossAxis.MaxColumnCount);

        public PivotViewModel PivotViewModel { get; }

        public ColumnOrderViewModel ColumnOrderViewModel { get; }

        public AllowableColumnsViewModel AllowableColumnsViewModel { get; }
        
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            // The outgoing tab is read before the index changes, so the sync runs for the tab
            // being left. For example, going from 0 to 2 runs OnLeavingPivotView. Assigning the
            // current index does nothing.
            set
            {
                if (selectedTabIndex != value)
                {
                    var old = viewModelsInOrder[selectedTabIndex];
                    selectedTabIndex = value;
                    OnLeaveCurrentTab(old);
                }
            }
        }

        /// <summary>
        /// True when the allowable-columns selection holds any selections.
        /// </summary>
        public bool ValueColumnFiltersSet => AllowableColumnsViewModel.CompoundSelectionViewModel.HasSelections;

        public bool TooManyColumns => AllowableColumnsViewModel.TooManyColumns;
        
        /// <summary>
        /// Initializes a new instance of the RowsAndColumnsViewModel with the specified report.
        /// </summary>
        /// <param name="report">The OLAP report containing rows, columns, and dimension definitions to manage.</param>
        public RowsAndColumnsViewModel(OlapReport report)
        {
            report.RequiresNotNull(nameof(report));

            // The pivot must be created before the allowable-columns model, which receives it in
            // its constructor.
            PivotViewModel = new PivotViewModel(report);
            ColumnOrderViewModel = new ColumnOrderViewModel(report);
            AllowableColumnsViewModel = new AllowableColumnsViewModel(report, PivotViewModel);
            
            viewModelsInOrder.Add(PivotViewModel);
            viewModelsInOrder.Add(ColumnOrderViewModel);
            viewModelsInOrder.Add(AllowableColumnsViewModel);
            
            // Only AllowableColumnsViewModel property changes are observed, and the handler
            // forwards just TooManyColumns.
            AllowableColumnsViewModel.PropertyChanged += OnChildViewModelPropertyChanged;
            PivotViewModel.AcrossOrDownDimensionUpdated += OnAcrossOrDownDimensionUpdated;
        }

        public void Save()
        {
            // Flushes the visible tab first, so its edits reach the other models before saving.
            // For example, with column order open, its columns are pushed into the pivot before
            // PivotViewModel.Save runs.
            var old = viewModelsInOrder[selectedTabIndex];
            OnLeaveCurrentTab(old);

            var selection = (CompoundSelection)AllowableColumnsViewModel.CompoundSelectionViewModel.Selection.Clone();
            PivotViewModel.Save(selection);
            ColumnOrderViewModel.Save();
        }

        public void OnLeavingPivotView()
        {
            var acrossDimensions = PivotViewModel.AcrossDimensions;
            // Allowable columns are refreshed before the selection is read on the next line, so
            // column order is rebuilt against the updated set of across dimensions.
            AllowableColumnsViewModel.UpdateColumns(acrossDimensions.Select(x => x.Dimension));
            var selection = (CompoundSelection)AllowableColumnsViewModel.CompoundSelectionViewModel.Selection.Clone();
            ColumnOrderViewModel.UpdateColumns(PivotViewModel.DownDimensions, acrossDimensions, selection);
        }

        public void OnLeavingColumnOrderViewModel()
        {
            // Column order is the source when leaving this tab: the pivot is rebuilt from it, and
            // allowable columns then follow the pivot's across dimensions, skipping entries whose
            // Dimension is null.
            var columns = ColumnOrderViewModel.Columns;
            PivotViewModel.UpdateDimensions(columns);
            AllowableColumnsViewModel.UpdateColumns(
                PivotViewModel.AcrossDimensions.Where(x => x.Dimension != null).Select(x => x.Dimension));
        }

        public void OnLeavingAllowableColumnsViewModel()
        {
            // Only column order changes here, using the pivot's current down and across dimensions
            // and the latest selection.
            var selection = (CompoundSelection)AllowableColumnsViewModel.CompoundSelectionViewModel.Selection.Clone();
            ColumnOrderViewModel.UpdateColumns(PivotViewModel.DownDimensions, PivotViewModel.AcrossDimensions,
                selection);
        }
        
        public IEnumerable<ValidationMessage> Validate()
        {
            // Syncs the visible tab first, so the checks below see state consistent across all
            // three models.
            var old = viewModelsInOrder[selectedTabIndex];
            OnLeaveCurrentTab(old);

            var result = new List<ValidationMessage>();
            // WhitespaceDimension entries do not count as row fields. Down dimensions consisting
            // of only a single whitespace entry therefore produce this error.
            if (!PivotViewModel.DownDimensions.Where(d => !(d.Dimension is WhitespaceDimension)).Any())
            {
                result.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error, Message = "Please select at least one data field for the rows.",
                });
            }
            
            // Because of the && short-circuit, the message box appears only when TooManyColumns is
            // true. Answering Yes adds no message, and any other result adds an error. Both errors
            // can be returned together.
            if (TooManyColumns && IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                    TooManyColumnsGeneratedMessage + Environment.NewLine + Environment.NewLine +
                    "Are you sure you want to proceed and adjust your report selections to reduce the column count?",
                    "Too Many Columns",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.None) != MessageBoxResult.Yes)
            {
                result.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "Too Many Columns: Please remove some dimensions before continuing."
                });
            }
            
            return result.AsEnumerable();
        }
        
        private void OnLeaveCurrentTab(IRowsAndColumnsTabDataContext current)
        {
            // The wait cursor object is disposed when the using block ends, even if a sync step
            // throws.
            using (new QuasaRiaWaitCursor())
            {
                // Tabs are matched by reference. An object that is none of the three children
                // triggers no sync.
                if (current == PivotViewModel)
                {
                    OnLeavingPivotView();
                }
                else if (current == ColumnOrderViewModel)
                {
                    OnLeavingColumnOrderViewModel();
                }
                else if (current == AllowableColumnsViewModel)
                {
                    OnLeavingAllowableColumnsViewModel();
                }
            }
        }

        private void OnChildViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwarded under the parent's own property name, so bindings to this view model's
            // TooManyColumns update when the child's flag changes.
            if (e.PropertyName == nameof(TooManyColumns))
            {
                RaisePropertyChanged(nameof(TooManyColumns));
            }
        }

        private void OnAcrossOrDownDimensionUpdated(object sender, EventArgs e)
        {
            // While the flag is clear, pivot dimension changes leave allowable columns untouched
            // until the pivot tab is left.
            if (TooManyColumns)
            {
                AllowableColumnsViewModel.UpdateColumns(
                    PivotViewModel.AcrossDimensions.Select(x => x.Dimension));    
            }
        }
    }

    /// <summary>
    /// Wraps one Dimension with the sort order, caption type, hidden and allow-null-columns
    /// settings shown for it in a grid. Each setter raises PropertyChanged only when the value
    /// differs.
    /// </summary>
    public class GridDimensionViewModel : QuasaRiaViewModel, IHasDimension
    {
        private SortOrder sortOrder;
        private CaptionType captionType;
        private bool hidden;
        private bool allowNullColumns;
        
        public SortOrder SortOrder
        {
            get => sortOrder;
            set
            {
                if (sortOrder != value)
                {
                    sortOrder = value;
                    RaisePropertyChanged(() => SortOrder);
                }
            }
        }

        /// <summary>
        /// Whitespace dimensions cannot be sorted, and every other dimension type can.
        /// </summary>
        public bool CanSort => !(Dimension is WhitespaceDimension);

        public bool Hidden
        {
            get => hidden;
            set
            {
                if (hidden != value)
                {
                    hidden = value;
                    RaisePropertyChanged(() => Hidden);
                }
            }
        }

        /// <summary>
        /// False unless the dimension implements IDimensionHasCodeAndCaption and reports
        /// HasCaptions.
        /// </summary>
        public bool CaptionTypeVisible => (Dimension as IDimensionHasCodeAndCaption)?.HasCaptions ?? false;

        public CaptionType CaptionType
        {
            get => captionType;
            set
            {
                if (captionType != value)
                {
                    captionType = value;
                    RaisePropertyChanged(() => CaptionType);
                }
            }
        }

        /// <summary>
        /// Assigned in the constructor after the null check.
        /// </summary>
        public Dimension Dimension { get; private set; }
        
        public bool AllowNullColumns
        {
            get => allowNullColumns;
            set
            {
                if (allowNullColumns != value)
                {
                    allowNullColumns = value;
                    RaisePropertyChanged(() => AllowNullColumns);
                }
            }
        }

        /// <summary>
        /// False for measures and bucketing dimensions, and true for all others.
        /// </summary>
        public bool CanAllowNullColumns => !(Dimension is MeasuresDimension) && !(Dimension is QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.BucketingDimension);
        
        /// <summary>
        /// Initializes a new instance of the GridDimensionViewModel to represent a dimension displayed in a grid.
        /// </summary>
        /// <param name="dimension">The dimension referenced by this view model. Cannot be null.</param>
        /// <param name="captionType">Specifies the type of caption to display for the dimension. Defaults to the default caption type.</param>
        /// <param name="sortOrder">Specifies the sort order for the dimension. Defaults to the default sort order.</param>
        /// <param name="hidden">Indicates whether the dimension is initially hidden. Defaults to false (visible).</param>
        public GridDimensionViewModel(
            Dimension dimension, 
            CaptionType captionType = CaptionType.None,
            SortOrder sortOrder = SortOrder.Unspecified, 
            bool hidden = false)
        {
            // Backing fields are set directly rather than through the properties, so construction
            // raises no PropertyChanged. AllowNullColumns is not a parameter and starts as false.
            dimension.RequiresNotNull(nameof(dimension));

            Dimension = dimension;
            this.sortOrder = sortOrder;
            this.captionType = captionType;
            this.hidden = hidden;
        }
    }
}
