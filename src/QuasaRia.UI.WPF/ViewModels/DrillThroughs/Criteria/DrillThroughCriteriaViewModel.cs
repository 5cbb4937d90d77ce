/*
 * Keeps a drill through criteria's target dimension in step with a pick list of dimensions. The
 * constructor stores the criteria and a wider pool of dimensions, then builds the list through
 * RefreshTargetReportDimensions. That list holds the target report's dimensions plus the
 * criteria's saved target if it is found only in the pool, sorted by caption, with a
 * ReplaceMeDimension entry always appended last. Choosing that last entry opens a modal dimension
 * tree over the pool; confirming rebuilds the list with the chosen dimension and selects it, and
 * cancelling clears the selection. Choosing any other entry writes its UniqueName straight into
 * the criteria.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using Microsoft.Extensions.Logging;

#endregion

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs.Criteria
{
    /// <summary>
    /// A base view model for all drill through criteria.
    /// </summary>
    public class DrillThroughCriteriaViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Backing field for the selection; null means the criteria has no target, and a
        /// ReplaceMeDimension is never stored here.
        /// </summary>
        private Dimension selectedTargetReportDimension;

        /// <summary>
        /// Fallback pool searched when the saved target is not among the target report's
        /// dimensions, and the source of both lists in the selection dialog; subclasses read it
        /// directly.
        /// </summary>
        protected IEnumerable<Dimension> allAvailableTargetReportDimensions;

        #region Read-Only Properties

        /// <summary>
        /// Gets the drill through criteria being editted.
        /// </summary>
        public DrillThroughCriteria DrillThroughCriteria { get; private set; }

        /// <summary>
        /// Gets or sets the dimension in the target report for value filtering.
        /// </summary>
        public Dimension SelectedTargetReportDimension
        {
            get { return selectedTargetReportDimension; }
            set
            {
                // Setting the same value again does nothing, so no property change is raised and
                // the criteria is not rewritten.
                if (selectedTargetReportDimension != value)
                {
                    // The placeholder entry only triggers the dialog, which ends by calling this
                    // setter again with the chosen dimension or with null.
                    if (value is ReplaceMeDimension)
                    {
                        SelectDimensionWithoutTargetFilter();
                    }
                    else
                    {
                        selectedTargetReportDimension = value;
                        // A null selection clears the criteria's target name, so the model always
                        // reflects the last real choice.
                        DrillThroughCriteria.TargetDimensionUniqueName = selectedTargetReportDimension?.UniqueName;
                        RaisePropertyChanged(() => SelectedTargetReportDimension);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the dimensions that can be used as a target for value filtering in the drill through.
        /// </summary>
        public ObservableCollection<Dimension> TargetReportDimensions { get; } = new ObservableCollection<Dimension>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillThroughCriteriaViewModel" /> class.
        /// </summary>
        /// <param name="drillThroughCriteria">The drill through criteria.</param>
        /// <param name="targetReportDimensions">The dimensions that can be used as the target of the criteria.</param>
        public DrillThroughCriteriaViewModel(DrillThroughCriteria drillThroughCriteria, IEnumerable<Dimension> targetReportDimensions, IEnumerable<Dimension> allAvailableTargetReportDimensions)
        {
            Contract.RequiresNotNull(drillThroughCriteria, "drillThroughCriteria");
            Contract.RequiresNotNull(targetReportDimensions, "targetReportDimensions");
            DrillThroughCriteria = drillThroughCriteria;
            this.allAvailableTargetReportDimensions = allAvailableTargetReportDimensions;
            RefreshTargetReportDimensions(targetReportDimensions);
        }

        /// <summary>
        /// Refreshes the target report dimesnions.
        /// </summary>
        /// <param name="targetReportDimensions">The target report dimensions.</param>
        public virtual void RefreshTargetReportDimensions(IEnumerable<Dimension> targetReportDimensions)
        {
            // Copied to a list so the fallback additions below do not touch the caller's sequence.
            var newRefreshedTargetReportDimensions = targetReportDimensions.ToList();
            var targetDimensionName = DrillThroughCriteria.TargetDimensionUniqueName;
            var retrievedDimension = targetReportDimensions.FirstOrDefault(d => d.UniqueName == targetDimensionName);
            if (retrievedDimension == null)
            {
                // The saved target is not offered by the target report, so it is looked up in the
                // wider pool and added, keeping an existing choice selectable.
                retrievedDimension = allAvailableTargetReportDimensions.FirstOrDefault(d => d.UniqueName == targetDimensionName);
                if (retrievedDimension != null)
                {
                    newRefreshedTargetReportDimensions.Add(retrievedDimension);
                }
                else
                {
                    // As a last resort, searches the attributes of pool dimensions that implement
                    // IHasAttributes; an attribute found here is stored and listed like any other
                    // dimension.
                    retrievedDimension = allAvailableTargetReportDimensions.OfType<IHasAttributes>().SelectMany(d => d.Attributes).FirstOrDefault(a => a.UniqueName == targetDimensionName);
                    if (retrievedDimension != null)
                    {
                        newRefreshedTargetReportDimensions.Add(retrievedDimension);
                    }
                }
            }

            // Sorting happens before the placeholder is appended, so the placeholder always stays
            // at the end whatever its caption.
            newRefreshedTargetReportDimensions = newRefreshedTargetReportDimensions.OrderBy(d => d.Caption).ToList();
            newRefreshedTargetReportDimensions.Add(new ReplaceMeDimension());

            // The same collection instance is cleared and refilled, so anything bound to
            // TargetReportDimensions keeps its binding.
            TargetReportDimensions.Clear();
            newRefreshedTargetReportDimensions.ForEach(TargetReportDimensions.Add);
            // Reselects by the saved name through the setter. If the name is no longer found and
            // something was selected before, the setter receives null and clears the criteria's
            // target. On first construction the selection starts as null, so an unresolved name is
            // left on the criteria.
            SelectedTargetReportDimension = TargetReportDimensions.FirstOrDefault(d => d.UniqueName == targetDimensionName);
        }

        /// <summary>
        /// Runs the placeholder flow: shows a tree of every pool dimension, then merges the pick
        /// into the list.
        /// </summary>
        private void SelectDimensionWithoutTargetFilter()
        {
            ExecuteSafely(
                () =>
                {
                    var availableDimensionSelection = IocContainer.Instance.Get<DimensionTreeView>();
                    availableDimensionSelection.MinHeight = 500;
                    availableDimensionSelection.MinWidth = 300;
                    // Both lists are built from the same pool, each with its own set of view
                    // models.
                    availableDimensionSelection.AvailableDimensions = new ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel>(allAvailableTargetReportDimensions.Select(d => Generic.Dimensions.DimensionTreeView.DimensionViewModel.Create(d)));
                    availableDimensionSelection.CuratedDimensions = new ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel>(allAvailableTargetReportDimensions.Select(d => Generic.Dimensions.DimensionTreeView.DimensionViewModel.Create(d)));

                    // Keeps the dialog from accepting until a field has been picked.
                    ValidateDelegate validate = () =>
                                                {
                                                    var messages = new List<Core.Validation.ValidationMessage>();
                                                    if (availableDimensionSelection.SelectedDimension == null)
                                                    {
                                                        messages.Add(new Core.Validation.ValidationMessage { Level = Core.Validation.ValidationLevel.Error, Message = "Please select a field." });
                                                    }

                                                    return messages;
                                                };

                    // A true result means the user confirmed; anything else is treated as a
                    // cancel.
                    var result = IocContainer.Instance.Get<UIFactory>().ShowModalView(availableDimensionSelection, "Select Target Field", validate, null, ResizeMode.CanResize, false);

                    if (result)
                    {
                        var selectedDimension = availableDimensionSelection.SelectedDimension.Dimension;
                        // Drops the placeholder because RefreshTargetReportDimensions appends a
                        // new one; passing it back would list two.
                        var newTargetDimensions = TargetReportDimensions.Where(d => !(d is ReplaceMeDimension)).ToList();
                        // Avoids listing a dimension twice when the pick was already offered.
                        if (!newTargetDimensions.Contains(selectedDimension))
                        {
                            newTargetDimensions.Add(selectedDimension);
                        }

                        // The refresh first reselects by the old saved name; the next line then
                        // switches to the pick and writes its name into the criteria.
                        RefreshTargetReportDimensions(newTargetDimensions);
                        SelectedTargetReportDimension = selectedDimension;
                    }
                    else
                    {
                        // Cancelling clears the selection and, through the setter, the criteria's
                        // target name.
                        SelectedTargetReportDimension = null;
                    }
                });
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failure in the dialog flow leaves the
        /// selection as it was.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exc)
            {
                IocContainer.Instance.Get<ILogger<DrillThroughCollectionViewModel>>().LogError(exc, $"An unexpected error occurred when editing drill throughs");
            }
        }
    }
}
