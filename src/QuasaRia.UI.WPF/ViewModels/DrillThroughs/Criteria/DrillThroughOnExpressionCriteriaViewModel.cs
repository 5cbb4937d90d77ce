/*
 * Editing view model for a drill-through criterion defined by an expression. It passes the
 * dimension lists to the base class and keeps the typed criteria object, so Expression reads and
 * writes that object directly.
 */
using System.Collections.Generic;
using System.ComponentModel;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs.Criteria
{
    [Description("Expression")]
    public class DrillThroughOnExpressionCriteriaViewModel : DrillThroughCriteriaViewModel
    {
        protected DrillThroughOnExpressionCriteria drillThroughOnExpressionCriteria;

        public DrillThroughOnExpressionCriteriaViewModel(DrillThroughOnExpressionCriteria drillThroughCriteria,
            IEnumerable<Dimension> targetReportDimensions,
            IEnumerable<Dimension> allAvailableTargetReportDimensions)
            : base(drillThroughCriteria, targetReportDimensions, allAvailableTargetReportDimensions)
        {
            this.drillThroughOnExpressionCriteria = drillThroughCriteria;
        }

        public string Expression
        {
            get
            {
                return drillThroughOnExpressionCriteria.Expression;
            }

            set
            {
                // Writes straight into the criteria object, so an edit reaches the model at once.
                // PropertyChanged is raised only when the text actually differs.
                if (drillThroughOnExpressionCriteria.Expression != value)
                {
                    drillThroughOnExpressionCriteria.Expression = value;
                    RaisePropertyChanged(() => Expression);
                }
            }
        }
    }
}
