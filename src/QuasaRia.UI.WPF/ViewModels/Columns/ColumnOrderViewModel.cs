using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace QuasaRia.UI.WPF.ViewModels.Columns
{
    /// <summary>
    /// A view model for a tab that allows changing the order of columns
    /// This includes reordering the columns, as well as custom labelling
    /// </summary>
    public class ColumnOrderViewModel : QuasaRiaViewModel, IRowsAndColumnsTabDataContext
    {
        private readonly OlapReport report;
        private List<ColumnViewModel> savedColumnsInOrder;
        private List<Dimension> savedDownDimensionInOrder;
        private List<Dimension> savedAcrossDimensionsInOrder;
        private IEnumerable<Dimension> dimensionsAllowingNullColumns;
        private CompoundSelection allowedColumns;
        private Dictionary<OlapTuple, MemberCaption> memberCaptions;

        /// <summary>
        /// A collection of columns in order
        /// </summary>
        public ObservableCollection<ColumnViewModel> Columns { get; } = new ObservableCollection<ColumnViewModel>();

        /// <summary>
        /// True if any columns are selected
        /// </summary>
        public bool HasSelectedColumns => SelectedColumns.Any();

        /// <summary>
        /// An enumerable of selected columns
        /// </summary>
        public IEnumerable<ColumnViewModel> SelectedColumns => Columns.Where(c => c.IsSelected).AsEnumerable();

        /// <summary>
        /// Command that moves the selected columns up
        /// </summary>
        public RelayCommand MoveColumnsUpCommand { get; private set; }

        /// <summary>
        /// Command that moves the selected columns down
        /// </summary>
        public RelayCommand MoveColumnsDownCommand { get; private set; }

        /// <summary>
        /// Command that resets column labels
        /// </summary>
        public RelayCommand ResetColumnLabelsCommand { get; private set; }

        /// <summary>
        /// Command that hides repeating across dimension nested tuples
        /// </summary>
        public RelayCommand HideNestedLabelsCommand { get; private set; }

        /// <summary>
        /// Creates an instance of this Column Order View Model
        /// </summary>
        /// <param name="report">An OLAP report</param>
        public ColumnOrderViewModel(OlapReport report)
        {
            this.report = report;

            var claim = new ClaimTypes().Unsecured;
            MoveColumnsUpCommand = new RelayCommand("Move Columns Up", claim, p => MoveColumnsUp(), p => CanMoveColumnsUp());
            MoveColumnsDownCommand = new RelayCommand("Move Columns Up", claim, p => MoveColumnsDown(), p => CanMoveColumnsDown());
            ResetColumnLabelsCommand = new RelayCommand("Reset Column Labels", claim, p => ResetColumnLabels(), null);
            // Nested labels only repeat when more than one dimension runs across, so the command
            // is disabled otherwise.
            HideNestedLabelsCommand = new RelayCommand("Hide repeating labels where there is more than one dimension across", claim, p => HideRepeatingNestedLabels(), p => savedAcrossDimensionsInOrder.Count > 1);

            Initialize();
        }

        /// <summary>
        /// Initializes the state of this view model
        /// </summary>
        private void Initialize()
        {
            var captionsPlugin = report.PluginManager.GetIfExists<CaptionsPlugin>();
            memberCaptions = CaptionsPlugin.GetMemberCaptionsFromPlugin(report);

            Columns.Clear();
            report.ColumnDefinitions.ForEach(c =>
            {
                // Retrieve the existing caption if there is one
                string existingCaption = null;
                if (captionsPlugin?.HasColumnCaption(c.Tuple) == true)
                {
                    existingCaption = captionsPlugin.GetColumnCaptionDefinition(c.Tuple);
                }

                // The definition is cloned, so edits on this tab do not touch the report until
                // Save.
                var column = new ColumnViewModel((ColumnDefinition)c.Clone(), null, report);
                if (existingCaption != null)
                {
                    column.Caption = existingCaption;
                }

                Columns.Add(column);
            });

            // The first snapshot of order and dimensions is what UpdateColumns compares against to
            // detect changes.
            CacheColumnOrdering(report.AcrossAxis.Dimensions, report.DownAxis.Dimensions);
            dimensionsAllowingNullColumns = report.AcrossAxis.DimensionsAllowingNullColumns;
            allowedColumns = report.AcrossAxis.AllowedColumns;
        }

        /// <summary>
        /// Updates the columns in this view model
        /// </summary>
        /// <param name="newDownDimensions">New down dimensionsr</param>
        /// <param name="newAcrossDimensions">New across dimensions</param>
        /// <param name="allowedColumns">Allowed columns</param>
        internal void UpdateColumns(IEnumerable<GridDimensionViewModel> newDownDimensions, IEnumerable<GridDimensionViewModel> newAcrossDimensions, CompoundSelection allowedColumns)
        {
            var newDownDimensionsEnumerable = newDownDimensions.Select(d => d.Dimension);
            var newAcrossDimensionsEnumerable = newAcrossDimensions.Select(d => d.Dimension);
            // Despite the variable name, this takes the across dimensions that allow null columns.
            // It is compared against, and later stored as, dimensionsAllowingNullColumns.
            var newDownNullableDimensions = new List<Dimension>(newAcrossDimensions.Where(d => d.AllowNullColumns).Select(d => d.Dimension));

            var downDimensionOrderHasChanged = !newDownDimensionsEnumerable.SequenceEqual(savedDownDimensionInOrder);
            // Any change to the across order, nullable dimensions or allowed columns means the
            // column set itself may differ, so the list is regenerated rather than reordered.
            var dimensionsHaveChanged = !newAcrossDimensionsEnumerable.SequenceEqual(savedAcrossDimensionsInOrder)
                || !newDownNullableDimensions.SequenceEqual(dimensionsAllowingNullColumns)
                || !allowedColumns.AreEquivalent(this.allowedColumns);
            // Captures the columns as they were before any rebuild, so custom captions and hidden
            // flags can carry over to columns whose tuple survives.
            var previousColumnsByTuple = Columns.ToUniqueDictionary(c => c.Tuple);

            if (dimensionsHaveChanged)
            {
                Columns.Clear();

                //  New dimensions, so we need to add new columns
                var newColumns = GenerateColumnDefinitions(newDownDimensionsEnumerable, newAcrossDimensionsEnumerable, newDownNullableDimensions, allowedColumns, previousColumnsByTuple.Values.Select(c => c.ColumnDefinition));

                foreach (var column in newColumns.OrderBy(c => c.Ordinal))
                {
                    ColumnViewModel newColumn;
                    // A column whose tuple existed before keeps its original caption, any user
                    // caption and its hidden flag.
                    if (previousColumnsByTuple.TryGetValue(column.Tuple, out var previousColumn))
                    {
                        newColumn = CreateColumnViewModelFromPreviousViewModel(column, previousColumn);
                    }
                    else
                    {
                        newColumn = new ColumnViewModel(column, null, report);
                    }

                    Columns.Add(newColumn);
                }

                // Unless only the order of the down dimensions has changed, the column orders need reinstating
                if (!downDimensionOrderHasChanged || !newDownDimensionsEnumerable.OrderBy(d => d.UniqueName).SequenceEqual(savedDownDimensionInOrder.OrderBy(d => d.UniqueName)))
                {
                    ReinstateWhitespaceDimensions(savedColumnsInOrder);
                }
            }
            else if (downDimensionOrderHasChanged)
            { // dimensions are the same, but down dimension orders aren't
                // Despite the name, this is the first non-value column. The replacement down
                // columns are inserted from its index onward, so they keep their old block
                // position.
                var rightMost = Columns.FirstOrDefault(c => !c.IsValueColumn);
                var rightMostIndex = rightMost != null ? Columns.IndexOf(rightMost) : 0;

                var columnsToBeReplaced = new List<ColumnViewModel>(Columns.Where(c => !c.IsValueColumn));
                columnsToBeReplaced.ForEach(c => Columns.Remove(c));

                foreach (var dimension in newDownDimensionsEnumerable)
                {
                    var rowDimension = newDownDimensions.First(d => d.Dimension == dimension);
                    var column = new ColumnDefinition
                    {
                        Tuple = new OlapTuple(dimension),
                        SortOrder = rowDimension.SortOrder,
                    };
                    ColumnViewModel newColumn;
                    if (previousColumnsByTuple.TryGetValue(column.Tuple, out var previousColumn))
                    {
                        newColumn = CreateColumnViewModelFromPreviousViewModel(column, previousColumn);
                    }
                    else
                    {
                        newColumn = new ColumnViewModel(column, dimension.Caption, report);
                    }

                    // Insert at Count would also append. After each placement the index moves on
                    // by one, so the new down columns stay in the new dimension order.
                    if (rightMostIndex == this.Columns.Count)
                    {
                        this.Columns.Add(newColumn);
                        rightMostIndex++;
                    }
                    else
                    {
                        this.Columns.Insert(rightMostIndex, newColumn);
                        rightMostIndex++;
                    }
                }
            }

            CacheColumnOrdering(newAcrossDimensionsEnumerable, newDownDimensionsEnumerable);

            // Each across dimension's caption type overrides the member caption used when building
            // its nested labels.
            foreach (var dim in newAcrossDimensions)
            {
                memberCaptions[new OlapTuple(dim.Dimension)] = MemberCaption.Get(dim.CaptionType);
            }

            // Refresh captions as nested dimensions may need to shift around
            Columns.ForEach(c => c.RefreshCaption(memberCaptions));

            // Restore hidden columns where possible
            var columnsByTuple = Columns.ToDictionary(c => c.Tuple);
            // savedColumnsInOrder still holds the ordering from before this update, because
            // CacheColumnOrdering above only replaces it with the current Columns. Hidden flags
            // are read from that snapshot and applied to matching tuples.
            var currentHiddenColumns = savedColumnsInOrder.Where(c => c.Hidden);
            foreach(var column in currentHiddenColumns)
            {
                if (columnsByTuple.TryGetValue(column.Tuple, out var replacementColumn))
                {
                    replacementColumn.Hidden = true;
                }
            }

            // Store details from this update
            dimensionsAllowingNullColumns = newDownNullableDimensions;
            this.allowedColumns = allowedColumns;

            // Clear any unecessary selections and select first column
            Columns.ForEach(c => c.IsSelected = false);
            // With no columns, nothing is selected.
            var firstColumn = Columns.FirstOrDefault();
            if (firstColumn != null)
            {
                firstColumn.IsSelected = true;
            }

            // Runs after the snapshot restore, so the row dimension's own Hidden setting wins for
            // its down column.
            foreach (var downDimension in newDownDimensions)
            {
                if (columnsByTuple.TryGetValue(new OlapTuple(downDimension.Dimension), out var correspondingColumn) && correspondingColumn != null)
                {
                    correspondingColumn.Hidden = downDimension.Hidden;
                }
            }
        }

        /// <summary>
        /// Generates a new collection of column definitions
        /// </summary>
        /// <param name="downDimensions">Down dimensions</param>
        /// <param name="acrossDimensions">Across dimensions</param>
        /// <param name="dimensionsAllowingNullColumns">Dimensions that allow null columns</param>
        /// <param name="allowableColumns">List of allowed columns</param>
        /// <param name="existingColumnDefinitions">Existing columns</param>
        /// <returns>New column definitions</returns>
        private IEnumerable<ColumnDefinition> GenerateColumnDefinitions(IEnumerable<Dimension> downDimensions, IEnumerable<Dimension> acrossDimensions,
            IEnumerable<Dimension> dimensionsAllowingNullColumns, CompoundSelection allowableColumns, IEnumerable<ColumnDefinition> existingColumnDefinitions)
        {
            var downCollection = report.DownAxis.GenerateColumnDefinitions(downDimensions, existingColumnDefinitions);
            var acrossCollection = report.AcrossAxis.GenerateColumnDefinitions(acrossDimensions, dimensionsAllowingNullColumns, existingColumnDefinitions, allowableColumns, true, CancellationToken.None);

            var downColumns = downCollection.AllColumns;
            var acrossColumns = acrossCollection.AllColumns;
            // Above 2000 across columns, only the down columns are listed, which keeps the tab
            // usable for very wide reports.
            if (acrossColumns.Count > AcrossAxis.MaxColumnCount)
            {
                acrossColumns = Array.Empty<ColumnDefinition>();
            }

            // Get all columns
            return downColumns.Union(acrossColumns).OrderBy(c => c.Ordinal);
        }

        /// <summary>
        /// Creates a new ViewModel from a definition and a previous view model
        /// </summary>
        /// <param name="columnDefinition">Definition of a column</param>
        /// <param name="previous">A previous column view model</param>
        /// <returns>A new view model</returns>
        private ColumnViewModel CreateColumnViewModelFromPreviousViewModel(ColumnDefinition columnDefinition, ColumnViewModel previous)
        {
            var newViewModel = new ColumnViewModel(columnDefinition, previous.OriginalCaption, report)
            {
                Hidden = previous.Hidden
            };

            if (previous.HasCaptionChange)
            {
                newViewModel.Caption = previous.Caption;
            }

            return newViewModel;
        }

        /// <summary>
        /// Iterates over existing positions of whitespace dimensions to sreinstate previous whitespace positions
        /// </summary>
        /// <param name="existingColumns">List of already existing columns</param>
        private void ReinstateWhitespaceDimensions(List<ColumnViewModel> existingColumns)
        {
            // Indexes are positions in the saved order and are compared with positions in the
            // current Columns.
            var oldColumns = existingColumns.Select((c, i) => new { Column = c, Index = i });
            var oldWhitespaceColumns = oldColumns.Where(c => c.Column.IsWhitespaceColumn);

            if (oldWhitespaceColumns.Any())
            {
                var columns = this.Columns.Select((c, i) => new { Column = c, Index = i }).ToList();
                var currentWhitespaceColumns = columns.Where(c => c.Column.IsWhitespaceColumn);
                if (currentWhitespaceColumns.Any())
                {
                    foreach (var whitespaceColumn in currentWhitespaceColumns)
                    {
                        var columnInStore = oldWhitespaceColumns.FirstOrDefault(c => c.Column.Tuple == whitespaceColumn.Column.Tuple);
                        if (columnInStore != null && columnInStore.Index != whitespaceColumn.Index)
                        {
                            // A whitespace column that was first moves back to the front rather
                            // than being anchored to a left neighbour.
                            if (columnInStore.Index == 0)
                            {
                                this.Columns.Remove(whitespaceColumn.Column);
                                this.Columns.Insert(0, whitespaceColumn.Column);
                            }
                            else
                            {
                                // Anchors the whitespace column after the column that sat to its
                                // left in the saved order, matched by tuple elements rather than
                                // exact tuple.
                                var columnToLeft = existingColumns[columnInStore.Index - 1];
                                var columnReference = columns.FirstOrDefault(c => c.Column.Tuple.ContainsSameElements(columnToLeft.Tuple));
                                if (columnReference != null)
                                {
                                    var newColumnPosition = columnReference.Index;
                                    // Removing the column first shifts later items left by one.
                                    // When it currently sits after the anchor, the target becomes
                                    // anchor index plus one; when before, the anchor's index after
                                    // removal is already the slot just right of it. The columns
                                    // index snapshot is not refreshed between moves.
                                    if (whitespaceColumn.Index > newColumnPosition)
                                    {
                                        newColumnPosition++;
                                    }

                                    this.Columns.Remove(whitespaceColumn.Column);
                                    this.Columns.Insert(newColumnPosition, whitespaceColumn.Column);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a cache of the current column ordering
        /// This is used to reinstate the position of whitespace dimensions
        /// In the event that dimensions are moved
        /// </summary>
        private void CacheColumnOrdering(IEnumerable<Dimension> newAcrossDims = null, IEnumerable<Dimension> newDownDims = null)
        {
            // Called with no arguments, only the column order is refreshed, and the saved
            // dimension lists keep their previous values.
            savedColumnsInOrder = Columns.ToList();
            if (newAcrossDims != null)
            {
                savedAcrossDimensionsInOrder = newAcrossDims.ToList();
            }

            if (newDownDims != null)
            {
                savedDownDimensionInOrder = newDownDims.ToList();
            }
        }

        /// <summary>
        /// Saves pending changes
        /// </summary>
        public void Save()
        {
            var columnCaptions = new List<ColumnViewModel>();
            var columnIndexes = new Dictionary<OlapTuple, int>();

            var index = 0;
            foreach (var column in Columns)
            {
                // Ordinal is zero-based and follows the on-screen order.
                column.ColumnDefinition.Ordinal = index;
                index += 1;

                // The index is stored after the increment, so these values are one-based: the
                // first column maps to 1 while its Ordinal is 0.
                columnIndexes[column.Tuple] = index;

                if (column.HasCaptionChange)
                {
                    columnCaptions.Add(column);
                }

                // Visibility is written for every column, so unhidden columns are restored as
                // visible too.
                report.SetColumnVisibility(column.Tuple, !column.Hidden);
            }

            report.UpdateColumnIndexes(columnIndexes);
            SaveCaptions(columnCaptions);
        }

        /// <summary>
        /// Resets column labels to default, removing saved captions
        /// </summary>
        private void ResetColumnLabels()
        {
            foreach (var column in Columns)
            {
                // A null caption marks the column as reset, and SaveCaptions writes nothing for
                // it.
                column.Caption = null;
            }
        }

        /// <summary>
        /// Hides repeating nested dimensions
        /// </summary>
        private void HideRepeatingNestedLabels()
        {
            // Hidden columns are skipped and never become the previous column, so repetition is
            // judged against the last visible column.
            ColumnViewModel previousColumn = null;
            foreach (var column in Columns)
            {
                if (!column.Hidden)
                {
                    column.Caption = CaptionsPlugin.CreatePrettyCaptionUsingVariables(column.ColumnDefinition.Tuple, previousColumn?.ColumnDefinition.Tuple, memberCaptions);
                    previousColumn = column;
                }
            }
        }

        /// <summary>
        /// True if selected columns can  move up
        /// </summary>
        private bool CanMoveColumnsUp()
        {
            return Columns.CanMoveUp(SelectedColumns);
        }

        /// <summary>
        /// Moves selected columns up one position
        /// </summary>
        private void MoveColumnsUp()
        {
            // Perform update
            Columns.MoveUp(SelectedColumns);

            // Save the new column ordering to reinstate whitespace later where possible
            CacheColumnOrdering();
        }

        /// <summary>
        /// True if the selected columns can be moved down
        /// </summary>
        private bool CanMoveColumnsDown()
        {
            return Columns.CanMoveDown(SelectedColumns);
        }

        /// <summary>
        /// Moves selected columns down
        /// </summary>
        private void MoveColumnsDown()
        {
            // Perform update
            Columns.MoveDown(SelectedColumns);

            // Save the new column ordering to reinstate whitespace later where possible
            CacheColumnOrdering();
        }

        /// <summary>
        /// Saves captions changes to the report
        /// </summary>
        /// <param name="columnsWithCaptions">Collection of columns with changed captions</param>
        private void SaveCaptions(List<ColumnViewModel> columnsWithCaptions)
        {
            // The captions plugin is only created when there are changed captions to store.
            var captionsPlugin = report.PluginManager.GetIfExists<CaptionsPlugin>();
            if (captionsPlugin == null && columnsWithCaptions.Any())
            {
                captionsPlugin = report.PluginManager.Get<CaptionsPlugin>();
            }

            if (captionsPlugin != null)
            {
                // All captions are cleared and then rewritten, so captions of columns without a
                // change are dropped. A null or empty caption leaves the column at its default
                // label.
                captionsPlugin.ClearAllColumnCaptions();
                foreach (var column in columnsWithCaptions)
                {
                    if (!string.IsNullOrEmpty(column.Caption))
                    {
                        captionsPlugin.SetColumnCaption(column.Tuple, column.Caption);
                    }
                }

                // Leaving no captions removes the plugin from the report instead of keeping an
                // empty one.
                if (captionsPlugin.IsEmpty)
                {
                    report.PluginManager.Remove<CaptionsPlugin>();
                }
            }
        }
    }
}
