/*
 * Lets the user lay out an OLAP report's pivot: which dimensions sit across (columns) and down
 * (rows), in what order, and with what captions, sort and hidden flags. The constructor loads the
 * report's current layout into three observable collections, and commands and drag-drop handlers
 * then edit only those collections. Edits reach the report only when Save runs. Save calls
 * Report.Pivot in collection order and rewrites the captions plugin. Adds, removes and pivot moves
 * raise AcrossOrDownDimensionUpdated; reordering and drag moves between axes do not.
 */
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Columns;
using static QuasaRia.UI.WPF.Views.Generic.Dimensions.DimensionTreeView;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Reports.Olap;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Contracts;
using System.Runtime.CompilerServices;
using System.IO;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Tuples;
using DimensionViewModel = QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.DimensionViewModel;

namespace QuasaRia.UI.WPF.ViewModels.RowsAndColumns.Pivot
{
    public class PivotViewModel : QuasaRiaViewModel, IRowsAndColumnsTabDataContext, IDropTarget
    {
        /// <summary>
        /// Resolved from the IoC container when the instance is created; used only by Drop to log
        /// exceptions.
        /// </summary>
        private readonly ILogger<PivotViewModel> logger = IocContainer.Instance.Get<ILogger<PivotViewModel>>();
        /// <summary>
        /// Read by CheckForMeasureAsAttibuteDim for the flag that lets measure-based dimensions be
        /// added without a warning.
        /// </summary>
        private readonly IAppSettings appSettings = IocContainer.Instance.Get<IAppSettings>();

        /// <summary>
        /// Read when the view model is built and written back by Save; the collections below hold
        /// the edits in between.
        /// </summary>
        public OlapReport Report { get; }
        /// <summary>
        /// The command lambdas read this field directly rather than the SelectedDimension property.
        /// </summary>
        private DimensionViewModel selectedAvailableDimension;
        private GridDimensionViewModel selectedAcrossDimension;
        private GridDimensionViewModel selectedDownDimension;

        /// <summary>
        /// Filled once during construction, so the available list does not change while the view
        /// model lives.
        /// </summary>
        public ObservableCollection<DimensionViewModel> AvailableDimensions { get; } = new ObservableCollection<DimensionViewModel>();
        /// <summary>
        /// Order matters: Save passes these dimensions to Report.Pivot in this order, and the move
        /// commands reorder this collection.
        /// </summary>
        public ObservableCollection<GridDimensionViewModel> AcrossDimensions { get; } = new ObservableCollection<GridDimensionViewModel>(); 
        public ObservableCollection<GridDimensionViewModel> DownDimensions { get; } = new ObservableCollection<GridDimensionViewModel>();

        public DimensionViewModel SelectedDimension
        {
            get => selectedAvailableDimension;
            set
            {
                if (selectedAvailableDimension != value)
                {
                    selectedAvailableDimension = value;
                    RaisePropertyChanged(() => SelectedDimension);
                }
            }
        }

        public GridDimensionViewModel SelectedAcrossDimension
        {
            get => selectedAcrossDimension;
            set
            {
                if (selectedAcrossDimension != value)
                {
                    selectedAcrossDimension = value;
                    RaisePropertyChanged(() => SelectedAcrossDimension);
                }
            }
        }

        public GridDimensionViewModel SelectedDownDimension
        {
            get => selectedDownDimension;
            set
            {
                if (selectedDownDimension != value)
                {
                    selectedDownDimension = value;
                    RaisePropertyChanged(() => SelectedDownDimension);
                }
            }
        }

