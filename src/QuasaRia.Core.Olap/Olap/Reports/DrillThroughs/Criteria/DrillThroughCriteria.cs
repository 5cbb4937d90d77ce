#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria
{
    /// <summary>
    ///     Provides context from the selections in the DrillThroughEventArgs.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DrillThroughCriteria : ICloneable
    {
        /// <summary>
        ///     Applies this Criteria to the target report and returns any warning messages to be included in the criteria
        ///     selector dialog.  null or empty warning messages is acceptable and means the DrillThroughCriteria was able to be
        ///     applied successfully.  If the selector needs to be changed based upon the selection flowing into the target
        ///     report then call `args.TargetSelector.Search()` before returning.  If the selections cannot be matched against
        ///     the target report then return a warning adding DefaultSelection (if valid) and call
        ///     `args.TargetSelector.Search()`.
        /// </summary>
        internal abstract DrillThroughCriteriaResult DrillThrough(OlapReport targetReport,
                                                       Dictionary<Dimension, SingleDimensionSelection> selections,
                                                       Dimension targetDimension, DrillThroughEventArgs args);

        /// <summary>
        ///     We want to reset selections before cloning the queue so they don't carry over into the newly loaded report.
        /// </summary>
        public abstract bool ResetNonPersistables(ResetNonPersistablesEventArgs args);

        [JsonProperty]
        public string TargetDimensionUniqueName { get; set; }

        /// <summary>
        /// Shallow copy: reference-typed members stay shared between the original and the clone.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        ///     Returns a selection on the input report for a given dimension
        /// </summary>
        protected SingleDimensionSelection SelectionForDimension(Dimension dimension, Dictionary<Dimension, SingleDimensionSelection> selections)
        {
            // Yields null both when the dimension is absent and when it is present with a null
            // selection; use HasTargetSelection to tell them apart.
            SingleDimensionSelection selection;
            selections.TryGetValue(dimension, out selection);
            return selection;
        }

        /// <summary>
        ///     indicates if a dimension is the target selector in the target report.  If it is not, we still shove over the
        ///     selection and "turn off" the target dimension selector in the UI.
        /// </summary>
        protected bool HasTargetSelection(Dimension dimension, Dictionary<Dimension, SingleDimensionSelection> selections)
        {
            //contains is IMPORTANT here.  we need to see if there was an entry for the target dimension in the source report, even if its null.
            return selections.ContainsKey(dimension);
        }

        /// <summary>
        /// Validates the state of the criteria, intended to be used before saving off the report file.
        /// </summary>
        /// <param name="drillThroughCaption">The name of the drill through this criteria is attached to.  Used in formatting error messages.</param>
        /// <returns>Returns null or an empty collection if no validation errors occurred.</returns>
        public virtual IEnumerable<ValidationMessage> Validate(string drillThroughCaption)
        {
            List<ValidationMessage> messages = new List<ValidationMessage>();
            // Whitespace-only names count as missing.
            if(String.IsNullOrWhiteSpace(TargetDimensionUniqueName))
            {
                messages.Add(ValidationMessage.Error("The Drill Through '" + drillThroughCaption  + "' has criteria that is missing the target dimension."));
            }
            return messages;
        }
    }
}
