/*
 * Passes the source report's variable values for one dimension on to the target report's variables
 * plugin. The returned result is always empty, and the selections dictionary is never touched, so
 * the only effect is the plugin's DrillThroughOnVariableValues call.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Data;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria
{
    /// <summary>
    /// Opt-in serialization with no JsonProperty members declared here.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughOnVariableValuesCriteria : DrillThroughCriteria
    {
        /// <summary>
        /// Always returns true without touching any state.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }

        /// <summary>
        /// Reads the source report's variables plugin for members on the target dimension. The
        /// target report is reached through args.TargetReport.
        /// </summary>
        internal override DrillThroughCriteriaResult DrillThrough(OlapReport targetReport,
            Dictionary<Dimension, SingleDimensionSelection> selections,
            Dimension targetDimension,
            DrillThroughEventArgs args)
        {
            //First check and see if the 'Variables' criteria association has anything for the target dimension
            //Apply those values.  If there is nothing in the source report for the target dimension, ignore it

            var varMembers = args.SourceReport.PluginManager.GetIfExists<VariablesPlugin>().GetMembers(targetDimension);
            // When the source has no variable members for this dimension, nothing is passed. The
            // null-conditional call also skips the update when the target report has no variables
            // plugin.
            if (varMembers.Any())
            {
                //Drill Through On Variable Values
                var targetVariablesPlugin = args.TargetReport.PluginManager.GetIfExists<VariablesPlugin>();
                targetVariablesPlugin?.DrillThroughOnVariableValues(targetDimension, varMembers);
            }
            // A new, empty result carries no selection.
            return new DrillThroughCriteriaResult();
        }
    }
}