        public RelayCommand AddAvailableDimensionAcrossCommand { get; private set; }
        public RelayCommand AddAvailableDimensionDownCommand { get; private set; }
        public RelayCommand RemoveAcrossDimensionCommand { get; private set; }
        public RelayCommand RemoveDownDimensionCommand { get; private set; }
        public RelayCommand RemoveAllDownDimensionsCommand { get; private set; }
        public RelayCommand MoveAcrossDimensionUpCommand { get; private set; }
        public RelayCommand MoveAcrossDimensionDownCommand { get; private set; }
        public RelayCommand MoveDownDimensionUpCommand { get; private set; }
        public RelayCommand MoveDownDimensionDownCommand { get; private set; }
        public RelayCommand MoveDownDimensionToAcrossAxisCommand { get; private set; }
        public RelayCommand MoveAcrossDimensionToDownAxisCommand { get; private set; }

        /// <summary>
        /// Handlers attached after construction hear about adds, removes and axis swaps. They are
        /// not told about MoveUp/MoveDown reordering, UpdateDimensions, or drag moves handled in
        /// Drop's last branch.
        /// </summary>
        public event EventHandler AcrossOrDownDimensionUpdated;

        public PivotViewModel(OlapReport report) : base()
        {
            Report = report;

            // The same claim value is given to every command, so none of them is tied to a
            // specific permission here.
            string unsecured = new ClaimTypes().Unsecured;

            // The execute lambda dereferences selectedAvailableDimension; only the canExecute
            // predicate checks it for null.
            AddAvailableDimensionAcrossCommand = new RelayCommand(
                "Add Available Dimension to Columns",
                unsecured,
                execute: p => AddDimensionIntoAcrossAxis(selectedAvailableDimension.Dimension),
                canExecute: p => CanAddAvailableDimensionIntoAcrossAxis());

            AddAvailableDimensionDownCommand = new RelayCommand(
                "Add Available Dimension to Rows",
                unsecured,
                execute: p => AddDimensionsIntoDownAxis(selectedAvailableDimension.Dimension),
                canExecute: p => CanAddAvailableDimensionIntoDownAxis());

            // No canExecute here; the command parameter, if it is a row's GridDimensionViewModel,
            // is removed, otherwise UnpivotAcrossDimension falls back to the current selection.
            RemoveAcrossDimensionCommand = new RelayCommand(
                "Remove Column Dimension",
                unsecured,
                execute: p => UnpivotAcrossDimension(p));

            RemoveDownDimensionCommand = new RelayCommand(
                "Remove Row Dimension",
                unsecured,
                execute: p => UnpivotDownDimension(p));

            RemoveAllDownDimensionsCommand = new RelayCommand(
                "Remove All Row Dimensions",
                unsecured,
                execute: p => UnpivotAllDownDimensions());

            MoveAcrossDimensionUpCommand = new RelayCommand(
                "Move Column Dimension Up",
                unsecured,
                execute: p => MoveAcrossDimensionsUp(),
                canExecute: p => CanMoveAcrossDimensionUp());

            MoveAcrossDimensionDownCommand = new RelayCommand(
                "Move Column Dimension Down",
                unsecured,
                execute: p => MoveAcrossDimensionsDown(),
                canExecute: p => CanMoveAcrossDimensionDown());

            MoveDownDimensionUpCommand = new RelayCommand(
                "Move Row Dimension Up",
                unsecured,
                execute: p => MoveDownDimensionsUp(),
                canExecute: p => CanMoveDownDimensionUp());

            MoveDownDimensionDownCommand = new RelayCommand(
                "Move Row Dimension Down",
                unsecured,
                execute: p => MoveDownDimensionsDown(),
                canExecute: p => CanMoveDownDimensionDown());

            // The null-conditional gives a null Dimension when nothing is selected, which
            // CanAddDimensionIntoAcrossAxis treats as not allowed.
            MoveDownDimensionToAcrossAxisCommand = new RelayCommand(
                "Move Row Dimension to Columns",
                unsecured,
                execute: p => PivotDownDimensionAcross(),
                canExecute: p => CanAddDimensionIntoAcrossAxis(selectedDownDimension?.Dimension));

             // Unlike the opposite direction, a whitespace dimension can go to rows, since
             // CanAddDimensionIntoDownAxis does not exclude it.
             MoveAcrossDimensionToDownAxisCommand = new RelayCommand(
                 "Move Column Dimension to Rows",
                 unsecured,
                 execute: p => PivotAcrossDimensionDown(),
                 canExecute: p => CanAddDimensionIntoDownAxis(selectedAcrossDimension?.Dimension));


            Initialize();
        }

