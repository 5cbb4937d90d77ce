/*
 * Builds and maintains the column definitions of a report's across axis. For each axis dimension
 * it fetches members from the schema, narrows them by that dimension's selection, cross-joins them
 * into tuples filtered by the allowed-columns compound selection, and turns each tuple into a
 * ColumnDefinition that inherits the hidden state and sort order of an earlier column with the
 * same tuple. Selection changes, variable updates, dimension updates and Update all lead to
 * RegenerateColumnDefinitions, which rebuilds the whole collection from the axis state; several of
 * these paths first decide whether a rebuild is needed and otherwise patch the existing columns in
 * place. Subtotal columns holding ColumnRollupMember elements are stripped and re-added after
 * generation whenever the subtotal hierarchy has across totals. variableClashDimensionUniqueNames
 * is refilled during each generation and read later when a variable selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Olap.Axes
{
    /// <summary>
    /// Opt-in serialization means only the four fields marked JsonProperty are persisted; the
    /// properties below are computed from them or from the base axis.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AcrossAxis : Axis
    {
        /// <summary>
        /// Upper bound on generated columns, subtotal columns included; 2001 columns throw
        /// TooManyColumnsException unless the caller passes continueOnTooManyColumns, while exactly
        /// 2000 pass.
        /// </summary>
        public const int MaxColumnCount = 2000;

        /// <summary>
        /// Filter applied to every cross-joined tuple during generation; it starts empty and Clear
        /// resets it to empty.
        /// </summary>
        [JsonProperty]
        private CompoundSelection allowableColumns = new CompoundSelection();

        /// <summary>
        /// Axis dimensions that may get an extra NullMember column, added only when that
        /// dimension's selection also contains the null member.
        /// </summary>
        [JsonProperty]
        private List<Dimension> dimensionsAllowingNullColumns = new List<Dimension>();

        /// <summary>
        /// Guards the one-time replacement of RollupMember columns in ResetNonPersistables; being
        /// serialized, it stays true once the replacement has run.
        /// </summary>
        [JsonProperty]
        private bool columnSubtotalsUpgradedToColumnRollupMembers;

        /// <summary>
        /// Unique names of dimensions where a selected related-variable member's effective member
        /// is also selected exactly; rebuilt on each generation and null until the first one, hence
        /// the null-conditional read later.
        /// </summary>
        [JsonProperty]
        private List<string> variableClashDimensionUniqueNames;

        public AcrossAxis() { }

        public AcrossAxis(OlapReport report)
            : base(report)
        { }

        public CompoundSelection AllowedColumns
        {
            // Returns a clone so callers can edit the result without changing the filter the axis
            // regenerates from; the setter rejects null.
            get => (CompoundSelection)allowableColumns.Clone();
            private set
            {
                Contract.RequiresNotNull(value, nameof(value));
                allowableColumns = value;
            }
        }

        public IEnumerable<Dimension> DimensionsAllowingNullColumns
        {
            // The getter exposes the live list, while the setter copies the input so later changes
            // to the caller's sequence do not reach the axis; setting it does not regenerate
            // columns.
            get => dimensionsAllowingNullColumns;
            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                dimensionsAllowingNullColumns = new List<Dimension>(value);
            }
        }

        /// <summary>
        /// Takes the axis state as arguments, so callers can build columns for any combination of
        /// dimensions and filters; the result is not stored on the axis, though the run does refill
        /// variableClashDimensionUniqueNames.
        /// </summary>
        public ColumnDefinitionCollection GenerateColumnDefinitions(
            IEnumerable<Dimension> dimensionsInAxis,
            IEnumerable<Dimension> dimensionsAllowingNullColumns,
            IEnumerable<ColumnDefinition> existingDefinitions,
            CompoundSelection allowableColumnsCompoundSelection,
            bool continueOnTooManyColumns = false,
            CancellationToken cancellationToken = default
        )
        {
            try
            {
                ColumnDefinitionCollection colDefinitions = GenerateColumnDefinitionsInternal(
                    dimensionsInAxis,
                    dimensionsAllowingNullColumns,
                    existingDefinitions,
                    allowableColumnsCompoundSelection,
                    cancellationToken
                );
                // The limit is checked only after full generation, so an oversized result is built
                // completely before it is rejected.
                if (!continueOnTooManyColumns && colDefinitions.Count > MaxColumnCount)
                {
                    throw new TooManyColumnsException(colDefinitions.Count, MaxColumnCount);
                }
                return colDefinitions;
            }
            catch (OperationCanceledException)
            {
                // Cancellation anywhere inside generation yields an empty collection instead of an
                // exception; a caller that assigns the result then holds no columns.
                return new ColumnDefinitionCollection();
            }
        }

        public override void OnSelectionChanged(
            object sender,
            SelectionChangedEventArgs eventArgs
        )
        {
            // Regeneration discards and rebuilds every column, so it is skipped when the changed
            // selection cannot affect this axis.
            if (ShouldRegenerateColumnDefinitions(eventArgs))
            {
                RegenerateColumnDefinitions();
            }
        }

        public void Update(
            IEnumerable<Dimension> acrossDimensions,
            IEnumerable<Dimension> dimensionsAllowingNullColumns,
            CompoundSelection allowableColumns
        )
        {
            // Clear resets the base axis together with the null-column dimensions and the allowed
            // columns before the new values are applied.
            Clear();
            Dimensions.AddRange(acrossDimensions);
            this.dimensionsAllowingNullColumns = new List<Dimension>(
                dimensionsAllowingNullColumns
            );
            // The passed selection is stored directly, without the null check that the
            // AllowedColumns setter performs.
            this.allowableColumns = allowableColumns;

            RegenerateColumnDefinitions();
        }

        /// <summary>
        /// Returns true only when a full rebuild happened; otherwise the new variable values are
        /// pushed into the existing column definitions.
        /// </summary>
        public bool UpdateVariables(
            IEnumerable<IVariableMember> variables,
            IEnumerable<Dimension> dimensionsRequiringRefresh
        )
        {
            bool updateComplete = false;

            // The result tells whether any variable value inside the allowed-columns selection
            // changed.
            bool variablesUpdated = allowableColumns.UpdateVariableValues(variables);
            if (variablesUpdated && !dimensionsRequiringRefresh.Any())
            {
                // With no dimension needing a refresh, a changed variable forces a rebuild only
                // when it is a range bound or sits in a negated part of the allowed columns,
                // because only then can the set of columns change.
                variablesUpdated = CheckAllowableColumnsVariableRegenerateRecursive(
                    allowableColumns,
                    false,
                    variables
                );
            }

            // Example: dimensionsRequiringRefresh is empty and the recursive check returns false,
            // so the else branch patches variables in place and the method returns false.
            if (dimensionsRequiringRefresh.Any() | variablesUpdated)
            {
                RegenerateColumnDefinitions();
                updateComplete = true;
            }
            else
            {
                ColumnDefinitions.UpdateVariables(variables);
            }

            return updateComplete;
        }

        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            // The base decides whether the created dimensions changed the axis; if so, every
            // column is rebuilt, otherwise the existing columns are updated in place.
            bool update = base.UpdateQuasaRiaCreatedDimensions(dimensions);
            if (update)
            {
                RegenerateColumnDefinitions();
                return update;
            }

            ColumnDefinitions.UpdateQuasaRiaCreatedDimensions(dimensions);

            return update;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool resetComplete = base.ResetNonPersistables(args);

            if (!allowableColumns.IsEmpty)
            {
                // The allowed-columns reset is on the left of && so it still runs when the base
                // reset reported false; the result is true only if both succeed.
                resetComplete = allowableColumns.ResetNonPersistables(args) && resetComplete;
            }

            if (!columnSubtotalsUpgradedToColumnRollupMembers)
            {
                // One-time upgrade: when the active hierarchy is a subtotal hierarchy with across
                // totals, columns carrying any RollupMember are removed and rebuilt as
                // ColumnRollupMember subtotal columns.
                if (
                    report.PluginManager.GetIfExists<HierarchiesPlugin>()?.ActiveHierarchy()
                        is SubtotalHierarchy subHier
                    && subHier.HasAcrossTotals
                )
                {
                    // The matching columns are copied to a list first, so removing them does not
                    // disturb the enumeration.
                    foreach (
                        ColumnDefinition columnDefinition in ColumnDefinitions.AllColumns.Where(
                            c => c.Tuple.OfType<RollupMember>().Any()
                        ).ToList()
                    )
                    {
                        ColumnDefinitions.RemoveColumn(columnDefinition);
                    }

                    AddSubtotalColumns(ColumnDefinitions);
                }

                // Set even when no qualifying hierarchy exists, so this check never runs again for
                // this axis.
                columnSubtotalsUpgradedToColumnRollupMembers = true;
            }

            return resetComplete;
        }

        /// <summary>
        /// Strips and re-adds only the subtotal columns on the current collection, leaving the
        /// member columns as they are.
        /// </summary>
        public void RegenerateSubtotalColumns() { AddSubtotalColumns(ColumnDefinitions); }

        /// <summary>
        /// Works in three stages: per-dimension member lists, a filtered cross join that becomes
        /// columns, then subtotal columns; throws OperationCanceledException when the token is
        /// cancelled between dimensions.
        /// </summary>
        private ColumnDefinitionCollection GenerateColumnDefinitionsInternal(
            IEnumerable<Dimension> dimensionsInAxis,
            IEnumerable<Dimension> dimensionsAllowingNullColumns,
            IEnumerable<ColumnDefinition> existingDefinitions,
            CompoundSelection allowableColumnsCompoundSelection,
            CancellationToken cancellationToken
        )
        {
            CaptionsPlugin captionsPlugin = report.PluginManager.GetIfExists<CaptionsPlugin>();

            var columnCollection = new ColumnDefinitionCollection();

            // Earlier columns indexed by tuple, so a regenerated column with the same tuple can
            // take over its Hidden and SortOrder.
            Dictionary<OlapTuple, ColumnDefinition> columnDefinitionsByTuple =
                existingDefinitions.ToUniqueDictionary(c => c.Tuple);

            var membersInColumnsByDimension = new MultiValueDictionary<OlapElement, Member>();
            // The full ordered selection set goes into every member request, so the schema sees
            // all report filters, not only this dimension's.
            IEnumerable<ISelection> allSelections = report.Selections.SelectionsInOrder();

            // Cleared on every run so clashes from a previous axis state do not linger.
            variableClashDimensionUniqueNames = new List<string>();

            foreach (Dimension dimension in dimensionsInAxis)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var selectionForDimension = (SingleDimensionSelection)
                    report.Selections.GetSelection(dimension);

                var getDimensionMembersArgs = new GetMembersArgs(
                    report.CubeUniqueName,
                    dimension,
                    allSelections,
                    cancellationToken
                );
                List<Member> members = report.Schema.GetMembers(getDimensionMembersArgs).ToList();

                if (dimensionsAllowingNullColumns.Contains(dimension))
                {
                    // The caption override is set on a clone, not on the instance NullMember.Get
                    // returns; the captions plugin supplies the text, with "<Null>" when it is
                    // absent or returns null.
                    var nullMember = (NullMember)NullMember.Get(dimension).Clone();
                    // ReSharper disable once PossibleNullReferenceException
                    if (selectionForDimension.Contains(nullMember, RelatedMemberVariableComparison.EffectiveMember))
                    {
                        string caption = captionsPlugin?.GetElementCaption(nullMember) ?? "<Null>";

                        nullMember.SetCaptionOverride(caption);
                        members.Add(nullMember);
                    }
                }

                // Bucketing dimensions keep the schema's member order; all others, the null member
                // included, are sorted by CodeValue.
                List<Member> membersInOrder =
                    dimension is BucketingDimension
                        ? members
                        : members.OrderBy(m => m.CodeValue).ToList();

                // An empty or negated selection skips per-member matching and uses every fetched
                // member.
                if (selectionForDimension.IsEmpty || selectionForDimension.Negate)
                {
                    membersInColumnsByDimension[dimension] = UniqueList(membersInOrder);
                    continue;
                }

                var selectedMembers = new List<Member>(membersInOrder.Count);
                var allEffectiveMembersInOrder = new List<Member>(membersInOrder);
                // Output order follows the selection, not the code order: with members ordered a1,
                // b1, b2 and selected entries [range covering b1 and b2, a1], the result is b1,
                // b2, a1.
                foreach (Member selectionMember in selectionForDimension.SelectedMembers)
                {
                    // Out-of-range variable members are never matched, so they never become
                    // columns through a positive selection.
                    var matchedMembers = allEffectiveMembersInOrder
                        .Where(
                            m =>
                                !(m is RelatedVariableOutOfRangeMember)
                                && selectionMember.Contains(m, RelatedMemberVariableComparison.Exact)
                        )
                        .ToList();

                    selectedMembers.AddRange(matchedMembers);
                    // Matched members are removed from the pool, so a member covered by two
                    // selection entries appears once, at its first match.
                    allEffectiveMembersInOrder.RemoveAll(m => matchedMembers.Contains(m));
                }
                membersInColumnsByDimension[dimension] = UniqueList(selectedMembers);
                // Records a clash when a selected variable member's effective member is also
                // selected outright; ShouldRegenerateColumnDefinitionsForVariable reads this list.
                if (
                    selectedMembers
                        .OfType<RelatedMemberVariableMember>()
                        .Select(m => m.EffectiveMember)
                        .Any(m => selectionForDimension.Contains(m, RelatedMemberVariableComparison.Exact))
                )
                {
                    variableClashDimensionUniqueNames.Add(dimension.UniqueName);
                }
            }

            // A total of zero means no dimension produced members, so the returned collection
            // stays empty and gets no subtotals either.
            int totalMemberGridCount = membersInColumnsByDimension.Values.Sum(
                members => members.Count()
            );

            if (totalMemberGridCount > 0)
            {
                List<TypedOlapTuple<Member>> tuples = MemberUtils.CrossJoinMembers(
                    membersInColumnsByDimension.Keys,
                    membersInColumnsByDimension,
                    allowableColumnsCompoundSelection
                );

                // Ordinals start at 100000 and rise by one per tuple, so the third tuple's column
                // gets 100002.
                int i = 100000;
                foreach (TypedOlapTuple<Member> tuple in tuples)
                {
                    var column = new ColumnDefinition { Ordinal = i };
                    column.AddOlapElements(tuple);

                    // Only Hidden and SortOrder carry over; the ordinal stays the new sequential
                    // one unless the next check restores the old ones.
                    if (columnDefinitionsByTuple.TryGetValue(column.Tuple, out ColumnDefinition old))
                    {
                        column.Hidden = old.Hidden;
                        column.SortOrder = old.SortOrder;
                    }

                    columnCollection.AddColumn(column);

                    i++;
                }

                List<Member> existingDefinitionMembersInOrder = existingDefinitions
                    .SelectMany(x => x.Tuple.Elements.OfType<Member>())
                    .ToList();
                // When the flattened members of the new tuples equal, in order, those of the old
                // columns, the layout is unchanged and each old definition's ordinal is reapplied,
                // keeping a custom column order.
                if (
                    tuples.SelectMany(x => x).ToList().SequenceEqual(
                        existingDefinitionMembersInOrder
                    )
                )
                {
                    existingDefinitions.ForEach(c => columnCollection.SetOrdinal(c, c.Ordinal));
                }

                // Subtotals are added after ordinals are settled, because AddSubtotalColumns
                // renumbers columns from the lowest ordinal.
                AddSubtotalColumns(columnCollection);
            }

            return columnCollection;
        }

        protected override void Clear()
        {
            base.Clear();

            // Replaces both lists with new empty instances rather than clearing them, so
            // collections previously handed out keep their contents.
            dimensionsAllowingNullColumns = new List<Dimension>();
            allowableColumns = new CompoundSelection();
        }

        private static UniqueList<Member> UniqueList(IEnumerable<Member> membersInOrder)
        {
            // Deduplication is keyed on each member's SelectionMember(), not on the member itself.
            return new UniqueList<Member>(m => m.SelectionMember(), membersInOrder);
        }

        /// <summary>
        /// Uses the axis' current state with default flags: more than MaxColumnCount columns throw,
        /// and the default token cannot cancel.
        /// </summary>
        private void RegenerateColumnDefinitions() { ColumnDefinitions = GenerateColumnDefinitions(); }

        private ColumnDefinitionCollection GenerateColumnDefinitions()
        {
            return GenerateColumnDefinitions(
                Dimensions,
                DimensionsAllowingNullColumns,
                ColumnDefinitions.AllColumns,
                AllowedColumns
            );
        }

        private bool ShouldRegenerateColumnDefinitions(SelectionChangedEventArgs eventArgs)
        {
            // A change that names no dimensions cannot be narrowed down, so the axis rebuilds.
            if (!eventArgs.Dimensions.Any())
            {
                return true;
            }

            // Related-member variable selections follow their own rules in
            // ShouldRegenerateColumnDefinitionsForVariable.
            if (eventArgs.ChangedSelection is RelatedMemberVariableSelection variableSelection)
            {
                return ShouldRegenerateColumnDefinitionsForVariable(variableSelection);
            }

            var changedDimensions = new HashSet<Dimension>();
            // With previous selections, a dimension counts as changed when its selection is
            // missing before or after, or the two are not equivalent; otherwise every named
            // dimension counts as changed.
            if (eventArgs.PreviousSelections.IsNotNullOrEmpty())
            {
                // determine what dimensions changed selection
                foreach (Dimension dimension in eventArgs.Dimensions)
                {
                    ISelection previousSelection = eventArgs.PreviousSelections
                        .FirstOrDefault(s => s.ContainsDimension(dimension));

                    ISelection currentSelection = report.Selections.Selections
                        .FirstOrDefault(s => s.ContainsDimension(dimension));

                    if (
                        previousSelection == null
                        || currentSelection == null
                        || !previousSelection.AreEquivalent(currentSelection)
                    )
                    {
                        changedDimensions.Add(dimension);
                    }
                }

                // if the users removes a selection for a dimension in the axis, we need add the previous selection 
                // so that we can attempt to unfilter and some columns might return (especially important on PowerBI).
                eventArgs.PreviousSelections.SelectMany(s => s.Dimensions).Distinct().Except(
                    report.Selections.Selections.SelectMany(s => s.Dimensions).Distinct()
                ).ForEach(d => changedDimensions.Add(d));

                // if no dimension has changed, the grid doesn't neeed to recalc
                if (!changedDimensions.Any())
                {
                    return false;
                }
            }
            else
            {
                eventArgs.Dimensions.ForEach(d => changedDimensions.Add(d));
            }

            // Any change to a connection dimension rebuilds the axis, whether or not it is on the
            // axis.
            if (changedDimensions.OfType<ConnectionDimension>().Any())
            {
                return true;
            }

            // do any axis dimensions need regenerating?
            foreach (Dimension dimension in Dimensions)
            {
                // An axis dimension needs a rebuild when it changed itself, when an attribute of
                // it changed (except for the measures dimension), or, for a column attribute
                // dimension, when its parent changed.
                if (
                    changedDimensions.Contains(dimension)
                    || changedDimensions.OfType<AttributeDimension>()
                        .Any(
                            d => d.ParentDimension == dimension
                                && !(dimension is MeasuresDimension)
                        )
                )
                {
                    return true;
                }

                if (
                    dimension is ColumnAttributeDimension columnAttributeDimension
                    && changedDimensions.Contains(columnAttributeDimension.ParentDimension)
                )
                {
                    return true;
                }
            }

            // check to see if changed dimensions are dimension filters for any of the axis data dimensions
            // data dimensions can be specified as attributes, so let's pull out the parent dimension for filtering purposes
            foreach (Dimension dimension in Dimensions)
            {
                // Attribute dimensions are mapped to their parent data dimension, since filter
                // dimensions are looked up for data dimensions only.
                var dataDimension =
                    dimension is AttributeDimension attributeDimension
                        ? attributeDimension.ParentDimension as DataDimension
                        : dimension as DataDimension;

                if (dataDimension != null)
                {
                    IEnumerable<DataDimension> filterDimensions = report.Schema
                        .GetFilterDimensions(dataDimension, report.CubeUniqueName);
                    foreach (Dimension changedDimension in changedDimensions)
                    {
                        // A change to a filter dimension, or to an attribute of one, can alter
                        // which members the schema returns for this axis dimension.
                        if (filterDimensions.Contains(changedDimension))
                        {
                            return true;
                        }

                        if (
                            changedDimension is AttributeDimension changedAttributeDimension
                            && filterDimensions.Contains(changedAttributeDimension.ParentDimension)
                        )
                        {
                            return true;
                        }
                    }
                }
            }

            // No rule matched, so the current columns remain valid.
            return false;
        }

        private bool ShouldRegenerateColumnDefinitionsForVariable(
            RelatedMemberVariableSelection variableSelection
        )
        {
            // A variable whose related dimension is not on this axis cannot change its columns.
            if (!Dimensions.Contains(variableSelection.RelatedDimension))
            {
                return false;
            }

            if (
                !(
                    report.Selections.GetSelection(variableSelection.RelatedDimension)
                        is SingleDimensionSelection selection
                )
            )
            {
                // Any selection shape other than a single-dimension selection rebuilds without
                // further checks.
                return true;
            }

            RelatedMemberVariableMember variableMember =
                ((RelatedMemberDimension)variableSelection.Dimension).VariableMember;

            // A range bounded or containing the variable can cover different members once the
            // variable moves.
            if (
                selection.SelectedMembers.OfType<RangeMember>()
                    .Any(r => r.Contains(variableMember, RelatedMemberVariableComparison.Exact))
            )
            {
                return true;
            }

            // With both the variable and its effective member selected, the exact-match pass in
            // generation depends on the variable's value.
            if (
                selection.Contains(variableMember, RelatedMemberVariableComparison.Exact)
                && selection.Contains(variableMember.EffectiveMember, RelatedMemberVariableComparison.Exact)
            )
            {
                return true;
            }

            // Uses the clash list recorded by the last generation, which may cover cases the
            // checks above do not.
            if (variableClashDimensionUniqueNames?.Contains(variableSelection.RelatedDimension.UniqueName) == true)
            {
                return true;
            }

            // In a negated selection, moving the variable changes which members are excluded.
            return selection.Negate;
        }

        /// <summary>
        /// Walks the allowed-columns tree and returns true when a variable is a range bound
        /// anywhere, or is selected exactly inside an effectively negated single-dimension
        /// selection.
        /// </summary>
        private bool CheckAllowableColumnsVariableRegenerateRecursive(
            ISelection selection,
            bool isNegated,
            IEnumerable<IVariableMember> variables
        )
        {
            bool shouldReloadGrid = false;

            // XOR accumulates negation along the path: a negated child inside a negated compound
            // is effectively positive, since true ^ true is false.
            isNegated ^= selection.Negate;

            IEnumerable<Member> variableMembers = variables.Cast<Member>();

            if (selection is SingleDimensionSelection singleDimensionSelection)
            {
                shouldReloadGrid = singleDimensionSelection.SelectedMembers
                    .OfType<RangeMember>()
                    .Any(
                        r => variableMembers.Contains(r.StartMember)
                            || variableMembers.Contains(r.EndMember)
                    );
                shouldReloadGrid = shouldReloadGrid
                    || (
                        isNegated
                        && variableMembers.Any(
                            v => singleDimensionSelection.Contains(v, RelatedMemberVariableComparison.Exact)
                        )
                    );
            }
            else if (selection is CompoundSelection compoundSelection)
            {
                // Each child receives the accumulated negation; the first child that needs a
                // reload ends the search.
                shouldReloadGrid = compoundSelection.Selections.Any(
                    s => CheckAllowableColumnsVariableRegenerateRecursive(
                        s,
                        isNegated,
                        variables
                    )
                );
            }

            // Selection types other than single or compound never force a reload.
            return shouldReloadGrid;
        }

        /// <summary>
        /// Removes existing ColumnRollupMember columns, then, if the subtotal hierarchy has across
        /// totals, renumbers visible columns from the lowest ordinal and inserts a subtotal
        /// wherever a subtotal level's member changes, plus trailing and grand-total columns.
        /// </summary>
        private void AddSubtotalColumns(ColumnDefinitionCollection columnCollection)
        {
            SubtotalHierarchy subtotalHierarchy =
                report.PluginManager.GetIfExists<HierarchiesPlugin>()?.SubtotalsHierarchy;

            // Old subtotal columns are removed first, so repeated calls do not stack duplicates.
            foreach (
                ColumnDefinition columnDef in new List<ColumnDefinition>(
                    columnCollection.AllColumns.Where(
                        c => c.Tuple.OfType<ColumnRollupMember>().Any()
                    )
                )
            )
            {
                columnCollection.RemoveColumn(columnDef);
            }

            IReadOnlyCollection<ColumnDefinition> allColumns = columnCollection.AllColumns;
            IEnumerable<ColumnDefinition> visibleColumns = allColumns.Where(c => c.ColumnVisible);
            if (!visibleColumns.Any())
            {
                return;
            }

            if (subtotalHierarchy?.HasAcrossTotals == true)
            {
                // Trace with one level on the first dimension and columns (a,1), (a,2), (b,1)
                // starting at 100000: they become 100000, 100001, a subtotal for a at 100002,
                // (b,1) at 100003, then the trailing subtotal for b at 100004.
                int lastExistingColumnInrow = allColumns.Min(c => c.Ordinal);
                var newColumnRollups = new List<ColumnRollupMember>();

                var visibleExistingColumns = new List<ColumnDefinition>(
                    visibleColumns.Where(c => c.ColumnVisible)
                );

                if (subtotalHierarchy.AcrossAxisLevels.Any())
                {
                    // Levels are visited by ascending Depth, so when several levels break at the
                    // same column, the shallower level's subtotal gets the lower ordinal.
                    IOrderedEnumerable<Level> levelsInOrder = subtotalHierarchy
                        .AcrossAxisLevels.OrderBy(l => l.Depth);

                    var currentSubtotalColumnsByDimension =
                        new MultiValueDictionary<Dimension, ColumnDefinition>();
                    ColumnDefinition prev = null;

                    // horizontal headers creation
                    foreach (ColumnDefinition columnDef in visibleExistingColumns)
                    {
                        foreach (Level level in levelsInOrder)
                        {
                            Member prevMember = prev?.Tuple.Member(level.Dimension);
                            Member currentMember = columnDef.Tuple.Member(level.Dimension);

                            // A subtotal is emitted when the member for this level's dimension
                            // differs from the previous column's; its pending columns are then
                            // cleared, so the next group starts fresh.
                            if (prevMember != null && prevMember != currentMember)
                            {
                                ColumnDefinition subCol = CreateSubtotalColumn(
                                    newColumnRollups,
                                    currentSubtotalColumnsByDimension,
                                    prev,
                                    level,
                                    prevMember,
                                    lastExistingColumnInrow
                                );
                                columnCollection.AddColumn(subCol);
                                currentSubtotalColumnsByDimension.Remove(level.Dimension);
                                lastExistingColumnInrow++;
                            }

                            // Every visible column joins the pending group of every level,
                            // including the column that just started a new group.
                            currentSubtotalColumnsByDimension.Add(level.Dimension, columnDef);
                        }

                        columnCollection.SetOrdinal(columnDef, lastExistingColumnInrow);
                        prev = columnDef;
                        lastExistingColumnInrow++;
                    }

                    // vertical header creation
                    foreach (Level level in levelsInOrder)
                    {
                        // The ordinal is recomputed per level, so each closing subtotal lands
                        // after the one before it.
                        lastExistingColumnInrow = columnCollection.MaxOrdinal() + 1;
                        Member prevMember = prev?.Tuple.Member(level.Dimension);

                        if (prevMember != null)
                        {
                            ColumnDefinition subCol = CreateSubtotalColumn(
                                newColumnRollups,
                                currentSubtotalColumnsByDimension,
                                prev,
                                level,
                                prevMember,
                                lastExistingColumnInrow
                            );
                            columnCollection.AddColumn(subCol);
                            currentSubtotalColumnsByDimension.Remove(level.Dimension);
                        }
                    }
                }

                // The grand-total column goes last and rolls up all visible member columns; it
                // also sets the hierarchy's all member to the first axis dimension and hides it
                // when the axis has no dimensions.
                if (subtotalHierarchy.AcrossAxisAllMember.Visible)
                {
                    var allCol = new ColumnDefinition();
                    allCol.Ordinal = columnCollection.MaxOrdinal() + 1;
                    subtotalHierarchy.AcrossAxisAllMember.Dimension = Dimensions.FirstOrDefault();
                    subtotalHierarchy.AcrossAxisAllMember.Visible = Dimensions.Any();
                    var allMember = new ColumnRollupMember(
                        subtotalHierarchy.AcrossAxisAllMember,
                        visibleExistingColumns.Select(c => c.Tuple)
                    );

                    allCol.AddOlapElement(allMember);
                    columnCollection.AddColumn(allCol);
                    newColumnRollups.Add(allMember);
                }
            }
        }

        private static ColumnDefinition CreateSubtotalColumn(
            List<ColumnRollupMember> newColumnRollups,
            MultiValueDictionary<Dimension, ColumnDefinition> currentSubtotalColumnsByDimension,
            ColumnDefinition previousColumn,
            Level level,
            Member previousMember,
            int ordinal
        )
        {
            // The rollup covers the tuples of the columns gathered for this level's dimension
            // since its last subtotal.
            IEnumerable<ColumnDefinition> subtotalColumns = currentSubtotalColumnsByDimension[level.Dimension];
            var colRollup = new ColumnRollupMember(
                previousMember,
                level,
                subtotalColumns.Select(c => c.Tuple)
            );
            newColumnRollups.Add(colRollup);
            var subCol = new ColumnDefinition { Ordinal = ordinal };

            IEnumerable<Member> prevColumnMembers = previousColumn.Tuple.Cast<Member>();
            bool matchFound = false;
            // Copies the previous column's members up to, but not including, this level's
            // dimension: for a tuple (A=a1, B=b2, C=c3) and a level on B, the subtotal column
            // becomes (a1, rollup) and c3 is dropped.
            for (int i = 0; i < prevColumnMembers.Count() && !matchFound; i++)
            {
                Member prevColumnMember = prevColumnMembers.ElementAt(i);
                matchFound = prevColumnMember.Dimension == level.Dimension;
                if (!matchFound)
                {
                    subCol.AddOlapElement(prevColumnMember);
                }
            }

            subCol.AddOlapElement(colRollup);
            return subCol;
        }
    }
}
