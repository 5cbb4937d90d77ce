/*
 * Lets the user restrict which across-axis columns an OLAP report allows and previews the
 * resulting columns. A cloned copy of the report's allowed-columns compound selection is wrapped
 * in a SelectionsViewModel as its single root selection. Two triggers, a rebuild of the across
 * dimensions or a change to the selection, regenerate the column definitions from the report's
 * across axis and refill AllowedColumns. Initialize must add the selection before rebuilding the
 * dimensions, because the CompoundSelectionViewModel getter demands exactly one selection. When
 * more than MaxAllowableColumns columns result, the list is left empty and TooManyColumns is
 * raised instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Columns;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns.Pivot;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.ViewModels.RowsAndColumns.AllowableColumns
{
    public class AllowableColumnsViewModel : QuasaRiaViewModel, IRowsAndColumnsTabDataContext
    {
        /// <summary>
        /// Above this count no columns are listed and TooManyColumns becomes true.
        /// </summary>
        private const int MaxAllowableColumns = 2000;

        private readonly OlapReport                report;
        private readonly PivotViewModel            pivotViewModel;
        public           SelectionsViewModel       SelectionsViewModel { get; private set; }

        public CompoundSelectionViewModel CompoundSelectionViewModel
        {
            get
            {
                // Throws InvalidOperationException unless exactly one selection exists, and
                // Initialize adds exactly one.
                Contract.Requires<InvalidOperationException>(this.SelectionsViewModel.Selections.Count == 1,
                                                             "The SelectionsViewModel should contain 1 compound selection.");

                return (CompoundSelectionViewModel)this.SelectionsViewModel.Selections.First();
            }
        }

        public ObservableCollection<DimensionViewModel> AcrossDimensions { get; private set; } = 
            new ObservableCollection<DimensionViewModel>();

        #region Allowed Columns
        public ObservableCollection<ColumnViewModel> AllowedColumns { get; private set; } = 
            new ObservableCollection<ColumnViewModel>();

        private bool tooManyColumns;

        /// <summary>
        /// Only the column rebuild sets this, and the setter notifies only on a real change.
        /// </summary>
        public bool TooManyColumns
        {
            get => tooManyColumns;
            private set
            {
                if (this.tooManyColumns != value)
                {
                    this.tooManyColumns = value;
                    this.RaisePropertyChanged(() => this.TooManyColumns);
                }
            }
        }

        #endregion

        public AllowableColumnsViewModel(OlapReport report, PivotViewModel pivotViewModel)
        {
            this.report               = report;
            this.pivotViewModel       = pivotViewModel;

            Initialize();
        }

        private void Initialize()
        {
            this.SelectionsViewModel = new SelectionsViewModel(this.report, true, false);
            // The report's AllowedColumns selection is cloned, so edits here act on a copy rather
            // than the report's own object.
            var selectionViewModel = (CompoundSelectionViewModel)SelectionViewModel.Create((CompoundSelection)report.AcrossAxis.AllowedColumns.Clone(),
                                                                                           this.report,
                                                                                           ControlType.DataGridView);
            selectionViewModel.IsRoot = true;
            selectionViewModel.CanAddSingleDimensionSelections = false;
            // Every selection change regenerates the allowed-column list.
            selectionViewModel.SelectionChanged += CompoundSelectionViewModel_SelectionChanged;

            // AcrossDimensions is still empty at this point, and RebuildAcrossDimensions below
            // calls UpdateAvailableDimensions again with the report's across dimensions.
            selectionViewModel.UpdateAvailableDimensions(this.AcrossDimensions.Select(x => x.Dimension));
            this.SelectionsViewModel.Selections.Add(selectionViewModel);

            // This must follow Selections.Add, because the rebuild reads
            // CompoundSelectionViewModel.
            RebuildAcrossDimensions(this.report.AcrossAxis.Dimensions);
        }

        /// <summary>
        /// Replaces the dimension list with the given dimensions and regenerates the columns from
        /// them.
        /// </summary>
        public void UpdateColumns(IEnumerable<Dimension> acrossDimensions)
        {
            RebuildAcrossDimensions(acrossDimensions);
        }

        private void RebuildAcrossDimensions(IEnumerable<Dimension> dimensions)
        {
            // The list is cleared and refilled, so it always mirrors the last dimensions passed
            // in.
            this.AcrossDimensions.Clear();

            foreach (Dimension dimension in dimensions)
            {
                this.AcrossDimensions.Add(DimensionViewModel.Create(dimension, false));
            }

            this.RebuildAllowedColumnsFromAcrossDimensions();
            this.CompoundSelectionViewModel.UpdateAvailableDimensions(dimensions);
        }

        private void CompoundSelectionViewModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RebuildAllowedColumnsFromAcrossDimensions();
        }

        private void RebuildAllowedColumnsFromAcrossDimensions()
        {
            // The wait cursor is shown for the whole rebuild, and the using block removes it even
            // if generation throws.
            using (new QuasaRiaWaitCursor())
            {
                IEnumerable<Dimension> selectedDimensions = this.AcrossDimensions.Select(x => x.Dimension);
                var selection = (CompoundSelection)this.CompoundSelectionViewModel.Selection;
                // The include-null setting comes from the pivot view model's across dimensions
                // that are flagged AllowNullColumns, not from this class's list.
                IEnumerable<Dimension> includeNullsDims = this.pivotViewModel.AcrossDimensions
                                                                             .Where(d => d.AllowNullColumns)
                                                                             .Select(d => d.Dimension);

                // The list is cleared before generation, so if generation throws it is left empty.
                this.AllowedColumns.Clear();

                const bool aggregateHierarchyTotalsOnly = true;
                ColumnDefinitionCollection allColumnDefinitions = report.AcrossAxis.GenerateColumnDefinitions(selectedDimensions,
                                                                                                        includeNullsDims,
                                                                                                        Enumerable.Empty<ColumnDefinition>(),
                                                                                                        selection,
                                                                                                        aggregateHierarchyTotalsOnly);

                IReadOnlyCollection<ColumnDefinition> columns = allColumnDefinitions.AllColumns;
                // For example, 2001 columns sets TooManyColumns and lists nothing, while exactly
                // 2000 are all listed.
                this.TooManyColumns = columns.Count > MaxAllowableColumns;

                if (this.TooManyColumns)
                {
                    // Swapped for an empty array, so the loop below adds nothing.
                    columns = Array.Empty<ColumnDefinition>();
                }

                foreach (ColumnDefinition column in columns)
                {
                    // Line breaks in the tuple text become " - ", so a two-line tuple such as "A"
                    // and "B" shows as "A - B" on one line.
                    string columnDescription = column.Tuple.ToString().Replace(Environment.NewLine, " - ");
                    AllowedColumns.Add(new ColumnViewModel(column, columnDescription, report));
                }
            }
        }
    }
}
