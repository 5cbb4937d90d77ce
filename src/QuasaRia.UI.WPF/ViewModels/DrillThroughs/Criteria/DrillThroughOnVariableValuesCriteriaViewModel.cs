#region Using Directives

using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;

#endregion

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs.Criteria
{
    /// <summary>
    /// A view model for drill through criteria that uses an elements variable value.
    /// </summary>
    [System.ComponentModel.Description("Pass Variable Values")]
    public class DrillThroughOnVariableValuesCriteriaViewModel : DrillThroughCriteriaViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrillThroughOnVariableValuesCriteriaViewModel" /> class.
        /// </summary>
        /// <param name="drillThroughCriteria">The drill through criteria.</param>
        /// <param name="targetReportDimensions">The dimensions that can be used as the target of the criteria.</param>
        public DrillThroughOnVariableValuesCriteriaViewModel(DrillThroughCriteria drillThroughCriteria, IEnumerable<Dimension> targetReportDimensions, IEnumerable<Dimension> allAvailableTargetReportDimensions)
            : base(drillThroughCriteria, targetReportDimensions, allAvailableTargetReportDimensions)
        {
        }

        /// <summary>
        /// Refreshes the target report dimesnions.
        /// </summary>
        /// <param name="targetReportDimensions">The target report dimensions.</param>
        public override void RefreshTargetReportDimensions(IEnumerable<Dimension> targetReportDimensions)
        {
            // Same rebuild as in the base class, but it neither searches dimension attributes nor
            // adds the replace-me entry, so this criteria type offers no "pick another field"
            // option.
            var newRefreshedTargetReportDimensions = targetReportDimensions.ToList();
            var targetDimensionName = DrillThroughCriteria.TargetDimensionUniqueName;
            // Keeps the criteria's saved target listed even when the target report no longer shows
            // it, as long as the dimension is still among all the available ones.
            var targetDimension = targetReportDimensions.FirstOrDefault(d => d.UniqueName == targetDimensionName);
            if (targetDimension == null)
            {
                targetDimension = allAvailableTargetReportDimensions.FirstOrDefault(d => d.UniqueName == targetDimensionName);
                if (targetDimension != null)
                {
                    newRefreshedTargetReportDimensions.Add(targetDimension);
                }
            }

            newRefreshedTargetReportDimensions = newRefreshedTargetReportDimensions.OrderBy(d => d.Caption).ToList();

            TargetReportDimensions.Clear();
            newRefreshedTargetReportDimensions.ForEach(TargetReportDimensions.Add);
            // Null when the saved name matches no listed dimension.
            SelectedTargetReportDimension = TargetReportDimensions.FirstOrDefault(d => d.UniqueName == targetDimensionName);
        }
    }
}