        /// <summary>
        /// Rebuilds all three collections from the report. Across captions are looked up by
        /// single-dimension tuples. Down caption, sort and hidden state come from the report's
        /// column definitions. Null-column permission comes from the across axis.
        /// </summary>
        private void Initialize()
        {
            AvailableDimensions.Clear();
            // Variable dimensions are never offered for placement on an axis.
            var availableDimensions  = Report.AvailableDimensions().Where(d => !(d is VariableDimension));

            AvailableDimensions.AddRange(availableDimensions.Select(d => DimensionViewModel.Create(d, false)));

            // May be null; every caption lookup below is skipped in that case, leaving
            // CaptionType.None.
            var captionsPlugin = Report.PluginManager.GetIfExists<CaptionsPlugin>();

            AcrossDimensions.Clear();
            foreach (var dim in Report.AcrossAxis.Dimensions)
            {
                // Each entry starts with no caption, unspecified sort and not hidden; the steps
                // below overwrite what the report actually stores.
                var gdim = new GridDimensionViewModel(dim, CaptionType.None, SortOrder.Unspecified, false);
                AcrossDimensions.Add(gdim);

                // get the caption if there is one
                if (captionsPlugin != null)
                {
                    // Same key shape Save writes for across captions, so a saved caption is found
                    // again on the next load.
                    var acrossTuple = new OlapTuple(new[] { dim });
                    var captionTuple = captionsPlugin.GetMemberCaption(acrossTuple);

                    if (captionTuple != null)
                    {
                        gdim.CaptionType = captionTuple.CaptionType;
                    }
                }
            }

            DownDimensions.Clear();
            foreach (var dim in Report.DownAxis.Dimensions)
            {
                DownDimensions.Add(new GridDimensionViewModel(dim, CaptionType.None, SortOrder.Unspecified, false));
            }

            // Used only as a set of dimensions; ToDictionary throws if that list ever holds the
            // same dimension twice.
            var columnProperties = new Dictionary<Dimension, Dimension>(Report.AcrossAxis.DimensionsAllowingNullColumns.ToDictionary(d => d, d => d));

            foreach (var dim in AcrossDimensions)
            {
                // Only across entries carry this flag; Save collects the entries with it set and
                // passes them to Report.Pivot.
                dim.AllowNullColumns = columnProperties.ContainsKey(dim.Dimension);
            }

            // A definition is matched to a row by the first Dimension found in its tuple.
            // Definitions without one, or whose dimension is not on the down axis, are skipped. If
            // two definitions match the same row, the later one's values win.
            foreach (var definition in Report.ColumnDefinitions)
            {
                var downDim = definition.Tuple.OfType<Dimension>().FirstOrDefault();
                if (downDim != null)
                {
                    var gridDimensionViewModel = DownDimensions.FirstOrDefault(d => d.Dimension == downDim);
                    if (gridDimensionViewModel != null)
                    {
                        if (captionsPlugin != null)
                        {
                            // Down captions are looked up with the definition's full tuple, not a
                            // one-dimension tuple as for the across axis.
                            var downTuple = captionsPlugin.GetMemberCaption(definition.Tuple);

                            if (downTuple != null)
                            {
                                gridDimensionViewModel.CaptionType = downTuple.CaptionType;
                            }
                        }

                        gridDimensionViewModel.SortOrder = definition.SortOrder;
                        gridDimensionViewModel.Hidden = definition.Hidden;
                    }
                }
            }

            AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Save what is in the view model to the report for Across, Down, and Members
        /// </summary>
        public void Save(CompoundSelection allowableColumns = null)
        {
            // Passing null keeps the report's current allowed columns rather than clearing them.
            if (allowableColumns == null)
            {
                allowableColumns = Report.AcrossAxis.AllowedColumns;
            }

            // Deferred query; it is evaluated when Report.Pivot enumerates it, reflecting the
            // AllowNullColumns flags at that moment.
            var allowableColumnSelection = AcrossDimensions
                .Where(d => d.AllowNullColumns)
                .Select(d => d.Dimension);

            // Replaces both axes in one call, using the collections' current order.
            Report.Pivot(AcrossDimensions.Select(d => d.Dimension), DownDimensions.Select(d => d.Dimension),
                allowableColumnSelection, allowableColumns);

            var cols = Report.ColumnDefinitions;

            var captionsPlugin = Report.PluginManager.GetIfExists<CaptionsPlugin>();

            if (captionsPlugin != null)
            {
                // Clearing first means a dimension set back to None, or no longer on either axis,
                // ends up with no stored caption.
                captionsPlugin.ClearAllMemberCaptions();
            }

            foreach (var dim in AcrossDimensions)
            {
                // set captions

                if (dim.CaptionType != CaptionType.None)
                {
                    // Get is used only when a caption actually has to be written and GetIfExists
                    // found no plugin earlier.
                    if (captionsPlugin == null)
                    {
                        captionsPlugin = Report.PluginManager.Get<CaptionsPlugin>();
                    }

                    var acrossTuple = new OlapTuple(new[] { dim.Dimension });
                    captionsPlugin.SetMemberCaption(acrossTuple, new MemberCaption { CaptionType = dim.CaptionType });
                }
            }

            // Sort order and hidden state are written for every row dimension; a caption is
            // written only when one is set.
            foreach (var dim in DownDimensions)
            {
                var downTuple = new OlapTuple(dim.Dimension);
                Report.DownAxis.SetColumnProperties(downTuple, dim.SortOrder, dim.Hidden);
                if (dim.CaptionType != CaptionType.None)
                {
                    if (captionsPlugin == null)
                    {
                        captionsPlugin = Report.PluginManager.Get<CaptionsPlugin>();
                    }

                    captionsPlugin.SetMemberCaption(downTuple, new MemberCaption { CaptionType = dim.CaptionType });
                }
            }
        }

        /// <summary>
        /// Requires a non-whitespace dimension. insertionIndex comes from a drop position; null
        /// appends to the end. If the measure check refuses the dimension, nothing is added and no
        /// event is raised.
        /// </summary>
        internal void AddDimensionIntoAcrossAxis(Dimension selectedDimension, int? insertionIndex = null)
        {
            Contract.Requires(!(selectedDimension is WhitespaceDimension), "WhitespaceDimension cannot be added to the across axis");

            // the dimension may actually be entirely made up from measures
            if (CheckForMeasureAsAttibuteDim(selectedDimension))
            {
                if (insertionIndex.HasValue)
                {
                    AcrossDimensions.Insert(insertionIndex.Value, new GridDimensionViewModel(selectedDimension, CaptionType.None, SortOrder.Unspecified, false));                    
                }
                else
                {
                    AcrossDimensions.Add(new GridDimensionViewModel(selectedDimension, CaptionType.None, SortOrder.Unspecified, false));                    
                }

                AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
            }            
        }

        /// <summary>
        /// insertionIndex comes from a drop position; null appends. If the measure check refuses
        /// the dimension, nothing is added and no event is raised.
        /// </summary>
        internal void AddDimensionsIntoDownAxis(Dimension selectedDimension, int? insertionIndex = null)
        {
            // the dimension may actually be entirely made up from measures
            if (CheckForMeasureAsAttibuteDim(selectedDimension))
            {
                if (selectedDimension is WhitespaceDimension)
                {
                    // Each add gets its own whitespace instance rather than the one from the
                    // available list, so that list entry is never itself placed on the axis.
                    selectedDimension = new WhitespaceDimension();
                }

                if (insertionIndex.HasValue)
                {
                    DownDimensions.Insert(insertionIndex.Value, new GridDimensionViewModel(selectedDimension, CaptionType.None, SortOrder.Unspecified, false));                    
                }
                else
                {
                    DownDimensions.Add(new GridDimensionViewModel(selectedDimension, CaptionType.None, SortOrder.Unspecified, false));                    
                }
           
                AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The parameter wins when it is a GridDimensionViewModel; null falls back to the current
        /// selection. The cast throws for any other type.
        /// </summary>
        internal void UnpivotAcrossDimension(object dim)
        {
            GridDimensionViewModel dimension = (GridDimensionViewModel)dim ?? SelectedAcrossDimension;

            // If the entry is not in the collection, IndexOf gives -1, Remove does nothing, and
            // the event is still raised.
            int idx = AcrossDimensions.IndexOf(dimension);
            AcrossDimensions.Remove(dimension);
            // Selects the entry that slid into the removed slot. Example: removing B from [A, B,
            // C] gives idx 1 and selects C. Removing the first or last entry leaves
            // SelectedAcrossDimension unchanged.
            if (idx > 0 && idx < AcrossDimensions.Count)
            {
                SelectedAcrossDimension = AcrossDimensions[idx];
            }

            AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
        }

        internal void UnpivotDownDimension(object dim)
        {
            // Same fallback and selection behaviour as UnpivotAcrossDimension, applied to the row
            // axis.
            GridDimensionViewModel dimension = (GridDimensionViewModel)dim ?? SelectedDownDimension;

            var idx = DownDimensions.IndexOf(dimension);
            DownDimensions.Remove(dimension);
            if (idx > 0 && idx < DownDimensions.Count)
            {
                SelectedDownDimension = DownDimensions[idx];
            }

            AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
        }

        internal void UnpivotAllDownDimensions()
        {
            // Iterates over a copy because removing from the collection while enumerating it would
            // throw; each Remove raises its own change notification.
            foreach (var dim in new List<GridDimensionViewModel>(DownDimensions)) 
            {
                DownDimensions.Remove(dim);
            }

            AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// A dimension already on the across axis cannot be added to rows from the available list;
        /// with the down-axis check, it must be on neither axis.
        /// </summary>
        private bool CanAddAvailableDimensionIntoDownAxis()
        {
            return 
                selectedAvailableDimension != null &&
                CanAddDimensionIntoDownAxis(selectedAvailableDimension.Dimension) &&
                !DimensionInAcross(selectedAvailableDimension.Dimension);
        }

        private bool CanAddAvailableDimensionIntoAcrossAxis()
        {
            return
                selectedAvailableDimension != null &&
                CanAddDimensionIntoAcrossAxis(selectedAvailableDimension.Dimension) &&
                !DimensionInDown(selectedAvailableDimension.Dimension);
        }

        /// <summary>
        /// Also used for moving a row dimension across; whitespace dimensions can never appear in
        /// columns.
        /// </summary>
        private bool CanAddDimensionIntoAcrossAxis(Dimension selectedDimension)
        {
            return selectedDimension != null &&
                !DimensionInAcross(selectedDimension) &&
                !(selectedDimension is WhitespaceDimension);
        }

        internal bool CanAddDimensionIntoDownAxis(Dimension selectedDimension)
        {
            return selectedDimension != null && !(DimensionInDown(selectedDimension));
        }

        /// <summary>
        /// Appends the selected column dimension to the end of the row axis.
        /// </summary>
        private void PivotAcrossDimensionDown()
        {
            MoveDimension(SelectedAcrossDimension, AcrossDimensions, DownDimensions);
        }

        private void PivotDownDimensionAcross()
        {
            MoveDimension(SelectedDownDimension, DownDimensions, AcrossDimensions);
        }

        /// <summary>
        /// Wraps the single selection in an array for the collection extension, which works on a
        /// set of items.
        /// </summary>
        private void MoveAcrossDimensionsUp()
        {
            AcrossDimensions.MoveUp(new[] { SelectedAcrossDimension });
        }

        private void MoveAcrossDimensionsDown()
        {
            AcrossDimensions.MoveDown(new[] { SelectedAcrossDimension });
        }

        private void MoveDownDimensionsUp()
        {
            DownDimensions.MoveUp(new[] { SelectedDownDimension });
        }

        private void MoveDownDimensionsDown()
        {
            DownDimensions.MoveDown(new[] { SelectedDownDimension });
        }

        private bool CanMoveAcrossDimensionUp()
        {
            return AcrossDimensions.CanMoveUp(new[] { SelectedAcrossDimension });
        }

        private bool CanMoveDownDimensionDown()
        {
            return DownDimensions.CanMoveDown(new[] { SelectedDownDimension });
        }

        private bool CanMoveDownDimensionUp()
        {
            return  DownDimensions.CanMoveUp(new[] { SelectedDownDimension });
        }

        private bool CanMoveAcrossDimensionDown()
        {
            return AcrossDimensions.CanMoveDown(new[] { SelectedAcrossDimension });
        }

        /// <summary>
        /// True only when the selected available dimension is on neither axis.
        /// </summary>
        internal bool CanInsertAvailableDimensionToReport()
        {
            return 
                selectedAvailableDimension != null &&
                !DimensionInAcross(selectedAvailableDimension.Dimension) &&
                !DimensionInDown(selectedAvailableDimension.Dimension);
        }

        internal bool DimensionInAcross(Dimension selectedDimension)
        {
            // Compares with ==, the same test used for all duplicate checks in this class.
            return AcrossDimensions.Any(d => d.Dimension == selectedDimension);
        }

        private bool DimensionInDown(Dimension selectedDimension)
        {
            return DownDimensions.Any(d => d.Dimension == selectedDimension);
        }

        /// <summary>
        /// Rebuilds the row axis from the given columns in their order, skipping columns without a
        /// dimension. Caption and sort are kept from the previous row for the same dimension;
        /// hidden comes from the column. Example: previous rows [X sorted, Y]; columns [Y, Z] give
        /// [Y, Z], and X's sort is dropped. No event is raised.
        /// </summary>
        public void UpdateDimensions(IEnumerable<ColumnViewModel> columns)
        {
            List<Dimension> dims = new List<Dimension>();
            Dictionary<Dimension, ColumnViewModel> viewmodel = new Dictionary<Dimension, ColumnViewModel>();

            foreach (var col in columns)
            {
                Dimension dimension = col.Dimension;

                if (dimension != null)
                {
                    dims.Add(dimension);
                    // If two columns share a dimension, dims lists it twice and the last column
                    // wins here, so both rows get that column's Hidden.
                    viewmodel[dimension] = col;
                }
            }

            // Get the previous down dimensions because we want to preserve any caption settings and sorts that the user may have set
            var origDimensions = new List<GridDimensionViewModel>(DownDimensions);

            // Safe after the copy above, which keeps the old rows' settings for lookup.
            DownDimensions.Clear();

            foreach (var downDimension in dims)
            {
                var captionType = CaptionType.None;
                var sortOrder = SortOrder.Unspecified;

                var origDim = origDimensions.FirstOrDefault(d => d.Dimension == downDimension);
                if (origDim != null)
                {
                    captionType = origDim.CaptionType;
                    sortOrder = origDim.SortOrder;
                }

                var col = viewmodel[downDimension];

                var gridDimVM = new GridDimensionViewModel(downDimension, captionType, sortOrder, col.Hidden);

                DownDimensions.Add(gridDimVM);
            }
        }
 
        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // Every early return leaves the drop effect unset. The check order decides the case:
            // from the available list first, then a target outside both axes, then a move between
            // or within axes.
            DragDropHelper.DragOver<PivotViewModel>(() =>
            {
                DragDropDimensionInfo ddInfo = new DragDropDimensionInfo(this, dropInfo);

                if (!ddInfo.HasDraggedDimension)
                    return;

                // Adding the dimension to across/down

                if (ddInfo.IsGrabbedDimensionFromAvailableList)
                {
                    // Dimensions already placed cannot be added again from the available list,
                    // even to the other axis.
                    if (DimensionInAcross(ddInfo.DraggedDimension) || DimensionInDown(ddInfo.DraggedDimension))
                    {
                        return;
                    }

                    if (ddInfo.IsTargetAcrossDimensions && CanAddDimensionIntoAcrossAxis(ddInfo.DraggedDimension))
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        dropInfo.EffectText = "Add To Columns";
                        return;
                    }
                    else if (ddInfo.IsTargetDownDimensions && CanAddDimensionIntoDownAxis(ddInfo.DraggedDimension))
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        dropInfo.EffectText = "Add To Rows";
                        return;
                    }
                }
                else if (!ddInfo.IsTargetAcrossDimensions && !ddInfo.IsTargetDownDimensions)
                {
                    // Removing the dimension from across/down
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    dropInfo.EffectText = "Remove";
                    return;
                }
                else if (!(ddInfo.DraggedDimension is WhitespaceDimension))
                {
                    // Moving the dimesion around
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }
            });
        }

        /// <summary>
        /// Checks the target first, unlike DragOver: a drop outside both axes removes the dimension
        /// whatever its source. Every exception thrown in the body, including from the precondition
        /// check, is logged rather than passed to the drag-drop framework.
        /// </summary>
        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            try
            {
                DragDropDimensionInfo ddInfo = new DragDropDimensionInfo(this, dropInfo);

                Contract.Requires(ddInfo.HasDraggedDimension, "A drop command was issued with no dragged dimension.");

                if (!ddInfo.IsTargetAcrossDimensions && !ddInfo.IsTargetDownDimensions)
                {
                    TryRemoveDimensionFromAcrossOrDownDims(ddInfo.DraggedDimension);
                }
                else if (ddInfo.IsGrabbedDimensionFromAvailableList)
                {
                    if (ddInfo.IsTargetAcrossDimensions)
                    {
                        // dropInfo.InsertIndex places the new entry where it was dropped; these
                        // calls also run the measure check and raise the event.
                        AddDimensionIntoAcrossAxis(ddInfo.DraggedDimension, dropInfo.InsertIndex);
                    }
                    else if (ddInfo.IsTargetDownDimensions)
                    {
                        AddDimensionsIntoDownAxis(ddInfo.DraggedDimension, dropInfo.InsertIndex);
                    }
                }
                else
                {
                    // Remove old dimension, then add new one.
                    TryRemoveDimensionFromAcrossOrDownDims(ddInfo.DraggedDimension);

                    if (ddInfo.IsTargetAcrossDimensions)
                    {
                        // Re-inserts the dragged GridDimensionViewModel object itself, so its
                        // caption, sort and hidden settings travel with it; no event is raised on
                        // this path.
                        DragDropHelper.DropItem(new DragDropInfo<GridDimensionViewModel>((GridDimensionViewModel)dropInfo.Data, AcrossDimensions, dropInfo));
                    }
                    else if (ddInfo.IsTargetDownDimensions)
                    {
                        DragDropHelper.DropItem(new DragDropInfo<GridDimensionViewModel>((GridDimensionViewModel)dropInfo.Data, DownDimensions, dropInfo));
                    }
                }
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "An unexpected error occurred while drag-dropping a dimension.");
            }
        }

