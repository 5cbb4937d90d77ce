#region Using Directives

using System.Collections.Generic;

using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;

#endregion

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs.Criteria
{
    /// <summary>
    /// A view model for drill through criteria that omits the criteria values when the drill is run.
    /// </summary>
    [System.ComponentModel.Description("Do Not Pass Values")]
    public class DrillThroughOmitValueCriteriaViewModel : DrillThroughCriteriaViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrillThroughOmitValueCriteriaViewModel" /> class.
        /// </summary>
        /// <param name="drillThroughCriteria">The drill through criteria.</param>
        /// <param name="targetReportDimensions">The dimensions fromthe target report that can be used as the target of the criteria.</param>
        /// <param name="allAvailableTargetReportDimensions">All dimensions available to be used as targets of the criteria.</param>
        public DrillThroughOmitValueCriteriaViewModel(DrillThroughOmitValueCriteria drillThroughCriteria, IEnumerable<Dimension> targetReportDimensions, IEnumerable<Dimension> allAvailableTargetReportDimensions)
            : base(drillThroughCriteria, targetReportDimensions, allAvailableTargetReportDimensions)
        {
        }
    }
}
