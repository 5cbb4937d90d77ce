/*
 * Editing view model for a drill-through criterion tied to a dimension of the source report. The
 * constructor copies the source report dimensions into SourceReportDimensions. It then selects the
 * dimension whose unique name matches the one stored in the criteria. The
 * SelectedSourceReportDimension setter writes the chosen dimension's unique name back into the
 * criteria, so the model always follows the selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs.Criteria
{
    [Description("Dimension")]
    public class DrillThroughOnMembersCriteriaViewModel : DrillThroughCriteriaViewModel
    {
        protected DrillThroughOnMembersCriteria drillThroughOnMembersCriteria;

        public DrillThroughOnMembersCriteriaViewModel(DrillThroughOnMembersCriteria drillThroughCriteria,
            IEnumerable<Dimension> targetReportDimensions,
            IEnumerable<Dimension> sourceReportDimensions,
            IEnumerable<Dimension> allAvailableTargetReportDimensions)
            : base(drillThroughCriteria, targetReportDimensions, allAvailableTargetReportDimensions)
        {
            Contract.RequiresNotNull(sourceReportDimensions, nameof(sourceReportDimensions));

            // The list is filled before the selection is set, because the lookup below searches
            // this collection.
            sourceReportDimensions.ForEach(SourceReportDimensions.Add);

            this.drillThroughOnMembersCriteria = drillThroughCriteria;

            // Assigning through the property runs the setter. A match writes back the same unique
            // name. With no match the value is null, which equals the initial field, so the setter
            // leaves the criteria untouched.
            this.SelectedSourceReportDimension =
                SourceReportDimensions.FirstOrDefault(d => d.UniqueName == drillThroughCriteria.SourceDimensionUniqueName);
        }

        public ObservableCollection<Dimension> SourceReportDimensions { get;  } = new ObservableCollection<Dimension>();
        private Dimension selectedSourceReportDimension;

        public Dimension SelectedSourceReportDimension
        {
            get { return selectedSourceReportDimension; }
            set
            {
                if (this.selectedSourceReportDimension != value)
                {
                    this.selectedSourceReportDimension = value;
                    // Clearing the selection stores null as the criteria's source dimension unique
                    // name.
                    drillThroughOnMembersCriteria.SourceDimensionUniqueName = this.selectedSourceReportDimension?.UniqueName;
                    RaisePropertyChanged(() => SelectedSourceReportDimension);
                }
            }
        }
    }
}
