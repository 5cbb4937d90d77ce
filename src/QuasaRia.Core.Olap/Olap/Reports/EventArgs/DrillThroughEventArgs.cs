using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.EventArgs
{
    public class DrillThroughEventArgs : System.EventArgs
    {
        public DrillThroughBase DrillThrough { get; }

        /// <summary>
        /// Used with the DrillThroughToUrlTokenizer to dynamically change the url based on the data passed in the report.
        /// </summary>
        public OlapTuple SelectedTuple { get; }

        /// <summary>
        /// A unique id for this drill through.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Maps drill through criteria <see cref="DrillThroughOnMembersCriteriaEventArgs"/> to dimensions
        /// in the order specified by the <see cref="DrillThroughCriteria"/>.
        /// </summary>
        public Dictionary<string, DrillThroughOnMembersCriteriaEventArgs> MappedDimensionsToMembersCriteriaEventArgs { get; set; } = new Dictionary<string, DrillThroughOnMembersCriteriaEventArgs>();

        /// <summary>
        /// Gets the source report.
        /// </summary>
        /// <value>
        /// The source report.
        /// </value>
        public OlapReport SourceReport { get; }

        /// <summary>
        /// Gets the target report.
        /// </summary>
        /// <value>
        /// The target report.
        /// </value>
        public OlapReport TargetReport { get; private set; }

        /// <summary>
        /// Returns null while no target report has been set.
        /// </summary>
        public string SourceCubeUniqueName { get { return SourceReport?.CubeUniqueName; } }

        public string TargetCubeUniqueName { get { return TargetReport?.CubeUniqueName; } }

        /// <summary>
        /// Determines whether the source and target reports use the same cube.
        /// </summary>
        public bool IsSourceAndTargetTheSameCube
        {
            get
            {
                // False when either cube name is missing, so two reports without cubes never count
                // as the same cube.
                return !string.IsNullOrWhiteSpace(SourceCubeUniqueName) &&
                       !string.IsNullOrWhiteSpace(TargetCubeUniqueName) &&
                       SourceCubeUniqueName == TargetCubeUniqueName;
            }
        }

        public DrillThroughEventArgs(DrillThroughBase drillThrough, OlapTuple selectedTuple, OlapReport sourceReport)
        {
            Contract.RequiresNotNull(drillThrough, "drillThrough");
            Contract.RequiresNotNull(selectedTuple, "selectedTuple");
            Contract.RequiresNotNull(sourceReport, "sourceReport");

            this.DrillThrough = drillThrough;
            this.SelectedTuple = selectedTuple;
            this.SourceReport = sourceReport;
        }

        /// <summary>
        /// A wrapper method that verifies the target report is valid
        /// and sets the TargetReport.
        /// </summary>
        public void SetTargetReport(OlapReport targetReport)
        {
            // Only report drill-throughs may set a target; URL drill-throughs throw
            // InvalidOperationException.
            Contract.Requires<InvalidOperationException>(DrillThrough is DrillThroughToReport, "Expected DrillThrough to be of type DrillThroughToReport");
            // targetReport is dereferenced here, so passing null fails.
            Contract.Requires<InvalidOperationException>(((DrillThroughToReport)DrillThrough).TargetReportId == targetReport.Id, "targetReport has a different Id to the DrillThrough TargetReportId");

            this.TargetReport = targetReport;
        }
    }
}
