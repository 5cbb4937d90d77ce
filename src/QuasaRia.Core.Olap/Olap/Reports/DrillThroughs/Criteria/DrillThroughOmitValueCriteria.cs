#region

using System.Collections.Generic;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Serialization.Reports;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria
{
    /// <summary>
    ///     Shoves nothing to the target report.  It does not alter the target selector at all.  Whatever big jump sized data
    ///     selection flows into this report remains in the selection for this report and thus it's data renderer which is
    ///     likely a grid.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughOmitValueCriteria : DrillThroughCriteria
    {
        /// <summary>
        /// Returns an empty result, so no warnings and no selection changes reach the target
        /// report.
        /// </summary>
        internal override DrillThroughCriteriaResult DrillThrough(OlapReport targetReport,
                                                       Dictionary<Dimension, SingleDimensionSelection> selections,
                                                       Dimension targetDimension, DrillThroughEventArgs args)
        {
            return new DrillThroughCriteriaResult();
        }

        /// <summary>
        ///     Always preserve the selections on this criteria type.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }
    }
}
