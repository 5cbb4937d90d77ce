/*
 * Provides shared state and commands for screens that edit an ordered list of calculation
 * expressions against an OLAP report. SetReport must run first: it stores the report, rebuilds the
 * dimension-to-level map from the subtotals hierarchy when that hierarchy is active, and clears
 * Expressions. The dimension and member list is built lazily from that report and inserts a picked
 * member's unique name into the selected expression. Move up and move down act on the single
 * SelectedExpression within Expressions. Derived classes supply SelectedExpression, find and
 * replace, and the add and delete commands.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    public abstract class CalculationsBaseViewModel : QuasaRiaViewModel
    {
        protected OlapReport report;

        protected SubtotalsViewModel subtotalsViewModel;
        public bool HasSelectedExpression => SelectedExpression != null;
        public abstract CalculationBuilderViewModel SelectedExpression { get; set; }

        protected DimensionAndMemberListViewCalculationModel dimensionAndMemberListViewModel;

        /// <summary>
        /// The list is created once, on first read, using the report and the two function fields as
        /// they are at that moment; later changes to the report or to those fields do not reach an
        /// already created list.
        /// </summary>
        public DimensionAndMemberListViewCalculationModel DimensionAndMemberListViewModel
        {
            get
            {
                if (dimensionAndMemberListViewModel == null)
                {
                    dimensionAndMemberListViewModel = new DimensionAndMemberListViewCalculationModel()
                    {
                        AllCalculationsFunc = allCalculationsFunc,
                        ExcludedCalculationsFunc = exclusionsFunc,
                        SelectionAction = (selectedMember) =>
                        {
                            // Builds the member's unique name from its dimension and its code
                            // value as a string, then inserts it at the caret of whichever
                            // expression is selected when the member is picked.
                            SelectedExpression.InsertAtCaret(selectedMember.Dimension.CreateChildUniqueName(selectedMember.CodeValue.GetValueAsString()));
                        }
                    };
                    dimensionAndMemberListViewModel.Initialise(report);
                }
                return dimensionAndMemberListViewModel;
            }
        }

        public RelayCommand DeleteCalcsCommand { get; protected set; }
        public RelayCommand DeleteCommand { get; protected set; }
        public RelayCommand AddCommand { get; protected set; }
        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand FindReplaceCommand { get; protected set; }

        protected DimensionViewModel selectedDimension;
        protected CalculationBuilderViewModel selectedExpression;

        /// <summary>
        /// Filled by SetReport with the level each dimension has on the subtotals hierarchy's down
        /// and across axes.
        /// </summary>
        protected Dictionary<Dimension, Level> levelsByDimension = new Dictionary<Dimension, Level>();

        public ObservableCollection<CalculationBuilderViewModel> Expressions { get; } = new ObservableCollection<CalculationBuilderViewModel>();
        public ObservableCollection<CalculationBuilderViewModel> SelectedItems { get; } = new ObservableCollection<CalculationBuilderViewModel>();

        /// <summary>
        /// Function that returns all calculations.
        /// </summary>
        protected Func<IEnumerable<CalculatedMember>> allCalculationsFunc;

        /// <summary>
        /// Function that returns calculations that are to be excluded.
        /// </summary>
        protected Func<IEnumerable<Member>> exclusionsFunc;

        /// <summary>
        /// The delete and add commands are not assigned here and are left for derived classes to
        /// set; find and replace is given no can-execute check.
        /// </summary>
        public CalculationsBaseViewModel()
        {
            var ct = new CalculationClaimTypes();

            MoveUpCommand = new RelayCommand("Move Calculation Up",
                                                     ct.Unsecured,
                                                     (p) => MoveUp(),
                                                     (p) => CanMoveUp()) ;
        MoveDownCommand = new RelayCommand("Move Calculation Down",
                                                          ct.Unsecured,
                                                          (p) => MoveDown(), 
                                                          (p) => CanMoveDown()) ;
        
            FindReplaceCommand = new RelayCommand("Find & Replace",
                                                                ct.Unsecured,
                                                                (p) => FindReplace(),
                                                                null);
        }

        public virtual void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));

            this.report = report;

            // The map is cleared on every call so that levels from a previous report do not
            // remain, even when the new report has no active subtotals hierarchy;
            // subtotalsViewModel, by contrast, is only replaced when the hierarchy is active.
            levelsByDimension.Clear();

            var hierarchiesPlugin = report.PluginManager.Get<HierarchiesPlugin>();
            var hierarchy = hierarchiesPlugin.SubtotalsHierarchy;
            if(hierarchy != null && hierarchiesPlugin.IsActive(hierarchy))
            {
                subtotalsViewModel = new SubtotalsViewModel();
                subtotalsViewModel.SetReport(report);
                // Down-axis levels are stored first and across-axis levels second, so a dimension
                // that appears on both axes keeps its across-axis level; for example, a dimension
                // at level L1 down and L2 across maps to L2.
                subtotalsViewModel.SubtotalHierarchy?.DownAxisLevels.ForEach((l) => levelsByDimension[l.Dimension] = l);
                subtotalsViewModel.SubtotalHierarchy?.AcrossAxisLevels.ForEach((l) => levelsByDimension[l.Dimension] = l);
            }


            // Remove all existing expressions
            Expressions.Clear();
        }

        /// <summary>
        /// Each move helper wraps the single selected expression in a one-element array, because
        /// the collection extension methods take a set of items to test or move.
        /// </summary>
        private bool CanMoveDown()
        {
            return Expressions.CanMoveDown(new[] { SelectedExpression });
        }

        private void MoveDown()
        {
            Expressions.MoveDown(new[] { SelectedExpression }, null);
        }

        private bool CanMoveUp()
        {
            return Expressions.CanMoveUp(new[] { SelectedExpression });
        }

        private void MoveUp()
        {
            Expressions.MoveUp(new[] { SelectedExpression }, null);
        }

        protected abstract void FindReplace();
    }
}
