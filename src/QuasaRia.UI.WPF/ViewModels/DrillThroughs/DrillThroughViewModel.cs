/*
 * Base view model for editing a drill-through on a source OLAP report. It exposes the
 * drill-through's caption, a validation message and its filter conditions, and leaves Validate to
 * subclasses. Conditions are held twice: in the drill-through's Conditions list and in the
 * FilterSelectionsViewModel that displays them. The code keeps the two in step: removing a
 * selection in the view deletes it from the list, and the add command appends to the list and then
 * resets the view's selections. Adding a condition opens a modal field picker from the IoC
 * container and validates the choice before anything changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs
{
    public abstract class DrillThroughViewModel : QuasaRiaViewModel
    {
        private readonly OlapReport sourceReport;
        private DrillThroughBase drillThrough;
        private IEnumerable<Dimension> sourceReportDimensions;
        private bool captionSet; // whether the (user-defined) caption has been set
        private string validationMessage;
        private SelectionsViewModel filterSelectionsViewModel;

        public OlapReport SourceReport { get { return sourceReport; } }
        public DrillThroughBase SelectedDrillThrough { get { return drillThrough; } protected set { drillThrough = value; } }
        public IEnumerable<Dimension> SourceReportDimensions { get { return sourceReportDimensions; } protected set { sourceReportDimensions = value; } }
        public string Caption
        {
            get { return SelectedDrillThrough.Caption; }
            set
            {
                if (SelectedDrillThrough.Caption != value)
                {
                    // The caption is marked as user-set only when the new value actually differs
                    // from the current one. Subclasses read this flag through CaptionSet.
                    captionSet = true; 
                    SelectedDrillThrough.Caption = value;
                    this.RaisePropertyChanged(() => Caption);
                }
            }
        }

        public string ValidationMessage
        {
            get { return validationMessage; }
            set
            {
                if (validationMessage != value)
                {
                    validationMessage = value;
                    this.RaisePropertyChanged(() => ValidationMessage);
                    // HasValidationErrors is derived from the message, so it is announced together
                    // with it. Any message that is not whitespace counts as an error.
                    this.RaisePropertyChanged(() => HasValidationErrors);
                }
            }
        }

        public bool HasValidationErrors => !string.IsNullOrWhiteSpace(validationMessage);

        public ObservableCollection<SingleDimensionSelectionViewModel> Conditions { get; } = new ObservableCollection<SingleDimensionSelectionViewModel>();
        /// <summary>
        /// This is recomputed on every read and drops conditions whose selection is empty. It
        /// raises no change notification of its own.
        /// </summary>
        public IEnumerable<SingleDimensionSelectionViewModel> ConditionsWithValues => Conditions.Where(c => !c.IsEmpty);
        public SelectionsViewModel FilterSelectionsViewModel
        {
            get
            {
                return filterSelectionsViewModel;
            }
            set
            {
                if (filterSelectionsViewModel != value)
                {
                    filterSelectionsViewModel = value;
                    this.RaisePropertyChanged(() => FilterSelectionsViewModel);
                }
            }
        }


        public RelayCommand AddDimensionToConditionsCommand { get; private set; }

        /// <summary>
        /// Lets subclasses see, read-only, whether the caption came in nonblank or was changed
        /// through Caption.
        /// </summary>
        protected bool CaptionSet { get { return captionSet; } }

        //-------------------------------------------------------------------------
        // Constructor
        //-------------------------------------------------------------------------

        public DrillThroughViewModel(OlapReport sourceReport, DrillThroughBase drillThrough, IEnumerable<Dimension> sourceReportDimensions)
        {
            // All three arguments must be non-null. The filter view model is then built over the
            // source report and seeded from the drill-through's existing conditions.
            Contract.RequiresNotNull(sourceReport, "sourceReport");
            Contract.RequiresNotNull(drillThrough, "drillThrough");
            Contract.RequiresNotNull(sourceReportDimensions, "sourceReportDimensions");

            this.sourceReport = sourceReport;
            SelectedDrillThrough = drillThrough;
            this.sourceReportDimensions = sourceReportDimensions;

            FilterSelectionsViewModel = new SelectionsViewModel(sourceReport, true, false);
            FilterSelectionsViewModel.SelectorWidth = SelectionsViewModel.DefaultSelectorWidth;
            // When a selection is removed in the filter view, the same selection is removed from
            // the drill-through's own Conditions, so the model matches what is shown.
            FilterSelectionsViewModel.SelectionRemoved += (sender, args) =>
            {
                SelectedDrillThrough.Conditions.Remove(args.Selection);
            };
            FilterSelectionsViewModel.SetSelections(SelectedDrillThrough.Conditions);

            // A drill-through that arrives with a nonblank caption counts as already set, just
            // like a caption the user typed.
            captionSet = string.IsNullOrWhiteSpace(Caption) == false;

            var claimTypes = new ClaimTypes();

            // The command passes the Unsecured claim type and runs AddDimensionToConditions
            // whatever parameter it receives.
            AddDimensionToConditionsCommand = new RelayCommand("Add Condition", claimTypes.Unsecured, p => AddDimensionToConditions());
        }

        //-------------------------------------------------------------------------
        // Actions
        //-------------------------------------------------------------------------

        private void AddDimensionToConditions()
        {
            var treeView = IocContainer.Instance.Get<DimensionTreeView>();
            treeView.MinHeight = 500;
            treeView.MinWidth = 300;
            // The picker lists every dimension the source report makes available. Separately, it
            // lists the curated dimensions from the report's CuratedDimensionsPlugin, sorted by
            // caption.
            treeView.AvailableDimensions = new ObservableCollection<DimensionViewModel>(
                SourceReport.AvailableDimensions().Select(d => DimensionViewModel.Create(d)));

            var curatedDimVMs = new List<DimensionViewModel>();

            foreach (var dim in SourceReport.PluginManager.Get<CuratedDimensionsPlugin>().CuratedDimensions.OrderBy(d => d.Caption))
                curatedDimVMs.Add(DimensionViewModel.Create(dim));
            treeView.CuratedDimensions = new ObservableCollection<DimensionViewModel>(curatedDimVMs);

            // Runs while the dialog is open. It reports an error when no field is selected, or
            // when an existing filter selection already contains the chosen dimension. For
            // example, choosing a field already used as a condition returns one "already in use"
            // message, which blocks confirmation.
            QuasaRiaViewModel.ValidateDelegate validate = () =>
            {
                var msgs = new List<ValidationMessage>();
                if (treeView.SelectedDimension == null)
                {
                    msgs.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = "Please select a field." });
                }
                else
                {
                    var tuple = new OlapTuple(new Dimension[] { treeView.SelectedDimension.Dimension });
                    if (FilterSelectionsViewModel.Selections.Any(s => s.Selection.ContainsDimension(treeView.SelectedDimension.Dimension)))
                        msgs.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = "Field " + treeView.SelectedDimension.Dimension.Caption + " is already in use by this Drill Through, please select a different field." });
                }
                return msgs;
            };

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            // Nothing changes unless ShowModalView returns true. Otherwise both the drill-through
            // and the filter view stay as they were.
            if (uiFactory.ShowModalView(treeView, "Select Field", validate))
            {

                // The new selection is added to the drill-through's Conditions first. The filter
                // view is then reset with its current selections plus the new one, so both lists
                // end with the same new entry.
                SingleDimensionSelection newSelection = new SingleDimensionSelection(treeView.SelectedDimension.Dimension);
                SelectedDrillThrough.Conditions.Add(newSelection);
                var newSelections = FilterSelectionsViewModel.Selections.Select(svm => svm.Selection).ToList();
                newSelections.Add(newSelection);
                FilterSelectionsViewModel.SetSelections(newSelections);
            }
        }

        //-------------------------------------------------------------------------
        // Validation
        //-------------------------------------------------------------------------

        public abstract IEnumerable<ValidationMessage> Validate();

    }
}
