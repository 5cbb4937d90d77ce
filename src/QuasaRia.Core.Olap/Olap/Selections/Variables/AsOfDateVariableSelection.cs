/*
 * Holds an as-of-date variable dimension as a report selection and carries its date through value
 * changes, reloads and refreshes, without filtering any tuples. The opt-in JSON field dimension is
 * the only state this class adds. UpdateVariableValues, ResetNonPersistables and Refresh can each
 * replace that field, and the getters read its first member. A value change passes the dimension
 * to the VariablesPlugin so the report's as-of date follows it. The static ShowAsOfDateSelection
 * checks whether anything in the report refers to an as-of date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Olap.Selections.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay(@"{DebuggerDisplay,nq}")]
    public class AsOfDateVariableSelection : VariableSelection
    {
        [JsonProperty]
        protected AsOfDateVariableDimension dimension;

        public override Dimension Dimension => dimension;

        /// <summary>
        /// First() throws on a dimension with no members, while AsOfDateTime below uses
        /// FirstOrDefault and falls back instead.
        /// </summary>
        public override string DebuggerDisplay => $"{GetType().FullName} {dimension.Caption}: {dimension.Members.First().CodeValue}";
            
        public DateTime AsOfDateTime
        {
            get
            {
                // Skips members of other types and takes the first AsOfDateVariableMember; when
                // there is none, the getter returns AsOfDateVariableDimension.UndefinedAsOfDate.
                AsOfDateVariableMember asOfDateVarMember = ((AsOfDateVariableDimension) Dimension).Members.OfType<AsOfDateVariableMember>().FirstOrDefault();
                if (asOfDateVarMember != null)
                    return asOfDateVarMember.AsOfDate;

                return AsOfDateVariableDimension.UndefinedAsOfDate;
            }
        }

        public AsOfDateVariableSelection(AsOfDateVariableDimension dimension)
                : base(dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            this.dimension = dimension;
        }

        public override bool OnSelectionValueChanged(OlapReport report)
        {
            // The base result is returned unchanged, and the plugin call only pushes this
            // dimension's date into the report's variables.
            bool changed = base.OnSelectionValueChanged(report);
            report.PluginManager.Get<VariablesPlugin>().UpdateAsOfDate(dimension);

            return changed;
        }

        public override void Clear()
        {
            //Do nothing, we don't want to clear this date
        }

        public override bool ContainsMembers(TypedOlapTuple<Member> tuple, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember, MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional)
        {
            // Returns false for every tuple, so this selection never matches members and does not
            // restrict report data.
            return false;
        }

        public override void UpdateCaptions(CaptionsChangedEventArgs args)
        {
            args.SetCaption(dimension);
        }

        public override bool UpdateVariableValues(IEnumerable<IVariableMember> variableMembers)
        {
            bool pathUpdated = false;

            // Only the first AsOfDateVariableMember in the input counts; the selection takes that
            // member's whole dimension and reports true, and input without one leaves it unchanged
            // and returns false.
            AsOfDateVariableMember variableMem = variableMembers.OfType<AsOfDateVariableMember>().FirstOrDefault();
            if (variableMem != null)
            {
                dimension = (AsOfDateVariableDimension) variableMem.Dimension;
                return true;
            }

            return pathUpdated;
        }

        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            // Returns true without looking at the dimensions passed in.
            return true;
        }

        /// <summary>
        /// Returns a list of validation messages to describe any possible problems with this selection
        /// </summary>
        public override IEnumerable<ValidationMessage> Validate()
        {
			return Enumerable.Empty<ValidationMessage>();
        }

        /// <summary>
        /// The date is read before the dimension is swapped for the cube's copy, because that copy
        /// may carry another date; writing it back afterwards lets a reloaded report keep the date
        /// it was saved with.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            //first reset the non-persistables from the base
            bool success = base.ResetNonPersistables(args);

            //Store its current AsOfDate
            var currentAsDate = (dimension.Members.FirstOrDefault() as AsOfDateVariableMember)?.AsOfDate;
                
            // A direct cast, so args that are not OlapResetNonPersistablesEventArgs throw
            // InvalidCastException here.
            OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;

            //now try and get the dimension by the same name in the cube
            AsOfDateVariableDimension newDimension = olapArgs.GetDimension(dimension) as AsOfDateVariableDimension;
            // When the cube has no matching as-of-date dimension, the old dimension stays, a
            // message is added and false is returned even if the base reset succeeded.
            if (newDimension == null)
            {
                args.AddValidationMessage($"Cannot find dimension for selection: '{dimension.Name}' in cube '{olapArgs.Report.CubeUniqueName}'.");
                success = false;
            }
            else
            {
                // currentAsDate is null when the dimension had no members or its first member was
                // not an AsOfDateVariableMember; in that case the cube dimension keeps its own
                // date.
                dimension = newDimension;

                //No harm in updating the 'new dimensions' AsOfDate to the one we captured earlier
                if (currentAsDate.HasValue)
                    dimension.UpdateAsOfDate(currentAsDate.Value);
            }

            return success;
        }

        /// <summary>
        /// Performs a refresh on the selection.
        /// </summary>
        /// <param name="report">The report.</param>
        public override void Refresh(OlapReport report)
        {
            var variablesPlugin = report.PluginManager.Get<VariablesPlugin>();
            // Drops the held dimension and takes the one behind the plugin's current as-of-date
            // member, so the selection follows the report's date rather than its own.
            this.dimension = (AsOfDateVariableDimension)variablesPlugin.AsOfDateMember().Dimension;
        }

        public override string CacheKey()
        {
            string negateString = Negate ? "NOT:" : string.Empty;
            // For a dimension named AsOfDate whose first member has unique name M1, this gives
            // "AsOfDate:M1", or "AsOfDate:NOT:M1" when Negate is set.
            return dimension.Name + ":" + negateString + dimension.Members.First().UniqueName;
        }

        public override string ToString()
        {
            // Falls back to Name when Caption is null or empty.
            string caption = string.IsNullOrEmpty(dimension.Caption) ? dimension.Name : dimension.Caption;
            string negateString = Negate ? "Not " : string.Empty;
            return $"{caption}: {negateString}{dimension.Members.First().CodeValue}";
        }

        /// <summary>
        /// Returns true at the first of four checks that finds an as-of date in use: a selected
        /// AsOfDateMember, a range starting or ending at one, a related member variable whose
        /// effective member is one, or a date bucketing dimension starting at one. Otherwise it
        /// returns false, and that includes the case where no BucketingPlugin is registered.
        /// </summary>
        public static bool ShowAsOfDateSelection(IEnumerable<ISelection> reportSelections, PluginManager reportPluginManager)
        {
            // This is a lazy query, so each check below enumerates the selections again.
            var selectedMembers = reportSelections.OfType<ISelectionHasSelectedMembers>().SelectMany(x => x.SelectedMembers);
            if (selectedMembers.OfType<AsOfDateMember>().Any())
                return true;

            bool isRange(RangeMember rangeMem) => rangeMem.StartMember is AsOfDateMember || rangeMem.EndMember is AsOfDateMember;
            if (selectedMembers.OfType<RangeMember>().Any(isRange))
                return true;

            if (selectedMembers.OfType<RelatedMemberVariableMember>().Any(relatedMemVarMember => relatedMemVarMember.EffectiveMember is AsOfDateMember))
                return true;

            if (reportPluginManager.TryGet(out BucketingPlugin bucketingPlugin))
            {
                if (bucketingPlugin.Dimensions.OfType<ICommonDateBucketingDimension>().Any(d => d.StartingDate is AsOfDateMember))
                    return true;
            }

            return false;
        }
    }
}
