/*
 * Defines a drill through that opens another report. It holds the target report id, an ordered
 * list of criteria that restrict the target to data fitting the source, and a flag for always
 * opening a new window. Clone and ResetNonPersistables extend the base versions to cover the
 * criteria list. Validate runs in stages, and each stage runs only if the earlier ones produced no
 * message.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughToReport : DrillThroughBase
    {
        /// <summary>
        /// The field can still be Guid.Empty by default or after deserialization, because the
        /// setter's check applies only to assignments through TargetReportId. This is why Validate
        /// checks it again.
        /// </summary>
        [JsonProperty]
        private Guid targetReportId;

        [JsonProperty]
        private List<DrillThroughCriteria> criteriaCollection = new List<DrillThroughCriteria>();

        /// <summary>
        /// Include makes a false value appear in the JSON rather than being omitted as a default.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool alwaysOpenNewReport = false;

        /// <summary>
        /// The report id to drill the note or cell to.
        /// </summary>
        public Guid TargetReportId
        {
            get
            {
                return targetReportId;
            }
            set
            {
                // Guid.Empty is refused here, so the property cannot be cleared back to empty
                // through its setter.
                Contract.RequiresNotEmpty(value, "TargetReportId cannot be empty.");
                targetReportId = value;
            }
        }

        /// <summary>
        /// The criteria that will restrict the target report to a set of data that is fitting to the source cell or note
        /// that invoked the drill through.
        /// </summary>
        public IEnumerable<DrillThroughCriteria> Criteria
        {
            get
            {
                return criteriaCollection;
            }
        }

        /// <summary>
        /// This flag is to tell the client application if it should always open up a new window
        /// even though an existing window may already exist for this report.
        /// </summary>
        public bool AlwaysOpenNewReport
        {
            get { return alwaysOpenNewReport; }
            set { alwaysOpenNewReport = value; }
        }

        public override object Clone()
        {
            DrillThroughToReport result = (DrillThroughToReport)base.Clone();
            // The base clone would share this list. A new list of cloned criteria lets the copy be
            // edited independently, while Conditions stays shared through the base clone.
            result.criteriaCollection = new List<DrillThroughCriteria>();
            this.criteriaCollection.ForEach((c) => result.criteriaCollection.Add((DrillThroughCriteria)c.Clone()));
            return result;
        }

        public void AddCriteria(DrillThroughCriteria criteria)
        {
            Contract.RequiresNotNull(criteria, "criteria");
            this.criteriaCollection.Add(criteria);
        }

        /// <summary>
        /// Returns true if the criteria exists (and has been removed).
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public bool RemoveCriteria(DrillThroughCriteria criteria)
        {
            Contract.RequiresNotNull(criteria, "criteria");
            // Removal uses List.Remove, so only the first entry equal to the argument is taken
            // out.
            return this.criteriaCollection.Remove(criteria);
        }

        public void ClearCriteria()
        {
            this.criteriaCollection.Clear();
            this.criteriaCollection = new List<DrillThroughCriteria>();
        }

        public override bool ResetNonPersistables(Core.Serialization.Reports.ResetNonPersistablesEventArgs args)
        {
            bool result = base.ResetNonPersistables(args);

            // Every criterion is reset even if an earlier one or the base returned false, because
            // the call sits on the left of &&.
            foreach (DrillThroughCriteria criteria in criteriaCollection)
            {
                result = criteria.ResetNonPersistables(args) && result;
            }
            return result;
        }

        public override IEnumerable<ValidationMessage> Validate(OlapReport report)
        {
            List<ValidationMessage> messages = base.Validate(report).ToList();

            // This stays true only while no error has been found. Once it turns false, later
            // checks are skipped, so at most one of the caption, target and criteria stages
            // reports.
            bool isEffectiveFormat = !messages.Any();

            //Target report not specified
            if (isEffectiveFormat)
            {
                if (this.TargetReportId == Guid.Empty)
                {
                    messages.Add(ValidationMessage.Error("Please select a report to drill to."));
                    isEffectiveFormat = false;
                }
            }

            if (isEffectiveFormat)
            {
                List<string> targetDimensionNames = new List<string>();
                // Blank target dimension names are left out of the duplicate check, but every
                // criterion is still validated with this drill through's caption and its messages
                // are appended.
                foreach (DrillThroughCriteria criteria in criteriaCollection)
                {
                    if (!string.IsNullOrWhiteSpace(criteria.TargetDimensionUniqueName))
                    {
                        targetDimensionNames.Add(criteria.TargetDimensionUniqueName);
                    }
                    messages.AddRange(criteria.Validate(this.Caption));
                }

                // Names are compared with OrdinalIgnoreCase, so names differing only in case, such
                // as [Time] and [TIME], count as the same dimension.
                IEnumerable<string> duplicates = targetDimensionNames.FindDuplicates(System.StringComparison.OrdinalIgnoreCase);

                //Duplicate drill to dimensions
                if (duplicates.Any())
                {
                    // Each duplicate name is passed through NameUtils.RemoveSquareBrackets before
                    // the names are joined with commas for the message.
                    string duplicateNames = duplicates.Select((n) => NameUtils.RemoveSquareBrackets(n))
                                                        .JoinNonNullOrWhitespace(", ");

                    string message = "The drill thorough '" + this.Caption + "' has duplicate criteria defined for the following dimensions: " + duplicateNames + ".";
                    messages.Add(ValidationMessage.Error(message));
                    isEffectiveFormat = false;
                }
            }

            return messages;
        }
    }
}
