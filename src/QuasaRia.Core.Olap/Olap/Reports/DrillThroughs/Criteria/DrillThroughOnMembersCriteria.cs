/*
 * Carries members chosen on a dimension of the source report into a selection on a dimension of
 * the report being drilled to. DrillThrough first makes sure the target dimension has a selection,
 * creating a default one and adding it to the shared selections dictionary if needed. It then
 * clears that selection and fills it from the event-args entry stored under the "source:target"
 * key. That entry either supplies a whole selection to copy or a list of members, which
 * SetSingleDimensionSelectionFromSelectedMembers rebuilds one by one for the target dimension.
 * Date buckets, ranges and variables are resolved through helpers that consult the source or
 * target report's variables plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Data;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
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
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria
{
    /// <summary>
    /// With opt-in serialization only members marked JsonProperty are written, so
    /// SourceDimensionUniqueName is the only persisted member this class declares.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughOnMembersCriteria : DrillThroughCriteria
    {
        #region Json Properties

        /// <summary>
        /// Unique name of the dimension in the source report whose members are passed on. It forms
        /// the first half of the lookup key and is used to find the source bucketing dimension when
        /// a date bucket carries no dates. Validate reports an error when it is blank.
        /// </summary>
        [JsonProperty]
        public string SourceDimensionUniqueName { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// The selections dictionary belongs to the caller and is changed here: a default selection
        /// created for the target dimension is added to it. The returned result carries that new
        /// selection, or null when an existing one was reused.
        /// </summary>
        internal override DrillThroughCriteriaResult DrillThrough(OlapReport targetReport,
            Dictionary<Dimension, SingleDimensionSelection> selections,
            Dimension targetDimension,
            DrillThroughEventArgs args)
        {
            var logger = IoC.IocContainer.Instance.Get<IOldLogger>();
            var result = new DrillThroughCriteriaResult();
            // No selection exists yet for the target dimension, so one is built from the target
            // report's defaults. Validation on change and the mandatory flag are switched off on
            // it before it is filled.
            if (!HasTargetSelection(targetDimension, selections))
            {
                var defaultSelection = targetReport.Selections.DefaultSelection(targetDimension);
                defaultSelection.ValidateOnChange = false;
                defaultSelection.Mandatory = false;
                // The 'as' cast gives null when the default is not a SingleDimensionSelection. In
                // that case nothing is added to the dictionary, and the check below logs and
                // returns.
                result.SingleDimensionSelection = defaultSelection as SingleDimensionSelection;
                if (result.SingleDimensionSelection != null)
                {
                    // Multiple mode lets the selection hold every passed member rather than only
                    // one.
                    result.SingleDimensionSelection.SelectionMode = SelectionMode.Multiple;
                    selections.Add(targetDimension, result.SingleDimensionSelection);
                }
            }

            // Checked again because creating the default can fail. The early return gives a result
            // with no selection and leaves the target untouched.
            if (!HasTargetSelection(targetDimension, selections))
            {
                logger.Debug<DrillThroughOnMembersCriteria>("Drill Through on Members Criteria: Drilling from '" + SourceDimensionUniqueName + "' to '" + TargetDimensionUniqueName + "' however the dimension selector couldn't be created in the target report.");
                return result;
            }

            var targetSelection = SelectionForDimension(targetDimension, selections);
            // Clearing first means the passed members replace any earlier selection instead of
            // being merged into it.
            targetSelection.Clear();
            DrillThroughOnMembersCriteriaEventArgs drillThroughOnMembersCriteriaEventArgs;
            // For a source named "[Region]" and a target named "[Country]", the key is
            // "[Region]:[Country]".
            var key = GetKeyForMappedDimensionToMembersCriteriaEventArgs();
            if (args.MappedDimensionsToMembersCriteriaEventArgs.TryGetValue(key, out drillThroughOnMembersCriteriaEventArgs))
            {
                // DrillOnSelection copies the source selection wholesale, skipping the per-member
                // translation below.
                if (drillThroughOnMembersCriteriaEventArgs.DrillOnSelection)
                {
                    targetSelection.CopyValues(drillThroughOnMembersCriteriaEventArgs.Selection);
                }
                else
                {
                    SetSingleDimensionSelectionFromSelectedMembers(targetReport, targetDimension, args, result, targetSelection, drillThroughOnMembersCriteriaEventArgs);
                }
            }
            else
            {
                // With no entry under the key, the target selection stays cleared, so the target
                // dimension is left with an empty selection.
                logger.Debug<DrillThroughOnMembersCriteria>("Drill Through on Members Criteria: Drilling from '" + SourceDimensionUniqueName + "' to '" + TargetDimensionUniqueName + "' however there are no values to pass.");
            }

            return result;
        }

        /// <summary>
        /// Always returns true without touching any state.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }

        /// <summary>
        /// Adds to the base messages one error when the source dimension name is null, empty or
        /// whitespace.
        /// </summary>
        public override IEnumerable<ValidationMessage> Validate(string drillThroughCaption)
        {
            var messages = base.Validate(drillThroughCaption).ToList();
            if(string.IsNullOrWhiteSpace(SourceDimensionUniqueName))
            {
                messages.Add(ValidationMessage.Error("The Drill Through '" + drillThroughCaption + "' has criteria that is missing the source dimension."));
            }
            return messages;
        }

        #endregion

        /// <summary>
        /// Joins the source and target unique names with a colon. An entry in
        /// MappedDimensionsToMembersCriteriaEventArgs is found by DrillThrough only if it is stored
        /// under exactly this string.
        /// </summary>
        public string GetKeyForMappedDimensionToMembersCriteriaEventArgs()
        {
            return SourceDimensionUniqueName + ":" + TargetDimensionUniqueName;
        }

        #region Private Methods

        /// <summary>
        /// The type checks run in order, and the first match wins. RangeMember and WildCardMember
        /// are therefore handled before the ScopedMember test that throws. Every branch except the
        /// warnings adds its member with an exact comparison.
        /// </summary>
        private void SetSingleDimensionSelectionFromSelectedMembers(OlapReport targetReport, Dimension targetDimension, DrillThroughEventArgs args, DrillThroughCriteriaResult result, SingleDimensionSelection targetSelection,
            DrillThroughOnMembersCriteriaEventArgs drillThroughOnMembersCriteriaEventArgs)
        {
            foreach (var selectedMember in drillThroughOnMembersCriteriaEventArgs.SelectedMembers)
            {
                if (selectedMember is RangeMember)
                {
                    var rangeMember = (RangeMember)selectedMember;
                    // Each bound goes through CreateRangeBoundaryMember, so a variable bound stays
                    // a variable and any other bound is rebuilt on the target dimension.
                    var startMember = CreateRangeBoundaryMember(rangeMember.StartMember, targetDimension, args);
                    var endMember = CreateRangeBoundaryMember(rangeMember.EndMember, targetDimension, args);
                    var newMember = new RangeMember(startMember, endMember);
                    targetSelection.Add(newMember, RelatedMemberVariableComparison.Exact);
                }
                else if (selectedMember is WildCardMember)
                {
                    // The wildcard is rebuilt on the target dimension from the source member's
                    // code value.
                    var newMember = MemberUtils.CreateWildCardMember(targetDimension, selectedMember.CodeValue);
                    targetSelection.Add(newMember, RelatedMemberVariableComparison.Exact);
                }
                else if (selectedMember is ScopedMember)
                {
                    // Any other scoped member type throws and aborts the whole drill through.
                    throw new NotImplementedException("Unknown Type: " + selectedMember.GetType());
                }
                else if (selectedMember is NullMember)
                {
                    // Null and empty-string members are swapped for the target dimension's own
                    // instances obtained through Get.
                    targetSelection.Add(NullMember.Get(targetDimension), RelatedMemberVariableComparison.Exact);
                }
                else if (selectedMember is EmptyStringMember)
                {
                    targetSelection.Add(EmptyStringMember.Get(targetDimension), RelatedMemberVariableComparison.Exact);
                }
                else if (selectedMember is TodayMember)
                {
                    // Today is only passed to DateTime dimensions. Otherwise a warning is added to
                    // the result and the member is dropped.
                    if (targetDimension.DataSourceDataType == typeof(DateTime))
                    {
                        //Simply pass in today, don't pass an effective date
                        targetSelection.Add(DateVariableMember.Get<TodayMember>(targetDimension), RelatedMemberVariableComparison.Exact);
                    }
                    else
                    {
                        result.AddValidationMessage("The Today member was attempted to be passed to " + targetDimension.Name + " however it is not a date dimension.  The value will be ignored.", ValidationLevel.Warning);
                    }
                }
                else if (selectedMember is AsOfDateMember)
                {
                    if (targetDimension.DataSourceDataType == typeof(DateTime))
                    {
                        // The as-of date value comes from the source report's variables plugin,
                        // not from the selected member itself.
                        var originalAsOfDate = args.SourceReport.PluginManager.Get<VariablesPlugin>().AsOfDateMember().AsOfDate;
                        var newMember = DateVariableMember.Get<AsOfDateMember>(targetDimension);
                        newMember.Value = originalAsOfDate;
                        targetSelection.Add(newMember, RelatedMemberVariableComparison.Exact);

                        //Need to hack in the logic to make sure the target report has the correct as of date set
                        //It needs to be before the data source plugin queries for data
                        var targetVariablesPlugin = targetReport.PluginManager.Get<VariablesPlugin>();
                        // A fresh variable dimension is initialized before its date is set, then
                        // handed to the target plugin so the target report uses the source's as-of
                        // date.
                        var dim = new AsOfDateVariableDimension();
                        dim.Initialize();
                        dim.UpdateAsOfDate(originalAsOfDate);
                        targetVariablesPlugin.UpdateAsOfDate(dim);
                    }
                    else
                    {
                        result.AddValidationMessage("The As Of Date member was attempted to be passed to " + targetDimension.Name + " however it is not a date dimension.  The value will be ignored.", ValidationLevel.Warning);
                    }
                }
                else if (selectedMember is CalculatedMember)
                {
                    // Calculated members are added as the same instance, not rebuilt on the target
                    // dimension.
                    targetSelection.Add(selectedMember, RelatedMemberVariableComparison.Exact);
                }
                else if (selectedMember is RelatedMemberVariableMember)
                {
                    // The variable is resolved against the target report, falling back to the
                    // member's effective value.
                    targetSelection.Add(GetVariableMemberValue(selectedMember, targetDimension, args), RelatedMemberVariableComparison.Exact);
                }
                else if (selectedMember is DateBucketMember)
                {
                    DrillOnDateBucketMember(targetDimension, targetSelection, selectedMember, args);
                }
                else if (selectedMember is AgingDateBucketMember)
                {
                    DrillOnAgingDateBucketMember(targetDimension, targetSelection, selectedMember, args);
                }
                else
                {
                    // Fallback for all other members: a non-database member is created on the
                    // target dimension, passing the source code value for both arguments.
                    var newMember = targetDimension.CreateNonDatabaseMember(selectedMember.CodeValue, selectedMember.CodeValue);
                    targetSelection.Add(newMember, RelatedMemberVariableComparison.Exact);
                }
            }
        }

        /// <summary>
        /// If the target is itself a date-bucketing dimension, the bucket with the same code is
        /// selected. If it holds DateTime data, the bucket becomes a date range. For any other
        /// dimension, nothing is added and no warning is given.
        /// </summary>
        private void DrillOnDateBucketMember(Dimension targetDimension, SingleDimensionSelection targetSelection, Member sourceMember, DrillThroughEventArgs args)
        {
            var dateBucketMember = sourceMember as DateBucketMember;
            if (targetDimension is DateBucketingDimension)
            {
                PassBucketingMember(targetDimension, targetSelection, dateBucketMember);
            }
            else if (targetDimension.DataSourceDataType == typeof(DateTime))
            {
                DateBucketMember sourceReportMember;
                // Both effective dates equal to default(DateTime) means the member carries no
                // range, so the source report's own bucket with the same code supplies it. If that
                // lookup fails, the range passed runs from DateTime.MinValue to DateTime.MinValue.
                if (dateBucketMember.EffectiveFrom == default(DateTime)
                    && dateBucketMember.EffectiveTo == default(DateTime)
                    && TryGetDateBucketMemberFromSourceReport(args, dateBucketMember.CodeValue, out sourceReportMember))
                {
                    dateBucketMember = sourceReportMember;
                }
                PassDateRange(targetDimension, targetSelection, dateBucketMember.EffectiveFrom, dateBucketMember.EffectiveTo);
            }
        }

        /// <summary>
        /// Same steps as DrillOnDateBucketMember, but for aging buckets and aging-bucketing target
        /// dimensions.
        /// </summary>
        private void DrillOnAgingDateBucketMember(Dimension dimension, SingleDimensionSelection targetSelection, Member sourceMember, DrillThroughEventArgs args)
        {
            var agingDateBucketMember = sourceMember as AgingDateBucketMember;
            if (dimension is AgingDateBucketingDimension)
            {
                PassBucketingMember(dimension, targetSelection, agingDateBucketMember);
            }
            else if (dimension.DataSourceDataType == typeof(DateTime))
            {
                AgingDateBucketMember sourceReportMember;
                if (agingDateBucketMember.EffectiveFrom == default(DateTime)
                    && agingDateBucketMember.EffectiveTo == default(DateTime)
                    && TryGetAgingDateBucketMemberFromSourceReport(args, agingDateBucketMember.CodeValue, out sourceReportMember))
                {
                    agingDateBucketMember = sourceReportMember;
                }
                PassDateRange(dimension, targetSelection, agingDateBucketMember.EffectiveFrom, agingDateBucketMember.EffectiveTo);
            }
        }

        private bool TryGetDateBucketMemberFromSourceReport(DrillThroughEventArgs args, Variant codeValue, out DateBucketMember dateBucketMemberFromSourceReport)
        {
            dateBucketMemberFromSourceReport = null;
            // SingleOrDefault throws when more than one available dimension has the name. The 'as'
            // gives null when the dimension is not date-bucketing, making the method return false.
            var dateDimension = args.SourceReport.AvailableDimensions().SingleOrDefault(x => x.UniqueName == SourceDimensionUniqueName) as DateBucketingDimension;
            if (dateDimension != null)
            {
                // Cast throws if a bucket with a matching code is not a DateBucketMember, and
                // SingleOrDefault throws if several buckets share the code.
                dateBucketMemberFromSourceReport = dateDimension.BucketMembers.Where(x => x.CodeValue == codeValue).Cast<DateBucketMember>().SingleOrDefault();
            }
            return dateBucketMemberFromSourceReport != null;
        }

        private bool TryGetAgingDateBucketMemberFromSourceReport(DrillThroughEventArgs args, Variant codeValue, out AgingDateBucketMember dateBucketMemberFromSourceReport)
        {
            dateBucketMemberFromSourceReport = null;
            var dateDimension = args.SourceReport.AvailableDimensions().SingleOrDefault(x => x.UniqueName == SourceDimensionUniqueName) as AgingDateBucketingDimension;
            if (dateDimension != null)
            {
                // Same lookup for aging buckets; Cast and SingleOrDefault throw under the same
                // conditions.
                dateBucketMemberFromSourceReport = dateDimension.BucketMembers.Where(x => x.CodeValue == codeValue).Cast<AgingDateBucketMember>().SingleOrDefault();
            }
            return dateBucketMemberFromSourceReport != null;
        }

        private void PassBucketingMember(Dimension targetDimension, SingleDimensionSelection targetSelection, BucketMember dateBucketMember)
        {
            // The first bucket with an equal code is chosen. When none matches, the selection is
            // left unchanged without a warning.
            var member = ((BucketingDimension)targetDimension).BucketMembers.FirstOrDefault(m => m.CodeValue == dateBucketMember.CodeValue);
            if (member != null)
            {
                targetSelection.Add(member, RelatedMemberVariableComparison.Exact);
            }
        }

        private void PassDateRange(Dimension targetDimension, SingleDimensionSelection targetSelection, DateTime startRange, DateTime endRange)
        {
            Variant startValue;
            Variant endValue;
            // For Date-typed dimensions the time part is dropped, so a bound at 14:30 becomes
            // midnight of the same day. Other dimensions keep the full DateTime.
            if (targetDimension.VariantType == VariantType.Date)
            {
                startValue = new Variant(startRange.Date);
                endValue = new Variant(endRange.Date);
            }
            else
            {
                startValue = new Variant(startRange);
                endValue = new Variant(endRange);
            }

            // Both bounds are non-database members on the target dimension, joined into one range
            // member.
            var rangeStart = targetDimension.CreateNonDatabaseMember(startValue, startValue);
            var rangeEnd = targetDimension.CreateNonDatabaseMember(endValue, endValue);
            var rangeMember = new RangeMember(rangeStart, rangeEnd);
            targetSelection.Add(rangeMember, RelatedMemberVariableComparison.Exact);
        }

        /// <summary>
        /// Non-variable members are returned unchanged. For a variable, a value found in the target
        /// report's variables plugin is returned after the target report's variables are updated
        /// with the variable member. When there is no plugin or no value, the variable's effective
        /// member is used.
        /// </summary>
        private Member GetVariableMemberValue(Member sourceMember, Dimension dimension, DrillThroughEventArgs args)
        {
            Member retVal = sourceMember;
            var variableMember = sourceMember as RelatedMemberVariableMember;
            if (variableMember != null)
            {
                var variablesPlugin = args.TargetReport.PluginManager.GetIfExists<VariablesPlugin>();
                var variableValue = variablesPlugin?.GetVariableMember(dimension, variableMember.Name);
                if (variableValue == null)
                {
                    retVal = variableMember.EffectiveMember;
                }
                else
                {
                    args.TargetReport.UpdateVariables(new[] { variableMember });
                    retVal = variableValue;
                }
            }
            return retVal;
        }

        private Member CreateRangeBoundaryMember(Member sourceMember, Dimension dimension, DrillThroughEventArgs args)
        {
            // Per the check below, a bound is kept as a variable only if the resolved member is
            // still a RelatedMemberVariableMember.
            var boundaryMember = GetVariableMemberValue(sourceMember, dimension, args);
            // A result that is still a variable is kept as a variable. Anything else is rebuilt on
            // the target dimension from the resolved member's code value.
            if (boundaryMember as RelatedMemberVariableMember == null)
            {
                //If it wasn't a variable, it must be something else like Today or As Of Date
                var newCodeValue = boundaryMember.CodeValue;
                boundaryMember = dimension.CreateNonDatabaseMember(newCodeValue, newCodeValue);
            }
            // Either the kept variable or a new member on the target dimension built from the
            // resolved code value.
            return boundaryMember;
        }

        #endregion
    }
}