        /// <summary>
        /// Removes the dimension from both axes if present. SingleOrDefault throws if an axis holds
        /// more than one entry for the same dimension.
        /// </summary>
        private void TryRemoveDimensionFromAcrossOrDownDims(Dimension dimension)
        {
            GridDimensionViewModel gd = AcrossDimensions.SingleOrDefault(x => x.Dimension == dimension);
            if (gd != null)
            {
                AcrossDimensions.Remove(gd);
            }

            gd = DownDimensions.SingleOrDefault(x => x.Dimension == dimension);
            if (gd != null)
            {
                DownDimensions.Remove(gd);
            }
        }

        /// <summary>
        /// Appends to the target before removing from the source; the same object moves, keeping
        /// its caption, sort and hidden settings.
        /// </summary>
        private void MoveDimension(GridDimensionViewModel dimension, ObservableCollection<GridDimensionViewModel> sourceCollection, ObservableCollection<GridDimensionViewModel> targetCollection)
        {
            targetCollection.Add(dimension);
            sourceCollection.Remove(dimension);

            AcrossOrDownDimensionUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A snapshot of one drag event, rebuilt for each DragOver and Drop call from the payload
        /// type and the target collection.
        /// </summary>
        private readonly struct DragDropDimensionInfo
        {
            public readonly Dimension DraggedDimension;

            public readonly bool IsGrabbedDimensionFromAvailableList;
            public readonly bool IsDraggedDimensionFromAcrossDims;
            public readonly bool IsDraggedDimensionFromDownDims;
            public readonly bool IsTargetAcrossDimensions;
            public readonly bool IsTargetDownDimensions;

            public bool HasDraggedDimension { get => DraggedDimension != null; }

            public DragDropDimensionInfo(PivotViewModel pivotViewModel, IDropInfo dropInfo)
            {
                // Three payload types carry a dimension: an available-list view model, a list item
                // wrapping one, or an axis row. Anything else leaves DraggedDimension null and
                // HasDraggedDimension false.
                if (dropInfo.Data is DimensionViewModel dimensionViewModel) {
                    DraggedDimension = dimensionViewModel.Dimension;
                } else if (dropInfo.Data is DimensionListItem dimensionListItem) {
                    DraggedDimension = dimensionListItem.Dimension.Dimension;
                } else if (dropInfo.Data is GridDimensionViewModel gridDimensionViewModel) {
                    DraggedDimension = gridDimensionViewModel.Dimension;
                } else {
                    DraggedDimension = null; 
                }

                // Only the two available-list types count as coming from that list; axis rows are
                // GridDimensionViewModel.
                IsGrabbedDimensionFromAvailableList =
                    dropInfo.Data is DimensionViewModel ||
                    dropInfo.Data is DimensionListItem;
                IsDraggedDimensionFromAcrossDims = DraggedDimension == pivotViewModel.SelectedAcrossDimension?.Dimension;
                IsDraggedDimensionFromDownDims = DraggedDimension == pivotViewModel.SelectedDownDimension?.Dimension;
                // Reference comparison with the view model's own collections identifies which axis
                // list is the drop target.
                IsTargetAcrossDimensions = dropInfo.TargetCollection == pivotViewModel.AcrossDimensions;
                IsTargetDownDimensions = dropInfo.TargetCollection == pivotViewModel.DownDimensions;
            }
        }

        /// <summary>
        /// Returns true when the add may proceed. The AdvancedFeaturesEnabled setting, false by
        /// default, skips the check entirely. Otherwise, when MemberUtils reports a measure inside
        /// the dimension, a warning box is shown and false is returned, so callers add nothing.
        /// </summary>
        private bool CheckForMeasureAsAttibuteDim(Dimension dimension)
        {
            var allowAdvanced = appSettings.Get("AdvancedFeaturesEnabled", false);
            if(allowAdvanced)
            {
                return true;
            }   

            var unwantedMsr = MemberUtils.CheckForMeasureAsAttibuteDim(dimension);
            
            if (unwantedMsr != null)
            {
                var uiFactory = IocContainer.Instance.Get<UIFactory>();

                var message = $"{((AttributeDimension)(object) dimension).ColumnName} is a Measure, so should be added to the Measure filter. If you really want to add it as an Attribute, " +
                              "select 'File->Options->Advanced' and then repeat this action.";

                uiFactory.ShowMessageBox(message, "Attribute is also a Measure", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            return true;
        }
    }
}
