/*
 * Lets the user edit the ordered list of selections (filters) on an OLAP report. The constructor
 * builds one editable SelectionProperties row per existing selection and fills a list of
 * dimensions that can be added. The user can add dimensions by command or by drag-drop, remove
 * rows, and reorder them. All edits stay in the Selections collection until Save runs. Save
 * matches rows back to report selections by Id, creates default selections for new rows, clears
 * selections that were removed, and writes the new order. It also shows a warning the first time
 * calculated dimensions enter the filters, and WarnedOnAddingFilterForCalculatedDimension carries
 * that state in and out.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Selections;
using QuasaRia.Core.Settings;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DropTargetAdorners = GongSolutions.Wpf.DragDrop.DropTargetAdorners;
using DragDropEffects = System.Windows.DragDropEffects;
using ObservableCollectionExtensions = QuasaRia.UI.WPF.Helpers.ObservableCollectionExtensions;
using Environment = System.Environment;
using EnumerableExtensions = QuasaRia.Core.Extensions.IEnumerable;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    /// <summary>
    /// Implements IDropTarget so the GongSolutions drag-drop framework calls DragOver and Drop for
    /// the selections list.
    /// </summary>
    public class ManageSelectionsViewModel : QuasaRiaViewModel, IDropTarget
    {
        private OlapReport report;

        /// <summary>
        /// An editable snapshot of one report selection. Id links the row back to its selection in
        /// Save. Dimension is set only when the selection exposes a single dimension; otherwise it
        /// stays null.
        /// </summary>
        public class SelectionProperties
        {
            public Guid Id { get; set; }
            public Dimension Dimension { get; set; }
            public bool Hidden { get; set; }

            /// <summary>
            /// Uses the same rule as CanRemoveSelection. Measure and connection selections cannot
            /// be deleted.
            /// </summary>
            public bool CanDeleteSelection => !(Dimension is MeasuresDimension) && !(Dimension is ConnectionDimension);
            public bool ValidateOnChange { get; set;  }
            public bool Mandatory { get; set; }

            public SelectionMode SelectionMode { get; set; }
            /// <summary>
            /// Set to true only for SingleDimensionSelection rows in CreateSelectionProperties.
            /// Save copies ValidateOnChange, Mandatory and SelectionMode back to the report only
            /// when this flag is true.
            /// </summary>
            public bool CanChangeAdvancedProperties { get; set; }
            public bool CanChangeVisibility => !(Dimension is VariableDimension);
        }
        
        /// <summary>
        /// The order of this collection becomes the order of the report's selections when Save
        /// runs.
        /// </summary>
        public ObservableCollection<SelectionProperties> Selections { get; private set; }
        public ObservableCollection<DimensionViewModel> AvailableDimensions { get; private set; }

        private SelectionProperties selectedItem;

        public RelayCommand MoveSelectionUpCommand { get; private set; }
        public RelayCommand MoveSelectionDownCommand { get; private set; }

        public RelayCommand AddDimensionCommand { get; private set; }

        public RelayCommand DeleteSelectionCommand { get; private set; }
        protected DimensionViewModel selectedDimension;

        public DimensionViewModel SelectedDimension
        {
            get => selectedDimension;
            set
            {
                if (selectedDimension != value)
                {
                    selectedDimension = value;
                    RaisePropertyChanged(() => SelectedDimension);
                }
            }
        }

        public SelectionProperties SelectedItem
        {
            get => selectedItem;
            set
            {
                if (value != selectedItem)
                {
                    selectedItem = value;
                    RaisePropertyChanged(() => SelectedItem);
                }
            }
        }

        /// <summary>
        /// Passed in by the caller and set to true once Save has shown the calculated-dimension
        /// warning. The caller can read it back so the warning appears at most once per session.
        /// </summary>
        public bool WarnedOnAddingFilterForCalculatedDimension { get; set; }

        public ManageSelectionsViewModel(OlapReport report, bool warnedOnAddingFilterForCalculatedDimension)
        {
            Contract.RequiresNotNull(report, nameof(report));
            this.report = report;
            WarnedOnAddingFilterForCalculatedDimension = warnedOnAddingFilterForCalculatedDimension;
            Selections = new ObservableCollection<SelectionProperties>();
            SelectionProperties selectionProps;
            
            // Builds the rows in the report's current selection order, so the list opens in the
            // order it was saved.
            foreach (ISelection sel in report.Selections.SelectionsInOrder())
            {
                selectionProps = CreateSelectionProperties(sel);
                Selections.Add(selectionProps);
            }

            this.AvailableDimensions = new ObservableCollection<DimensionViewModel>();
            // Excludes constant and member-set variables. SQL variables are kept only when their
            // control type is List. Every other dimension passes the filter.
            var availableDims = report.AvailableDimensions().Where(d =>
                !(d is ConstantVariableDimension) && !(d is MemberSetVariableDimension) &&
                ((d is SqlVariableDimension sqlVar && sqlVar.ControlType == QuasaRia.Core.Controls.ControlType.List) || !(d is SqlVariableDimension)));
            AvailableDimensions.AddRange(availableDims.Select(d => DimensionViewModel.Create(d)));

            // Add variables
            var variablesPlugin = report.PluginManager.GetIfExists<VariablesPlugin>();
            if (variablesPlugin != null)
            {
                var vars = variablesPlugin.AllVariables();
                // Related-member variables are offered only when their variable member is flagged
                // as editable in selections. As-of-date variables are always offered while the
                // variables plugin exists.
                var relatedMemberVariables = vars.OfType<RelatedMemberDimension>().Where(d => d.VariableMember.EditableInSelections);
                var asOfDateVariables = vars.OfType<AsOfDateVariableDimension>();
                foreach (var variable in relatedMemberVariables)
                    this.AvailableDimensions.Add(DimensionViewModel.Create(variable));
                foreach (var variable in asOfDateVariables)
                    this.AvailableDimensions.Add(DimensionViewModel.Create(variable));
            }

            var claimTypes = new ClaimTypes();
            // Both move commands are enabled only while a row is selected. One checks the property
            // and the other the backing field, which hold the same value.
            this.MoveSelectionUpCommand = new RelayCommand("Move Selection Up", claimTypes.Unsecured, p => this.MoveSelectionsUp(), p => this.SelectedItem != null);
            this.MoveSelectionDownCommand = new RelayCommand("Move Selection Down", claimTypes.Unsecured, p => this.MoveSelectionsDown(), p => this.selectedItem != null);

            // This command calls AddElement directly and so skips the measure-as-attribute check
            // that AddAvailableDimension and Drop perform. CanAddElement disables it when no
            // dimension is chosen or the dimension already has a row.
            this.AddDimensionCommand = new RelayCommand("Add Dimension", claimTypes.Unsecured, p => AddElement(this.SelectedDimension?.Dimension), p => CanAddElement(this.SelectedDimension?.Dimension));

            // The command parameter is cast to SelectionProperties. The removal claim from
            // SelectionsClaimTypes secures the command.
            this.DeleteSelectionCommand = new RelayCommand("Remove Selection", new SelectionsClaimTypes().CanRemoveSelection,
                p => RemoveSelection((SelectionProperties)p), p => CanRemoveSelection((SelectionProperties)p));
        }

        public void Save()
        {
            // Taken before any changes, so it can detect earlier calculated-dimension filters and
            // be used to match rows back by Id.
            var currentSelections = report.Selections.SelectionsInOrder();

            // See if there were any calculated dimensions already included in the filters - might want to warn user added
            var hadCalculatedDimensionsPreviouslyIncluded =
                currentSelections.Any(s => s.Dimensions.Any(d => d is CalculatedDimension));

            var newSelections = new List<ISelection>(Selections.Count);

            foreach (var selectionProps in Selections)
            {
                ISelection selection = null;
                // Rows whose Id matches a current report selection reuse that selection. Any other
                // row gets a fresh default selection for its dimension.
                var existingSelection = currentSelections.FirstOrDefault(s => s.Id == selectionProps.Id);
                if (existingSelection != null)
                {
                    selection = existingSelection;
                }
                if (selection == null)
                {
                    // Create the selection if it doesn't already exist
                    selection = report.Selections.DefaultSelection(selectionProps.Dimension);
                }

                // Visibility is written for every row, whatever the value of
                // CanChangeAdvancedProperties.
                selection.Visible = !selectionProps.Hidden;

                if (selectionProps.CanChangeAdvancedProperties)
                {
                    selection.ValidateOnChange = selectionProps.ValidateOnChange;
                    selection.Mandatory = selectionProps.Mandatory;

                    if (selection is SingleDimensionSelection singleSelection)
                        singleSelection.SelectionMode = selectionProps.SelectionMode;
                }

                newSelections.Add(selection);
            }

            // Clear out any selections that are not included here
            var clearedSelections = currentSelections.Where(es => !newSelections.Select(ns => ns.Id).Contains(es.Id));
            foreach (var clearedSelection in clearedSelections)
            {
                clearedSelection.Clear();
            }

            report.Selections.SetSelections(newSelections, true);

            // Distinct makes each calculated dimension appear only once in the warning text.
            var includedCalculatedDimensions =
                newSelections.SelectMany(s => s.Dimensions).OfType<CalculatedDimension>().Distinct();

            // The warning needs three things: no calculated dimension was filtered before, at
            // least one is filtered now, and no warning was shown yet. Example: the first Save
            // that adds a calculated dimension warns and sets the flag; later Saves skip the
            // warning because the flag is true or the earlier selections already held one.
            if (!hadCalculatedDimensionsPreviouslyIncluded &&
                includedCalculatedDimensions.Any()
                && !WarnedOnAddingFilterForCalculatedDimension)
            {
                // We've added filters for some calculated dimensions, so warn user that this can result in a long execution time,
                // since the calculated dimensions will be evaluated on the results sets in the C# portion of the code,
                // rather than having the filters pushed into the ERP SQL
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                var msg = $"You have added filters for one or more calculated dimensions:{Environment.NewLine}{includedCalculatedDimensions.Select(d => d.CaptionOrName).JoinNonNullOrWhitespace(", ")}.{Environment.NewLine}{Environment.NewLine}" +
                          $"Be aware that these filters do not limit the amount of data that has to be queried from the ERP, as they are applied to the query result.{Environment.NewLine}{Environment.NewLine}Make sure you have other filters populated on the report which sensibly constrain the amount of data returned.";
                uiFactory.ShowMessageBox(msg, "Filters for Calculated Dimensions", MessageBoxButton.OK, MessageBoxImage.Warning);
                WarnedOnAddingFilterForCalculatedDimension = true;
            }
        }

        /// <summary>
        /// Returns false for null. It also returns false when any row already holds the same
        /// dimension (compared with ==), which prevents duplicate selections.
        /// </summary>
        public bool CanAddElement(Dimension dimension)
        {
            var canAdd = dimension != null;
            if (canAdd)
            {
                canAdd = !Selections.Any(s => s.Dimension == dimension);
            }
            return canAdd;
        }

        /// <summary>
        /// Expects SelectedDimension to be non-null, because both the check and AddElement
        /// dereference it. The dimension is added only if the measure-as-attribute check did not
        /// block it.
        /// </summary>
        public void AddAvailableDimension()
        {
            //Check to see if the dimension is a measure as an attribute. 
            var logicallyRemove = CheckForMeasureAsAttibuteDim(SelectedDimension);
            //adding an element to the dimensions
            if (!logicallyRemove)
            {
                AddElement(SelectedDimension.Dimension);
            }
        }



        public void AddElement(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            ISelection selection = null;

            // See if we already have a selection for the dimension
            if (Selections.FirstOrDefault(s => s.Dimension == dimension) == null)
            {
                // Create the selection if it doesn't already exist
                selection = report.Selections.DefaultSelection(dimension);
            }

            if (selection == null)
                return;

            SelectionProperties selectionProps = CreateSelectionProperties(selection);
            Selections.Add(selectionProps);
        }

        /// <summary>
        /// Dimensions dragged from the tree arrive either as a DimensionViewModel or wrapped in a
        /// DimensionListItem. They show Copy with an insert marker unless the dimension already has
        /// a row, in which case they show None. Dragged rows show Move, and any other data shows
        /// None.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            DragDropHelper.DragOver<ManageSelectionsViewModel>(() =>
            {
                DimensionViewModel dim = dropInfo.Data as DimensionViewModel;

                if (dim == null)
                {
                    var obj = dropInfo.Data as Views.Generic.Dimensions.DimensionTreeView.DimensionListItem;
                    dim = obj?.Dimension;
                }

                if (dim != null)
                {
                    if (Selections.Any(d => d.Dimension == dim.Dimension))
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    }
                }
                else
                {
                    if (dropInfo.Data is SelectionProperties)
                    {
                        dropInfo.Effects = DragDropEffects.Move;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    }
                    else
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                }
            });
        }

        public void Drop(IDropInfo dropInfo)
        {
            DimensionViewModel dim = dropInfo.Data as DimensionViewModel;

            if (dim == null)
            {
                var obj = dropInfo.Data as Views.Generic.Dimensions.DimensionTreeView.DimensionListItem;
                dim = obj?.Dimension;
            }

            if (dim == null)
            {
                // A drop inside the list reorders it. A row dropped anywhere else is removed, so
                // dragging a row out of the list works as a delete.
                if (dropInfo.TargetCollection == Selections)
                {
                    // Reordering items within the list
                    DragDropHelper.DropItem(Selections, dropInfo);
                }
                else if (dropInfo.Data is SelectionProperties sp)
                {
                    // Dragged from the list to somewhere else
                    Selections.Remove(sp);
                }
            }
            else
            {
                //Check to see if the dimension is a measure as an attribute. 
                var logicallyRemove = CheckForMeasureAsAttibuteDim(dim);
        
                //dragging an element to the dimensions
                if (!logicallyRemove)
                {
                    // Create a selection to represent this dropped dimension
                    var dimensionSelection = report.Selections.DefaultSelection(dim.Dimension);
                    // Inserts the new row at the drop position rather than appending it, unlike
                    // AddElement.
                    DragDropHelper.DropItem(new DragDropInfo<SelectionProperties>(CreateSelectionProperties(dimensionSelection), Selections, dropInfo));
                }
            }
        }

        private SelectionProperties CreateSelectionProperties(ISelection selection)
        {
            // Hidden is the inverse of the selection's Visible flag, and Save writes it back the
            // same way.
            var selectionProps = new SelectionProperties { Id = selection.Id, Hidden = !selection.Visible };
            if (selection is ISelectionHasSingleDimension singleDimSel)
                selectionProps.Dimension = singleDimSel.Dimension;
            if (selection is SingleDimensionSelection sds)
            {
                selectionProps.SelectionMode = sds.SelectionMode;
                selectionProps.ValidateOnChange = selection.ValidateOnChange;
                selectionProps.Mandatory = selection.Mandatory;
                selectionProps.CanChangeAdvancedProperties = true;
            }

            return selectionProps;
        }

        private bool CanRemoveSelection(SelectionProperties selectionProperties)
        {
            // A null parameter returns false, for example when no row is bound to the command.
            return selectionProperties != null && !(selectionProperties.Dimension is MeasuresDimension) && !(selectionProperties.Dimension is ConnectionDimension);
        }

        private void RemoveSelection(SelectionProperties selectionProperties)
        {
            Contract.RequiresNotNull(selectionProperties, nameof(selectionProperties));
            Selections.Remove(selectionProperties);
        }

        private void MoveSelectionsDown()
        {
            // Passes a one-element array, so only the selected row moves.
            ObservableCollectionExtensions.MoveDown(Selections, new[] { SelectedItem });
        }

        private void MoveSelectionsUp()
        {
            ObservableCollectionExtensions.MoveUp(Selections, new[] { SelectedItem });
        }

        private bool CheckForMeasureAsAttibuteDim(DimensionViewModel dimensionViewModel)
        {
            var measureAsAttributeExists = false;
            var dimension = dimensionViewModel.Dimension;

            // The check runs only when the AdvancedFeaturesEnabled setting is false, or missing,
            // since it defaults to false. With advanced features on, the method always returns
            // false and the dimension can be added.
            if (!IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false))
            {
                measureAsAttributeExists = MemberUtils.CheckForMeasureAsAttibuteDim(dimension) != null;
            }



            if (measureAsAttributeExists)
            {
                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                // The cast assumes the member check returns non-null only for attribute
                // dimensions. The message names the column and points the user to the advanced
                // option.
                var msg = $"{((AttributeDimension)dimension).ColumnName} is a Measure, so should be added to the Measure filter. " +
                          $"If you really want to filter on it as an Attribute, select \'File->Options->Advanced\' and then repeat this action.";
                uiFactory.ShowMessageBox(msg, "Attribute is also a Measure", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // True tells AddAvailableDimension and Drop not to add the dimension.
            return measureAsAttributeExists;
        }

    }
}
