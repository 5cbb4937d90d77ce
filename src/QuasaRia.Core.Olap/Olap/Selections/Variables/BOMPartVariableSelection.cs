/*
 * Holds a BOMPartVariableDimension as a report selection and keeps its variable member in step
 * with the report; it never filters tuples and Clear leaves it unchanged. The opt-in JSON field
 * dimension is the only added state. A value change sends its VariableMember to the report through
 * UpdateVariables. UpdateVariableValues copies a matching incoming value in, and Refresh and
 * ResetNonPersistables rebind the dimension. Cache keys and display strings come from the
 * dimension's name, caption and VariableMember.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Olap.Selections.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay(@"{DebuggerDisplay,nq}")]
    public class BOMPartVariableSelection : VariableSelection
    {
        [JsonProperty]
        protected BOMPartVariableDimension dimension;

        public override Dimension Dimension => dimension;

        public override string DebuggerDisplay => $"{ GetType().FullName } {dimension.Caption}: {dimension.VariableMember.CodeValue}";

        public BOMPartVariableSelection(BOMPartVariableDimension dimension) : base(dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            this.dimension = dimension;
        }

        public override bool OnSelectionValueChanged(OlapReport report)
        {
            bool changed = base.OnSelectionValueChanged(report);
            // Only this dimension's variable member is sent, so the report updates just that one
            // variable; the base result is returned unchanged.
            report.UpdateVariables(new [] { dimension.VariableMember});
            return changed;
        }

        public override void Clear()
        {
            //Do nothing, we don't want to clear this value
        }

        public override bool ContainsMembers(TypedOlapTuple<Member> tuple, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember, MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional)
        {
            // Returns false for every tuple, so this selection does not restrict report data.
            return false;
        }

        public override void UpdateCaptions(CaptionsChangedEventArgs args)
        {
            args.SetCaption(dimension);
        }

        public override bool UpdateVariableValues(IEnumerable<IVariableMember> variableMembers)
        {
            bool pathUpdated = false;

            // Only the first BOMPartVariableMember is considered, and it is null when the input
            // holds none; the branch runs only when it compares equal, by ==, to the member
            // already held.
            BOMPartVariableMember variableMem = variableMembers.OfType<BOMPartVariableMember>().FirstOrDefault();
            if (variableMem == dimension.VariableMember)
            {
                // The incoming value is copied into the held member first, and the result of that
                // copy becomes the return value; the dimension is then replaced by the incoming
                // member's dimension.
                pathUpdated |= dimension.VariableMember.UpdateVariableValue(variableMem);
                dimension = (BOMPartVariableDimension)variableMem.Dimension;
            }

            return pathUpdated;
        }

        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            return true;
        }

        /// <summary>
        /// Returns a list of validation messages to describe any possible problems with this selection
        /// </summary>
        public override IEnumerable<ValidationMessage> Validate()
        {
			return Enumerable.Empty<ValidationMessage>();
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // The && short-circuits, so when the base reset fails the dimension's own reset is
            // skipped and false is returned.
            return base.ResetNonPersistables(args) && dimension.ResetNonPersistables(args);
        }

        /// <summary>
        /// Performs a refresh on the selection.
        /// </summary>
        /// <param name="report">The report.</param>
        public override void Refresh(OlapReport report)
        {
            // Searches all of the plugin's variables for one equal to the held dimension and
            // adopts that instance; with no match the current dimension is kept.
            var incomingDimension = report.PluginManager.Get<VariablesPlugin>().AllVariables().FirstOrDefault(d => d == this.dimension);
            if (incomingDimension != null)
                this.dimension = (BOMPartVariableDimension)incomingDimension;
        }

        public override string CacheKey()
        {
            string negateString = Negate ? "NOT:" : string.Empty;
            // Built like the as-of-date key: dimension name, then "NOT:" when negated, then the
            // variable member's unique name.
            return dimension.Name + ":" + negateString + dimension.VariableMember.UniqueName;
        }

        public override string ToString()
        {
            // Falls back to Name when Caption is null or empty.
            string caption = string.IsNullOrEmpty(dimension.Caption) ? dimension.Name : dimension.Caption;
            string negateString = Negate ? "Not " : string.Empty;
            return $"{caption}: {negateString}{dimension.VariableMember.CodeValue}";
        }
    }
}
