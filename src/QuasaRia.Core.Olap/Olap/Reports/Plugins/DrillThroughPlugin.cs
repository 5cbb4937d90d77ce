/*
 * Stores a report's drill-through definitions and moves a selected cell's context from a source
 * OLAP report into a target report. PrepareForDrillThroughToReport runs against the source report
 * and fills the event args with the members, or the fallback source selection, for each members
 * criterion, keyed per criterion. DrillThroughFromReport then reads those args. It applies every
 * criterion to the target report, clears target selections that no criterion touched, refreshes
 * variable selections, maps a Bill Of Materials part selection, and writes the selections back.
 * ResetNonPersistables moves definitions from the legacy dictionary into the current one before
 * each definition is reset.
 */
namespace QuasaRia.Core.Olap.Reports.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Core.Collections;
    using Core.Collections.Dictionaries;
    using Core.Contracts;
    using Core.Extensions;
    using Core.Olap.Elements.Dimensions;
    using Core.Olap.Elements.Dimensions.Bucketing;
    using Core.Olap.Elements.Dimensions.Variables;
    using Core.Olap.Elements.Hierarchies;
    using Core.Olap.Elements.Hierarchies.BillOfMaterials;
    using Core.Olap.Elements.Members;
    using Core.Olap.Elements.Members.Bucketing;
    using Core.Olap.Elements.Members.Calculations;
    using Core.Olap.Elements.Members.Data;
    using Core.Olap.Elements.Members.Hierarchies;
    using Core.Olap.Elements.Members.Scoped;
    using Core.Olap.Elements.Members.Variables;
    using Core.Olap.Elements.Tuples;
    using Core.Olap.Reports.Calculations;
    using Core.Olap.Reports.DrillThroughs;
    using Core.Olap.Reports.DrillThroughs.Criteria;
    using Core.Olap.Reports.EventArgs;
    using Core.Olap.Schema;
    using Core.Olap.Selections;
    using Core.Olap.Selections.Variables;
    using Core.Reports.Olap;
    using Core.Reports.Olap.Plugins;
    using Core.Reports.Plugins;
    using Core.Security.SecurityInfo;
    using Core.Serialization.Reports;
    using Core.Validation;
    using Newtonsoft.Json;

    /// <summary>
    /// Opt-in serialization means only the two fields marked JsonProperty are written, so the
    /// legacy dictionary is still read from stored reports until UpgradeDrillThroughCollection
    /// moves its contents.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughPlugin : OlapPlugin
    {
        /// <summary>
        /// The drill through collection
        /// </summary>
        [JsonProperty]
        [Obsolete("Use drillThroughs field instead.")]
        private JsonSerializableDictionary<Guid, DrillThroughToReport> drillThroughCollection;

        /// <summary>
        /// Keyed by each definition's Id, so a definition with an existing Id replaces the stored
        /// one rather than adding a second entry.
        /// </summary>
        [JsonProperty]
        private JsonSerializableDictionary<Guid, DrillThroughBase> drillThroughs = new JsonSerializableDictionary<Guid, DrillThroughBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillThroughPlugin" /> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="securityInfo">The security information.</param>
        /// <exception cref="System.ArgumentNullException">report</exception>
        public DrillThroughPlugin(OlapReport report, ISecurityInfo securityInfo)
            : base(report, securityInfo)
        {
            // Runs after the base constructor. ResetNonPersistables runs the same initialization
            // again after deserialization, because the parameterless constructor skips it.
            this.Initialize(report, securityInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillThroughPlugin"/> class.
        /// </summary>
        /// <remarks>Used for serialization.</remarks>
        public DrillThroughPlugin()
        {
        }

        /// <summary>
        /// Gets a list of the drill throughs.
        /// </summary>
        /// <value>
        /// The drill through collection.
        /// </value>
        public IEnumerable<DrillThroughBase> DrillThroughCollection
        {
            get
            {
                // Select is lazy, so Clone is called again on every enumeration of this property,
                // and callers get the Clone results rather than the stored definitions.
                return this.drillThroughs.Values.Select(d => (DrillThroughBase)d.Clone());
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has drill throughs.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has drill throughs; otherwise, <c>false</c>.
        /// </value>
        public bool HasDrillThroughs
        {
            // True as soon as the current dictionary holds one entry; entries still in the legacy
            // dictionary are not counted until they are upgraded.
            get { return this.drillThroughs.Any(); }
        }

        /// <summary>
        /// Defines a drill through relationship between reports.
        /// </summary>
        /// <param name="drillThrough">The drill through.</param>
        /// <exception cref="System.ArgumentNullException">If the argument if null.</exception>
        public void Set(DrillThroughBase drillThrough)
        {
            // A null definition is rejected before its Id is read.
            Contract.RequiresNotNull(drillThrough, "drillThrough");

            // Indexer assignment adds or overwrites, so calling Set twice with the same Id keeps
            // only the later definition.
            this.drillThroughs[drillThrough.Id] = drillThrough;
        }

        /// <summary>
        /// Defines a collection of drill through relationship between reports.
        /// </summary>
        /// <param name="drillThroughs">The collection of drill through.</param>
        public void Set(IEnumerable<DrillThroughBase> drillThroughs)
        {
            Contract.RequiresNotNull(drillThroughs, "drillThroughs");

            // Definitions are stored one by one, so a null element throws after the earlier
            // elements have already been stored.
            drillThroughs.ForEach(d => this.Set(d));
        }

        /// <summary>
        /// Remove the specified relationship between drill through reports.
        /// </summary>
        /// <param name="drillThrough">The drill through.</param>
        /// <exception cref="System.ArgumentNullException">If the argument if null.</exception>
        /// <returns>true if the drill through was found and removed otherwise false</returns>
        public bool Remove(DrillThroughBase drillThrough)
        {
            Contract.RequiresNotNull(drillThrough, "drillThrough");

            // Removal is by Id only, so any definition object with the same Id removes the stored
            // one.
            return this.Remove(drillThrough.Id);
        }

        /// <summary>
        /// Remove the specified relationship between drill through reports.
        /// </summary>
        /// <param name="drillThroughId">The drill through identifier.</param>
        /// <returns>true if the drill through was found and removed otherwise false</returns>
        public bool Remove(Guid drillThroughId)
        {
            // Returns false when no definition has this Id; nothing else changes.
            return this.drillThroughs.Remove(drillThroughId);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Clears only the current dictionary, not the legacy one.
            this.drillThroughs.Clear();
        }

        /// <summary>
        /// Prepares for drill through to report.
        /// </summary>
        /// <param name="args">The <see cref="DrillThroughEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.ArgumentNullException">args</exception>
        public void PrepareForDrillThroughToReport(DrillThroughEventArgs args)
        {
            // The args and both reports must be present, even though the source selections below
            // are read from this plugin's own report.
            Contract.RequiresNotNull(args, "args");
            Contract.RequiresNotNull(args.SourceReport, "SourceReport");
            Contract.RequiresNotNull(args.TargetReport, "TargetReport");

            // The cast requires a report-to-report drill-through; only the members criteria are
            // handled here, and other criteria types get no entry in the mapped args.
            var criteria = ((DrillThroughToReport)args.DrillThrough).Criteria.OfType<DrillThroughOnMembersCriteria>();

            // Clearing first means entries left from an earlier preparation on the same args
            // cannot leak into this drill.
            args.MappedDimensionsToMembersCriteriaEventArgs.Clear();

            // Source single-dimension selections, keyed by dimension unique name, are the fallback
            // when the clicked tuple holds no member for a criterion's source dimension.
            Dictionary<string, SingleDimensionSelection> sourceSelections = OlapReport.Selections.SelectionsInOrder()
                                                                            .OfType<SingleDimensionSelection>()
                                                                            .ToUniqueDictionary(s => s.Dimension.UniqueName);

            IEnumerable<Member> selectedMembers = args.SelectedTuple.OfType<Member>();
            var selectedMembersByDimension = new MultiValueDictionary<string, Member>();

            foreach (var member in selectedMembers)
            {
                // A rollup whose related member is the All member carries no filter, so it is left
                // out and that dimension falls back to the source selection, if any.
                var associateWithDimension = true;
                var rollupMember = member as RollupMember;
                if (rollupMember != null)
                {
                    associateWithDimension = !(rollupMember.RelatedMember is AllMember);
                }

                if (associateWithDimension)
                {
                    selectedMembersByDimension.Add(member.Dimension.UniqueName, member);
                }
            }

            // Replaces calculated, rollup, variable and bucket members in the map with members the
            // target can resolve, before the criteria read the map.
            this.GetDependentMembers(args, selectedMembersByDimension);

            foreach (DrillThroughOnMembersCriteria drillCrit in criteria)
            {
                DrillThroughOnMembersCriteriaEventArgs criteriaArgs = null;
                IEnumerable<Member> membersInSelectedTuple;
                // Tuple members take priority over the source selection for the same dimension.
                if (selectedMembersByDimension.TryGetValue(drillCrit.SourceDimensionUniqueName, out membersInSelectedTuple))
                {
                    criteriaArgs = new DrillThroughOnMembersCriteriaEventArgs(membersInSelectedTuple);
                }
                else
                {
                    SingleDimensionSelection selection;
                    // An empty selection yields no entry, so that criterion gets no mapped members
                    // from this method.
                    if (sourceSelections.TryGetValue(drillCrit.SourceDimensionUniqueName, out selection)
                        && !selection.IsEmpty)
                    {
                        criteriaArgs = new DrillThroughOnMembersCriteriaEventArgs(selection);
                    }
                }

                if (criteriaArgs != null)
                {
                    // Each criterion supplies its own key, so two criteria that share a source
                    // dimension but differ in target get separate entries.
                    var key = drillCrit.GetKeyForMappedDimensionToMembersCriteriaEventArgs();
                    args.MappedDimensionsToMembersCriteriaEventArgs[key] = criteriaArgs;
                }
            }
        }

        /// <summary>
        /// Drills to the report.
        /// </summary>
        /// <param name="args">The <see cref="DrillThroughEventArgs"/> instance containing the event data.</param>
        /// <param name="targetReport">The target report.</param>
        /// <exception cref="System.ArgumentNullException">
        /// args
        /// or
        /// targetReport
        /// </exception>
        /// <exception cref="HierarchyException">If the Bill Of Materials part selection cannot be mapped to a part member.</exception>
        public static IEnumerable<ValidationMessage> DrillThroughFromReport(DrillThroughEventArgs args, OlapReport targetReport)
        {
            // Static, so everything it uses comes from the args and the target report rather than
            // from a plugin instance.
            Contract.RequiresNotNull(args, "args");
            Contract.RequiresNotNull(targetReport, "targetReport");

            var internalMessage = new List<ValidationMessage>();
            var drill = (DrillThroughToReport)args.DrillThrough;
            // A working list of the target's selections; criterion results are appended to it and
            // the whole list is written back at the end.
            var updatedSubSets = targetReport.Selections.SelectionsInOrder().ToList();
            // Dimension-keyed view of the target's single-dimension selections. Criteria receive
            // it, and dimensions never used by a criterion are cleared through it.
            Dictionary<Dimension, SingleDimensionSelection> copyOfTargetReportSelections = updatedSubSets.OfType<SingleDimensionSelection>()
                                                                                           .ToUniqueDictionary(s => s.Dimension);

            // Only the first Bill Of Materials part selection is handled.
            var bomPartSubset = updatedSubSets.OfType<BOMPartVariableSelection>().FirstOrDefault();

            var usedTargetDims = new List<Dimension>();
            foreach (var criteria in drill.Criteria)
            {
                Dimension targetDim = targetReport.Schema.GetDimension(targetReport.CubeUniqueName, criteria.TargetDimensionUniqueName);
                if (targetDim == null)
                {
                    // A missing target dimension only produces a warning. Its dimension is never
                    // added to the used list, so any matching target selection is cleared later.
                    internalMessage.Add(ValidationMessage.Warning("Dimension '" + criteria.TargetDimensionUniqueName +
                        "' does not exist in target cube '" + targetReport.CubeUniqueName + "'."));
                    continue;
                }

                // The part dimension of the Bill Of Materials selection is left to
                // UpdateBOMSelection. Because it is not marked as used, a single-dimension
                // selection on it is cleared as well.
                if (bomPartSubset != null && (((BOMPartVariableDimension)bomPartSubset.Dimension).PartDimension == targetDim))
                {
                    continue;
                }

                usedTargetDims.Add(targetDim);

                // Each criterion builds its own result from the target report, the current
                // selections and the mapped args prepared on the source side.
                DrillThroughCriteriaResult resultValues = criteria.DrillThrough(targetReport, copyOfTargetReportSelections, targetDim, args);

                if (resultValues.SingleDimensionSelection != null)
                {
                    updatedSubSets.Add(resultValues.SingleDimensionSelection);
                }

                if (resultValues.HasValidationMessages)
                {
                    internalMessage.AddRange(resultValues.ValidationMessages);
                }
            }

            // Clearing has to come after the loop, once the full set of used dimensions is known.
            ClearUnusedSelections(copyOfTargetReportSelections, usedTargetDims);
            // Variable selections are refreshed after the other selections change and before the
            // part selection is mapped.
            RefreshVariableSelections(updatedSubSets, targetReport);
            UpdateBOMSelection(targetReport, bomPartSubset, drill.Criteria, args.MappedDimensionsToMembersCriteriaEventArgs);

            // The target report's selections are replaced by the working list, including any
            // selections appended by criteria.
            targetReport.Selections.SetSelections(updatedSubSets, false);

            // Warnings for missing dimensions come first, followed by messages from the criteria
            // in criterion order.
            return internalMessage;
        }

        /// <summary>
        /// Resets the non persistables.
        /// </summary>
        /// <param name="args">The <see cref="ResetNonPersistablesEventArgs"/> instance containing the event data.</param>
        /// <returns>true; always</returns>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Order matters here: legacy entries are merged before the loop, so migrated
            // definitions are also reset against the new report.
            base.ResetNonPersistables(args);

            this.UpgradeDrillThroughCollection();

            this.Initialize((OlapReport)args.Report, args.SecurityInfo);

            foreach (var drill in this.drillThroughs.Values)
            {
                drill.ResetNonPersistables(args);
            }

            // Always returns true; failures surface only as exceptions from the calls above.
            return true;
        }

        private static void RefreshVariableSelections(IEnumerable<ISelection> selections, OlapReport report)
        {
            // Each variable selection in the list is refreshed against the target report.
            foreach (VariableSelection variable in selections.OfType<VariableSelection>())
            {
                variable.Refresh(report);
            }
        }

        private static void UpdateBOMSelection(
            OlapReport report,
            BOMPartVariableSelection bomPartSelection,
            IEnumerable<DrillThroughCriteria> criteria,
            Dictionary<string, DrillThroughOnMembersCriteriaEventArgs> mappedDimsToMembers)
        {
            // Without a Bill Of Materials part selection the method does nothing.
            if (bomPartSelection != null)
            {
                BOMPartVariableDimension variableDimension = (BOMPartVariableDimension)bomPartSelection.Dimension;

                foreach (DrillThroughOnMembersCriteria crit in criteria.OfType<DrillThroughOnMembersCriteria>())
                {
                    // Only members criteria whose target is the part dimension of the variable
                    // dimension are handled.
                    if (crit.TargetDimensionUniqueName == variableDimension.PartDimension.UniqueName)
                    {
                        bomPartSelection.Refresh(report);

                        // Builds the lookup key as source name, a colon, then target name. For
                        // example, source "[A]" and target "[B]" give "[A]:[B]".
                        var key = crit.SourceDimensionUniqueName + ":" + crit.TargetDimensionUniqueName;
                        mappedDimsToMembers.TryGetValue(key, out DrillThroughOnMembersCriteriaEventArgs selectionEvent);
                        // Only the first selected member is used, and only when it is a
                        // DimensionMember; a missing entry also leaves this null.
                        var dimMember = selectionEvent?.SelectedMembers.FirstOrDefault() as DimensionMember;
                        if (dimMember != null)
                        {
                            // Sets the part member, pushes the updated variable into the
                            // selection, raises its change notification, and then updates the
                            // active hierarchy's import arguments for the part dimension.
                            variableDimension.VariableMember.PartMember = dimMember;
                            bomPartSelection.UpdateVariableValues(new[] { variableDimension.VariableMember });
                            bomPartSelection.OnSelectionValueChanged(report);

                            var importArguments = (report.PluginManager.Get<HierarchiesPlugin>().ActiveHierarchy() as BillOfMaterialsHierarchy)
                                                                          .ImportArguments;

                            importArguments.UpdateParameters(report, variableDimension.PartDimension);
                        }
                        else
                        {
                            // Thrown when no entry was found for the key, or when its first member
                            // is not a DimensionMember; the part selection has already been
                            // refreshed by then.
                            throw new HierarchyException("Unable to map an attribute to a Part dimension Bill Of Material control.");
                        }
                    }
                }
            }
        }

        private static void ClearUnusedSelections(Dictionary<Dimension, SingleDimensionSelection> selections, List<Dimension> targetDimensionsInUse)
        {
            // Every selection whose dimension is not in the used list is cleared. For example,
            // selections on A, B and C with only B used leaves A and C cleared.
            selections.Keys.Except(targetDimensionsInUse).ForEach(s => selections[s].Clear());
        }

        private void GetDependentMembers(DrillThroughEventArgs args, MultiValueDictionary<string, Member> membersToPassToTargetReport)
        {
            // Collects members the target can resolve, grouped by each member's own dimension. At
            // the end these replace the entries in the name-keyed map.
            var dependentMembersByDimension = new MultiValueDictionary<Dimension, Member>();
            UniqueList<CalculatedMember> targetCalculatedMembers = new UniqueList<CalculatedMember>();
            Dictionary<string, VariableDimension> targetVariableDimensions = new Dictionary<string, VariableDimension>(StringComparer.InvariantCultureIgnoreCase);

            // Target calculated members and variables are matched only when both reports use the
            // same cube; otherwise every calculated member goes through dependency analysis and
            // every related-member variable passes its effective member.
            if (args.IsSourceAndTargetTheSameCube)
            {
                CalculationPlugin calcPlugin = args.TargetReport.PluginManager.GetIfExists<CalculationPlugin>();
                if (calcPlugin != null)
                {
                    targetCalculatedMembers = calcPlugin.CalculatedMembers;
                }

                VariablesPlugin varPlugin = args.TargetReport.PluginManager.GetIfExists<VariablesPlugin>();
                if (varPlugin != null)
                {
                    foreach (VariableDimension varDim in varPlugin.AllVariables())
                    {
                        // The variable lookup ignores case in unique names, and a later variable
                        // with the same name overwrites an earlier one.
                        targetVariableDimensions[varDim.UniqueName] = varDim;
                    }
                }
            }

            // The key list is copied before the loop, so the set of dimensions processed is fixed.
            foreach (var dimName in membersToPassToTargetReport.Keys.ToList())
            {
                var allMembersInDim = new List<Member>();
                allMembersInDim.AddRange(membersToPassToTargetReport[dimName]);
                var calculatedMembersInDim = allMembersInDim.OfType<CalculatedMember>();
                var rollupMembersInDim = allMembersInDim.OfType<RollupMember>();
                var variableMembersInDim = allMembersInDim.OfType<IVariableMember>();
                var bucketingMembersInDim = allMembersInDim.OfType<BucketMember>();

                // Plain members are everything not calculated, rollup, variable or bucket; the
                // UniqueList wrapper collapses duplicates before they are added.
                new UniqueList<Member>(allMembersInDim.Except(calculatedMembersInDim)
                               .Except(rollupMembersInDim)
                               .Except(variableMembersInDim.Cast<Member>())
                               .Except(bucketingMembersInDim))
                               .ForEach(m => dependentMembersByDimension.Add(m.Dimension, m));

                this.AddBucketMembers(dependentMembersByDimension, dimName, bucketingMembersInDim);

                // A rollup is passed to the target as its related member.
                rollupMembersInDim.ForEach(r => dependentMembersByDimension.Add(r.Dimension, r.RelatedMember));

                foreach (IVariableMember variableMember in variableMembersInDim)
                {
                    // Only variable members outside a VariableDimension are resolved, and among
                    // those only related-member variables; other variable members add nothing.
                    if (!(variableMember.Dimension is VariableDimension))
                    {
                        bool variableNotUpdated = true;
                        RelatedMemberVariableMember rm = variableMember as RelatedMemberVariableMember;
                        if (rm != null)
                        {
                            // When the target has an equal variable member, that member is updated
                            // and pushed into the target report instead of passing a member.
                            if (targetVariableDimensions.TryGetValue(rm.UniqueName, out VariableDimension targetDim))
                            {
                                var toUpdate = targetDim.Members.OfType<RelatedMemberVariableMember>().FirstOrDefault(m => m.Equals(rm));
                                if (toUpdate != null)
                                {
                                    toUpdate.RelatedMember = rm.RelatedMember;
                                    toUpdate.EffectiveMember = rm.EffectiveMember;
                                    args.TargetReport.UpdateVariables(new[] { toUpdate });
                                    variableNotUpdated = false;
                                }
                            }
                            if (variableNotUpdated)
                            {
                                // With no matching target variable, the effective member is
                                // passed, so the target gets a concrete member.
                                dependentMembersByDimension.Add(rm.Dimension, rm.EffectiveMember);
                            }
                        }
                    }
                }

                var checkCalcs = new List<CalculatedMember>();
                foreach (CalculatedMember calc in calculatedMembersInDim)
                {
                    var found = targetCalculatedMembers.FirstOrDefault(c => c == calc);

                    // A calculated member is reused only if the target holds an equal one with the
                    // same expression and the user owns it. Its dependent members and the target's
                    // copy are then passed.
                    if (found != null && calc.ToExpression() == found.ToExpression() && calc.Owner == CalculationOwner.User)
                    {
                        calc.DependentOn.ElementsOfType<Member>().ForEach(m => dependentMembersByDimension.Add(m.Dimension, m));
                        dependentMembersByDimension.Add(found.Dimension, found);
                    }
                    else
                    {
                        checkCalcs.Add(calc);
                    }
                }

                // Dependency analysis runs against the source report's schema, selections and cube
                // for calculated members that could not be reused.
                var deps = new CalculationDependencies(
                                                        this.OlapReport.Schema,
                                                        this.OlapReport.Selections.SelectionsInOrder(),
                                                        this.OlapReport.CubeUniqueName,
                                                        false);

                deps.DetermineDependencies(checkCalcs, new List<CalculatedDimension>());

                // The members that the unmatched calculations depend on are passed in place of the
                // calculations themselves.
                foreach (Dimension dim in deps.RequiredDimensions)
                {
                    foreach (Member member in deps.DependentMembers(dim))
                    {
                        dependentMembersByDimension.Add(member.Dimension, member);
                    }
                }
            }

            // Only dimensions that received resolved members are replaced. A dimension whose
            // members all resolved to nothing keeps its original entry.
            foreach (var dim in dependentMembersByDimension.Keys)
            {
                membersToPassToTargetReport.Remove(dim.UniqueName);
                membersToPassToTargetReport[dim.UniqueName] = dependentMembersByDimension[dim];
            }
        }

        private void AddBucketMembers(MultiValueDictionary<Dimension, Member> dependentMembersByDimension, string dimension, IEnumerable<BucketMember> bucketingMembers)
        {
            // With no bucket members, nothing is added.
            if (bucketingMembers.Any())
            {
                // The bucketing dimension is looked up on this plugin's report by the same unique
                // name as the map key.
                var bucketDim = this.Report.PluginManager.GetIfExists<BucketingPlugin>()
                                                    ?.Dimensions.FirstOrDefault(d => d.UniqueName == dimension);

                if (bucketDim == null)
                {
                    // Without a matching bucketing dimension, bucket members pass through
                    // unchanged.
                    bucketingMembers.ForEach(m => dependentMembersByDimension.Add(m.Dimension, m));
                    return;
                }

                foreach (var bucketMember in bucketingMembers)
                {
                    // Each bucket member is replaced by the plugin dimension's member with the
                    // same unique name, if one exists, or kept as is.
                    var targetMember = (Member)bucketDim.Members.FirstOrDefault(m => m.UniqueName == bucketMember.UniqueName);
                    if (targetMember == null)
                    {
                        dependentMembersByDimension.Add(bucketMember.Dimension, bucketMember);
                    }
                    else
                    {
                        dependentMembersByDimension.Add(targetMember.Dimension, targetMember);
                    }
                }
            }
        }

        private IEnumerable<Member> GetMembersForSelection(
            DrillThroughEventArgs args,
            Dictionary<Dimension, SingleDimensionSelection> selections,
            Dimension dimension,
            SingleDimensionSelection selection)
        {
            IEnumerable<Member> members = Enumerable.Empty<Member>();

            if (selection != null && !selection.IsEmpty)
            {
                var getMembersFromSelection = true;
                if (selection.Negate)
                {
                    var selectionsForSchema = new GetMembersArgs(this.OlapReport.CubeUniqueName, dimension, selections.Values);

                    members = this.OlapReport.Schema.GetMembers(selectionsForSchema);
                    getMembersFromSelection = false;
                }

                // Dimension Scoped members are not portable.
                if (selection.SelectedMembers.OfType<ScopedMember>().Any() && !args.IsSourceAndTargetTheSameCube)
                {
                    var selectionsForSchema = new GetMembersArgs(this.OlapReport.CubeUniqueName, dimension, selections.Values);

                    members = this.OlapReport.Schema.GetMembers(selectionsForSchema);
                    getMembersFromSelection = false;
                }

                if (getMembersFromSelection)
                {
                    members = selection.SelectedMembers.Select(s => (Member)s.Clone());
                }
            }

            return members;
        }

        /// <summary>
        /// Upgrades the drill through collection(s).
        /// </summary>
        private void UpgradeDrillThroughCollection()
        {
            // After a first upgrade the legacy field is null, so later calls do nothing.
            if (this.drillThroughCollection != null)
            {
                foreach (KeyValuePair<Guid, DrillThroughToReport> kvp in this.drillThroughCollection)
                {
                    // Legacy entries overwrite current entries with the same key.
                    this.drillThroughs[kvp.Key] = kvp.Value;
                }

                this.drillThroughCollection = null;
            }
        }
    }
}
