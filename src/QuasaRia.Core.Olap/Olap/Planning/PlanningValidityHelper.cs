/*
 * Decides whether an OLAP report, and each value cell in its result grid, can accept planning
 * input, and returns readable messages for every rule that is broken.
 * CheckReportForPlanningValidity checks report-wide rules: axes, filter selections, connection
 * data providers, planning scenarios and the planning catalog's dimension links. FindPlanningCells
 * runs that check first and scans the grid only when it returns nothing. Cell tuples must go
 * through ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables before
 * CheckCellTuplesForPlanningValidity reads their ExpandedTuple and runs the measure,
 * orphaned-attribute, per-tuple, scenario and parent-child hierarchy checks. The planning catalog
 * provider is always the one belonging to the first selected connection member that has a planning
 * data provider. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Humanizer;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Entities.Api;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Planning;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using CatalogDataDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;
using Cube = QuasaRia.Core.Catalog.SerializedObjects.Cube;
using DimensionMapping = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionMapping;

namespace QuasaRia.Core.Olap.Planning
{
    /// <summary>
    /// Methods to determine whether a given report is valid and ready for planning input based on a set of validity rules.
    /// </summary>
    public static class PlanningValidityHelper
    {
        /// <summary>
        /// Returns an enumerable of strings which describe the rules which the report fails to adhere to.  If empty, then the report is enabled for planning input.
        /// </summary>
        /// <param name="report">The report to check for planning validity</param>
        /// <param name="returnOnFirstFail">If true, return as soon as the first failure is detected.</param>
        public static IEnumerable<string> CheckReportForPlanningValidity(OlapReport report, bool returnOnFirstFail = false)
        {
            Contract.RequiresNotNull(report, nameof(report));
            // Messages accumulate in rule order. When returnOnFirstFail is true, every check
            // returns right after adding its message, so the list then holds at most one entry.
            var messages = new List<string>();

            // The Scenario selection must be unambiguous --> either in the grid, or the filter must have only single member selected
            var scenarioDim = report.DimensionsInUse.OfType<PlanningScenarioDimension>().FirstOrDefault();
            // A null scenarioDim also makes the scenario-selection block further down skip its
            // checks, since that block needs the dimension to find its selection.
            if (scenarioDim == null)
            {
                messages.Add("The Scenario dimension must either be in the rows or columns, or a single member must be selected in its filter.");
                if (returnOnFirstFail)
                    return messages;
            }

            // The Connection selection must be unambiguous --> either in the grid, or the filter must have only single member selected
            var connectionDim = report.ConnectionDimension;
            // The active connection members are used both for the ambiguity rule below and for the
            // planning-provider rule after it.
            var connectionMembers = connectionDim.ActiveMembers(report.Selections.ConnectionSelection());
            // gridDims is the set meaning "in the rows or columns" for every later rule, and the
            // HashSet keeps those lookups cheap.
            var gridDims = new HashSet<Dimension>(report.DownAxis.Dimensions.Union(report.AcrossAxis.Dimensions));
            // Example: two connections selected in the filter with the connection dimension off
            // the axes gives this message; the same two with the dimension across the columns
            // passes.
            if (connectionMembers.Count() > 1 && !gridDims.Contains(connectionDim))
            {
                messages.Add("The " + connectionDim.Caption + " dimension must either be in the rows or columns, or a single member must be selected in its filter.");
                if (returnOnFirstFail)
                    return messages;
            }

            // The Connection must be configured for planning
            var dataProviderCollection = IocContainer.Instance.Get<IDataProviderCollection>();
            // One planning-capable connection is enough, and each member's data provider is looked
            // up through the IoC collection.
            if (!connectionMembers.Any(c => dataProviderCollection.Get(c).PlanningDataProvider != null))
            {
                messages.Add("None of the selected members in the " + connectionDim.Caption + " dimension are configured for planning.");
                if (returnOnFirstFail)
                    return messages;
            }

            // There must be planning scenarios which apply to this report
            var scenarios = report.PluginManager.Get<PlanningPlugin>().PlanningScenarios().Where(s => s.CubeName == report.CubeUniqueName);
            // Only scenarios whose CubeName equals the report's cube count. The query is deferred,
            // so every Any below evaluates it again.
            if (!scenarios.Any())
            {
                messages.Add("There are no planning scenarios defined for this type of report.");
                if (returnOnFirstFail)
                    return messages;
            }
            else if (!scenarios.Any(s => s.AllowSubmission))
            {
                // This is reached only when scenarios for the cube exist but none has
                // AllowSubmission set.
                messages.Add("There are no planning scenarios for this type of report which are currently allowing submission.");
                if (returnOnFirstFail)
                    return messages;
            }

            // The selected scenarios must include a planning scenario which is allowing submission
            var singleDimSels = report.Selections.SelectionsInOrder().OfType<SingleDimensionSelection>().ToList();
            // The checks below run only when a scenario dimension is in use and at least one cube
            // scenario allows submission, because the other cases were already reported above.
            if (scenarioDim != null)
            {
                if (scenarios.Any(s => s.AllowSubmission))
                {
                    // Only single-dimension selections are searched. When the scenario dimension
                    // has none, scenarioSel is null and so is selectedMembers.
                    var scenarioSel = singleDimSels.FirstOrDefault(s => s.Dimension == scenarioDim);
                    // Related member variables are replaced by their effective member, so a
                    // variable that resolves to a scenario counts as that scenario.
                    var selectedMembers = scenarioSel?.SelectedMembers.Select(m => ((m as RelatedMemberVariableMember)?.EffectiveMember ?? m));
                    if (selectedMembers.IsNotNullOrEmpty())
                    {
                        // If any selected member is a ScopedMember, the scenario selection is not
                        // checked here.
                        if (!selectedMembers.Any(m => m is ScopedMember))
                        {
                            // All returns true when no PlanningScenarioMember is selected at all,
                            // so a selection with no scenario members, or only the
                            // ErpScenarioMember, gives the "none selected" message.
                            if (selectedMembers.OfType<PlanningScenarioMember>().All(m => m == scenarioDim.ErpScenarioMember))
                            {
                                messages.Add("No planning scenarios have been selected in this report.");
                                if (returnOnFirstFail)
                                    return messages;
                            }
                            else
                            {
                                // Scenario codes are compared as strings. Example: selected
                                // members with codes "B1" and "F2" pass if the cube scenario with
                                // Code "F2" allows submission, even when "B1" does not.
                                var scenarioCodes = selectedMembers.OfType<PlanningScenarioMember>().Select(m => m.CodeValue.ToString());
                                if (!scenarios.Where(s => scenarioCodes.Contains(s.Code)).Any(s => s.AllowSubmission))
                                {
                                    messages.Add("None of the planning scenarios selected in this report are currently allowing submission.");
                                    if (returnOnFirstFail)
                                        return messages;
                                }
                            }
                        }
                    }
                }
            }

            // Any selections in the filter on dimensions which are not in grid, and have either multiple members, a range, a wildcard, or are negated, implies an ambiguous filter
            var filterSelsToCheck = singleDimSels.Where(s => !gridDims.Contains(s.Dimension) && !(s.Dimension is ConnectionDimension)).ToList();
            // The connection dimension is excluded because its ambiguity was checked above. An
            // attribute dimension whose parent is on the grid is excused, since the grid already
            // pins it down. Example: two Region members in the filter while Region is off the axes
            // puts Region's caption in the list.
            var invalidMultiDimNames = filterSelsToCheck.Where(s => s.SelectedMembers.Count() > 1 || s.SelectedMembers.Any(m => m is ScopedMember) || s.Negate).Select(s => s.Dimension)
                .Where(d => !(d is AttributeDimension a && gridDims.Contains(a.ParentDimension))).Select(d => d.Caption).JoinNonNullOrWhitespace(", ");
            // The joined captions are empty when no filter selection is ambiguous.
            if (!string.IsNullOrEmpty(invalidMultiDimNames))
            {
                messages.Add("Planning input is not possible when the selection for a dimension which is not in the rows or columns has multiple members, a range, a wildcard, or is negated: " + invalidMultiDimNames + ".");
                if (returnOnFirstFail)
                    return messages;
            }

            // This picks the first selected connection that has a planning data provider. When
            // none has one, the remaining checks cannot run, so the messages so far are returned.
            if (!connectionMembers.Any(c => dataProviderCollection.Get(c).PlanningDataProvider != null))
                return messages;
            // The catalog provider comes from the first planning-capable connection, and the check
            // just above guarantees that one exists.
            var planningCatalogProvider = PlanningCatalogProviderForCubeAndMeasureGroups(report);
            var cube = planningCatalogProvider.GetCube(report.CubeUniqueName);
            // SingleMemberRequired lists dimensions the cube template wants pinned to a single
            // member. The measures dimension is always added, because a cell needs exactly one
            // measure.
            var singleMemberDims = cube.PlanningProperties.SingleMemberRequired.Select(d => d.DimensionName).ToList();
            singleMemberDims.Add(cube.MeasuresDimension.Name);
            // This is the complement of the ambiguity test above: exactly one member, no
            // ScopedMember, not negated.
            var singleMemberFilterDims = filterSelsToCheck.Where(s => s.SelectedMembers.Count() == 1 && !s.SelectedMembers.Any(m => m is ScopedMember) && !s.Negate).Select(s => s.Dimension);
            // constrainedDims is keyed by Name and holds every dimension that fixes a cell
            // coordinate, whether it is on the grid or filtered to one member.
            var constrainedDims = gridDims.Union(singleMemberFilterDims).ToDictionary(d => d.Name);
            var mappingsToUse = cube.PlanningProperties?.DimensionsToInferMissingMembersFor ?? Enumerable.Empty<DimensionMapping>();
            // When every key dimension of an inference mapping is constrained, its value
            // dimensions count as constrained too. Example: a mapping with key Account and value
            // AccountType, with Account on the rows, adds AccountType.
            var constrainedDimNames = mappingsToUse.Where(dm => dm.KeyDimensionNames.All(kdn => constrainedDims.ContainsKey(kdn))).SelectMany(dm => dm.ValueDimensionNames).ToList();
            // The value dimension names are resolved against the report schema, and results that
            // are not Dimension objects drop out.
            var constrainedMappedDims = constrainedDimNames.Select(dn => report.Schema.GetDimension(report.CubeUniqueName, dn.ToUniqueName()))
                .OfType<Dimension>().ToList();
            // Inferred dimensions are written by name, so one that was already constrained is
            // simply replaced by the schema instance.
            constrainedMappedDims.ForEach(d => constrainedDims[d.Name] = d);
            // Any value dimension name that did not resolve in the schema is collected here. The
            // contract on the next line then fails with the list of names.
            var mappingsContainingMissingDims = constrainedDimNames.Where(n => !constrainedMappedDims.Any(d => d.Name == n)).JoinNonNullOrWhitespace(", ");
            Contract.Requires(string.IsNullOrEmpty(mappingsContainingMissingDims), "Planning: One or more of the value dimensions referenced in the DimensionsToInferMissingMembersFor mappings of cube '" + cube.Name + "' could not be found in the schema: " + mappingsContainingMissingDims + ".");
            // Required dimensions count as missing when they are neither on the grid, nor
            // single-member filtered, nor inferred through a mapping.
            var missingDims = singleMemberDims.Where(n => !constrainedDims.ContainsKey(n));
            if (missingDims.Any())
            {
                // A caption falls back to the raw dimension name when the schema lookup returns
                // null.
                var missingDimCaptions = missingDims.Select(n => report.Schema.GetDimension(report.CubeUniqueName, n)?.Caption ?? n).JoinNonNullOrWhitespace(", ");
                messages.Add("Planning input with the template that this report is based on requires the following dimensions to be either in the rows or columns, or be filtered to a single member: " + missingDimCaptions);
                if (returnOnFirstFail)
                    return messages;
            }

            // Calculated members are only OK on dimensions which are not across or down, and not filtered to a single member ... i.e. just to make the report work
            var invalidCalcMemberDimCaptions = singleDimSels.Where(s => !s.IsEmpty && !s.Negate && gridDims.Contains(s.Dimension)).Where(s => s.SelectedMembers.All(m => m is CalculatedMember || (m is RelatedMemberVariableMember r && r.EffectiveMember is CalculatedMember))).Select(s => s.Dimension.Caption).ToList();
            // Only non-empty, non-negated selections on grid dimensions are checked. The !IsEmpty
            // test matters because All is true on an empty selection. A member counts as
            // calculated directly or through a related member variable whose effective member is
            // calculated.
            if (invalidCalcMemberDimCaptions.Any())
            {
                messages.Add("Planning input is not possible when a dimension has only calculated members selected: " + invalidCalcMemberDimCaptions.JoinNonNullOrWhitespace(", ") + ".");
                if (returnOnFirstFail)
                    return messages;
            }

            // A header dimension is optional. When the cube's planning properties have none, the
            // header rules are skipped, and headerDimensionName stays null for the link check
            // below.
            var headerDimensionName = cube.PlanningProperties?.HeaderDimension?.DimensionName;
            if (headerDimensionName != null)
            {
                // The lookup is cast to DataDimension and may be null. In that case the message
                // uses the raw name, and the attribute rule below is skipped.
                var headerDimension = report.Schema.GetDimension(report.CubeUniqueName, headerDimensionName) as DataDimension;
                var headerTableName = headerDimension?.Caption ?? headerDimensionName;
                // constrainedDims includes dimensions inferred through mappings, so a header
                // dimension that is only inferred also breaks this rule.
                if (constrainedDims.ContainsKey(headerDimensionName))
                {
                    messages.Add("Planning input with the template that this report is based on requires that the header table dimension '" + headerTableName + "' not be in the rows or columns, and not filtered.");
                    if (returnOnFirstFail)
                        return messages;
                }
                else if (headerDimension != null && headerDimension.Attributes.Any(d => constrainedDims.ContainsKey(d.Name)))
                {
                    // Only the captions of the header dimension's attributes that are constrained
                    // are listed.
                    var headerAttrDimNames = headerDimension.Attributes.Where(d => constrainedDims.ContainsKey(d.Name)).Select(d => d.Caption).JoinNonNullOrWhitespace(", ");
                    messages.Add("Planning input with the template that this report is based on requires that attributes of the header table dimension '" + headerTableName + "' not be in the rows or columns, and not filtered: " + headerAttrDimNames + ".");
                    if (returnOnFirstFail)
                        return messages;
                }
            }

            // All report dimensions must be linked to the primary dimension of the grouping in such a way that the report is valid to accept input
            var comparer = new LambdaComparer<DimensionLink>((a, b) => a.TargetDimensionName == b.TargetDimensionName, a => a.TargetDimensionName.GetHashCode());
            // Links from all relatable measure groups are deduplicated by TargetDimensionName.
            // Distinct keeps the first link seen for each target.
            var distinctDimLinks = cube.CubeMeasureGroups.OfType<RelatableMeasureGroup>().SelectMany(rmg => rmg.DimensionLinks).Distinct(comparer).ToList();
            // Link targets are catalog names, so each constrained dimension is matched by its
            // OriginalName when it has one, otherwise by its Name.
            var constrainedDimOriginalNames = new HashSet<string>(constrainedDims.Values.Select(d => d.OriginalName ?? d.Name));
            foreach (var d in constrainedDims.Values)
            {
                // Only constrained dimensions that resolve to a catalog data dimension are checked
                // for link paths.
                var dd = planningCatalogProvider.Dimension(d.OriginalName ?? d.Name) as CatalogDataDimension;
                if (dd != null)
                {
                    // FindAllLinksToDimension returns the candidate link paths to this dimension,
                    // each a sequence of DimensionLink.
                    var paths = planningCatalogProvider.FindAllLinksToDimension(distinctDimLinks, dd.Name);
                    // The dimension passes when at least one path has every link target either
                    // constrained or equal to the header dimension. The header dimension is
                    // allowed because the rule above keeps it off the grid.
                    if (!paths.Any(path => path.All(l => constrainedDimOriginalNames.Contains(l.TargetDimensionName) || l.TargetDimensionName == headerDimensionName)))
                    {
                        // Paths through the header dimension are left out of the message. Each
                        // remaining path drops its last link, its targets are joined with " & ",
                        // and the alternatives are joined with ", or ". Example: a path with
                        // targets Region, Country, Store becomes "Region & Country".
                        var missingDimsNames = paths.Where(path => !path.Any(l => l.TargetDimensionName == headerDimensionName)).Select(path => path.Take(path.Count() - 1).Select(l => l.TargetDimensionName).JoinNonNullOrWhitespace(" & ")).Distinct().JoinNonNullOrWhitespace(", or ");
                        messages.Add("Planning input with the dimension '" + dd.Caption + "' requires that all the dimensions needed to link to it are also in the rows or columns, or filtered to a single member: " + missingDimsNames);
                        if (returnOnFirstFail)
                            return messages;
                    }
                }
            }

            // An empty list means the report as a whole is ready for planning input.
            return messages;
        }

        /// <summary>
        /// Returns an enumerable of strings which describe the rules which the cell's tuple fails to adhere to.  If empty, then the cell is valid for planning input.
        /// </summary>
        /// <param name="report">The report from which the cell is derived</param>
        /// <param name="userGroupIds">All user group ids which affect the current data provider and token</param>
        /// <param name="cellTuple">The tuple to check for planning validity</param>
        public static IEnumerable<string> DiagnoseCellTuplePlanningValidity(OlapReport report, IEnumerable<Guid> userGroupIds, OlapTuple cellTuple)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(cellTuple, nameof(cellTuple));

            // The single tuple is wrapped as a PlanningCell so the bulk expansion and checking
            // methods can be reused.
            var planningCells = new List<PlanningCell>
            {
                new PlanningCell { Tuple = cellTuple }
            };
            // Expansion must happen first, because the checks read ExpandedTuple, not Tuple.
            ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(report, planningCells);
            // All messages for the lone cell are flattened into one sequence. If there are none,
            // the sequence is empty.
            return CheckCellTuplesForPlanningValidity(report, userGroupIds, planningCells, CheckCellTuplesForPlanningValidityMode.ReturnAllErrorsForAllCells).Values.SelectMany(x => x);
        }

        /// <summary>
        /// Controls how far CheckCellTuplesForPlanningValidity goes after an error.
        /// ReturnOnFirstError also stops the bulk checks early. SkipToNextCellOnFirstError makes
        /// only the per-cell checks stop at their first message. ReturnAllErrorsForAllCells runs
        /// every check on every cell.
        /// </summary>
        public enum CheckCellTuplesForPlanningValidityMode
        {
            /// <summary>
            /// Return as soon as the first of any error message is detected for any cell.  Do not validate any additional cells.
            /// </summary>
            ReturnOnFirstError,
            /// <summary>
            /// Once a cell has one error, stop further validations for that cell, and move on to the next cell.
            /// </summary>
            SkipToNextCellOnFirstError,
            /// <summary>
            /// Return all error messages for all cells.
            /// </summary>
            ReturnAllErrorsForAllCells
        }

        /// <summary>
        /// Returns a dictionary that holds only the cells with errors, so an empty dictionary means
        /// every cell passed. Every cell must already have ExpandedTuple set, and all cells are
        /// expected to share one set of dimensions.
        /// </summary>
        public static Dictionary<PlanningCell, List<string>> CheckCellTuplesForPlanningValidity(OlapReport report, IEnumerable<Guid> userGroupIds, IEnumerable<PlanningCell> planningCells, CheckCellTuplesForPlanningValidityMode checkMode)
        {
            Contract.RequiresNotNull(report, nameof(report));
            // The method needs at least one cell, because the first cell is the reference for the
            // scenario and dimension checks below.
            Contract.RequiresNotNullOrEmpty(planningCells, nameof(planningCells));
            var result = new Dictionary<PlanningCell, List<string>>();
            bool returnOnFirstFail = checkMode == CheckCellTuplesForPlanningValidityMode.ReturnOnFirstError;

            // Only the first cell is inspected. Its expanded tuple must carry a
            // PlanningScenarioMember with a Dimension, otherwise InvalidOperationException is
            // thrown.
            if (planningCells.First().ExpandedTuple.OfType<PlanningScenarioMember>().FirstOrDefault()?.Dimension == null)
                throw new InvalidOperationException("Call CheckReportForPlanningValidity first before calling CheckCellTuplesForPlanningValidity.");

            // The measure check runs across all cells before any per-cell work. A failure stops
            // processing only in ReturnOnFirstError mode; otherwise its messages are kept and
            // checking continues.
            if (!CheckMeasureMembersForPlanningValidity(report, planningCells, result, returnOnFirstFail) && returnOnFirstFail)
                return result;

            // The first cell's dimensions are the reference set. Every other cell is compared
            // against it at the end of the loop.
            var tupleDimensions = planningCells.First().ExpandedTuple.Cast<Member>().Select(m => m.Dimension).ToList();

            // Orphaned attributes give every cell the same message, because all cells share the
            // reference dimensions.
            if (!CheckForOrphanedAttributeDimensions(tupleDimensions, planningCells, result) && returnOnFirstFail)
                return result;

            // Only a parent-child hierarchy counts. With no hierarchies plugin or a different
            // hierarchy type, the hierarchy checks are skipped.
            var hierarchy = report.PluginManager.GetIfExists<HierarchiesPlugin>()?.ActiveHierarchy() as ParentChildHierarchy;
            // The list of dependent dimension captions is worked out once for all cells. It is
            // null when there is no hierarchy or no dependent dimension.
            var cantSubmitParentNodesDimCaptions = hierarchy != null ? CheckHierarchyParentNodesSubmittable(report, hierarchy, tupleDimensions) : null;
            // Scenario codes must be unique, since ToDictionary throws on a duplicate key.
            var scenariosByCode = report.PluginManager.Get<PlanningPlugin>().PlanningScenarios().ToDictionary(s => s.Code);
            foreach (var cell in planningCells)
            {
                // Per-cell checks stop at their first message in every mode except
                // ReturnAllErrorsForAllCells.
                var messagesForCell = CheckCellTupleForPlanningValidity(report, scenariosByCode, userGroupIds, cell.ExpandedTuple, !(checkMode == CheckCellTuplesForPlanningValidityMode.ReturnAllErrorsForAllCells));
                // The hierarchy check is skipped for a failed cell only in ReturnOnFirstError
                // mode. In SkipToNextCellOnFirstError mode it still runs and can add another
                // message.
                if (hierarchy != null && !(messagesForCell.Any() && returnOnFirstFail))
                {
                    messagesForCell.AddRange(CheckCellTupleForPlanningValidityWithHierarchy(hierarchy, cantSubmitParentNodesDimCaptions, cell.ExpandedTuple, !(checkMode == CheckCellTuplesForPlanningValidityMode.ReturnAllErrorsForAllCells)));
                }

                if (messagesForCell.Any())
                {
                    // Messages are stored against the cell object and merged with any already
                    // recorded for it by the measure or orphan checks.
                    AddMessagesToResult(result, cell, messagesForCell);
                    if (returnOnFirstFail)
                        return result;
                }

                // Just in case there is a bug (which is not unlikely) and the dims are not all matching, then things could get bad anyway, so we need to protect against it!
                if (!tupleDimensions.AreEquivalentRegardlessOfOrder(cell.ExpandedTuple.Cast<Member>().Select(m => m.Dimension)))
                {
                    // The comparison ignores order, so only a cell whose set of dimensions differs
                    // from the first cell's is reported.
                    AddMessageToResult(result, cell, "The dimensions for this planning cell do not match those of the other cells to be submitted.");
                    if (returnOnFirstFail)
                        return result;
                }
            }


            // Cells that passed every check have no entry in the result.
            return result;
        }

        /// <summary>
        /// Builds each cell's ExpandedTuple from its grid tuple, with variables replaced by
        /// effective members and with single-member filter selections added. The original Tuple is
        /// left unchanged.
        /// </summary>
        public static void ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(OlapReport report, IEnumerable<PlanningCell> planningCells)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNullOrEmpty(planningCells, nameof(planningCells));
            // Expand the tuple to include the filter selections that are to the active members, since opening the report
            // with a fresh data snapshot may produce a grid which does not have the same dimensions as those in the filter!
            var nonGridMembers = report.Selections.SelectionsInOrder().OfType<SingleDimensionSelection>().Where(s => s.SelectedMembers.Count() == 1 && !s.Negate).Select(s => s.SelectedMembers.First())
                .Where(m => !(m is ScopedMember)).Select(m => m is RelatedMemberVariableMember r ? r.EffectiveMember : m).ToList();

            // The connection dimension is special in that its selection may be the default (cross-entity aggregation) when the report is executed during planning execution.
            // Therefore, if the selection does not contain the variable that the tuples contain, we have to add the (un-variable-ified) member back in.
            if (!nonGridMembers.Any(m => m.Dimension == report.ConnectionDimension))
            {
                // The fallback applies only when the connection selection contributed no single,
                // non-negated member. It uses the active connection members, and only when there
                // is exactly one.
                var selectedConnections = report.ConnectionDimension.ActiveMembers(report.Selections.ConnectionSelection());
                if (selectedConnections.Count() == 1)
                    nonGridMembers.Add(selectedConnections.First());
            }
            // The loop variable is a PlanningCell, and each cell gets a new OlapTuple.
            foreach (var tuple in planningCells)
            {
                // Related member variables and WhitespaceMember elements are removed first.
                var newTuple = new OlapTuple(tuple.Tuple.Elements.Where(e => !(e is RelatedMemberVariableMember) && !(e is WhitespaceMember)));
                // Each removed variable is replaced by its effective member.
                newTuple.AddRange(tuple.Tuple.OfType<RelatedMemberVariableMember>().Select(m => m.EffectiveMember));
                var newTupleDims = new HashSet<Dimension>(newTuple.Cast<Member>().Select(m => m.Dimension));
                // Filter members are added only for dimensions the tuple does not already hold, so
                // grid members win. Example: a grid tuple (Account=Sales, Scenario=Budget) plus
                // filter members Scenario=Actual and Year=2024 expands to (Account=Sales,
                // Scenario=Budget, Year=2024).
                newTuple.AddRange(nonGridMembers.Where(m => !newTupleDims.Contains(m.Dimension)));
                tuple.ExpandedTuple = newTuple;
            }
        }

        /// <summary>
        /// Returns the grid cells that accept planning input, keyed by their unexpanded tuple. It
        /// returns an empty dictionary when there is no result, the report fails the report-level
        /// check, or no cell qualifies.
        /// </summary>
        public static Dictionary<OlapTuple, PlanningCell> FindPlanningCells(OlapReport report, OlapQueryResult reportResult, IEnumerable<Guid> userGroupIds)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(reportResult, nameof(reportResult));
            var result = new Dictionary<OlapTuple, PlanningCell>();

            // The report check is run with returnOnFirstFail, since only whether any message
            // exists matters here.
            if (reportResult.HasResult && CheckReportForPlanningValidity(report, true).IsNullOrEmpty())
            {
                var resultsView = reportResult.ResultsView;
                var planningCells = new List<PlanningCell>();
                // Row 0 of the results view supplies the header cells that decide which columns
                // qualify.
                var headerRow = resultsView[0];
                var columnsWithScenarioCalc = new List<int>();
                var acrossDims = new HashSet<Dimension>(report.AcrossAxis.Dimensions);
                // A column qualifies when its header cell is a value cell and is not an
                // expand/collapse or rollup column. Its tuple must also have no calculated member
                // of an across dimension and no ERP planning scenario member.
                for (int col = 0; col < headerRow.Count; col++)
                {
                    var cell = headerRow.Cell(col);
                    if (cell.CellType == CellType.Value && !cell.IsExpandCollapseColumn && !cell.Tuple.IsRollupColumnTuple())
                    {
                        if (!cell.Tuple.Cast<Member>().Any(m => m is CalculatedMember && acrossDims.Contains(m.Dimension)))
                        {
                            if (!cell.Tuple.Cast<Member>().Any(m => PlanningScenarioDimension.IsERPPlanningScenarioMember(m)))
                            {
                                columnsWithScenarioCalc.Add(col);
                            }
                        }
                    }
                }

                // Find the set of columns which have the scenario calc member
                if (columnsWithScenarioCalc.Any())
                {
                    // Each row is judged by its cell in the first qualifying column. Rows whose
                    // tuple holds a LabelMember or RowRollupMember are skipped.
                    for (int row = 0; row < resultsView.Count; row++)
                    {
                        var rowView = resultsView[row];
                        if (!rowView.Cell(columnsWithScenarioCalc.First()).Tuple.Any(m => m is LabelMember || m is RowRollupMember))
                        {
                            // This is a row with data
                            foreach (var col in columnsWithScenarioCalc)
                            {
                                var cell = rowView.Cell(col);
                                // Location stores the column and the row index plus one.
                                // OriginalValue is null when the cell's variant value has no
                                // value.
                                planningCells.Add(new PlanningCell { Location = new Point(col, row + 1), Tuple = cell.Tuple, OriginalValue = cell.VariantValue.HasValue ? (decimal?)cell.VariantValue.GetValueAsDecimal() : null });
                            }
                        }
                    }

                    if (planningCells.Any())
                    {
                        // Cells are expanded and then checked in SkipToNextCellOnFirstError mode,
                        // so each failing cell shows up in errorsByCell.
                        ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(report, planningCells);
                        var errorsByCell = CheckCellTuplesForPlanningValidity(report, userGroupIds, planningCells, CheckCellTuplesForPlanningValidityMode.SkipToNextCellOnFirstError);
                        // Failed cells are matched by Location, not by dictionary key identity. A
                        // later passing cell with an equal tuple overwrites an earlier one in the
                        // result.
                        foreach (var cell in planningCells.Where(c => !errorsByCell.Keys.Any(v => v.Location == c.Location)))
                        {
                            result[cell.Tuple] = cell;
                        }
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Takes the first active connection member whose data provider has a PlanningDataProvider
        /// and casts that provider's CatalogProvider. First throws when there is no such member,
        /// and the cast throws for any other catalog provider type.
        /// </summary>
        private static PlanningCatalogProvider PlanningCatalogProviderForCubeAndMeasureGroups(OlapReport report)
        {
            var connectionsMembers = report.ConnectionDimension.ActiveMembers(report.Selections.ConnectionSelection());
            var dataProviderCollection = IocContainer.Instance.Get<IDataProviderCollection>();
            return (PlanningCatalogProvider)connectionsMembers.Select(m => dataProviderCollection.Get(m)).First(dp => dp.PlanningDataProvider != null).PlanningDataProvider.CatalogProvider;
        }

        private static bool CheckForOrphanedAttributeDimensions(List<Dimension> tupleDimensions, IEnumerable<PlanningCell> planningCells, Dictionary<PlanningCell, List<string>> messages)
        {
            // If there is an attribute dimension without its parent also being on the tuple, we need to return early, since if that case somehow slips in, the CatalogProviderHierarchies
            // will end up getting item not found exceptions when fetching attribute dimensions later on, where the heuristics assume any attribute which is linked to will also be linked to
            // from the parent dimension as well.
            var dataDimensions = new HashSet<DataDimension>(tupleDimensions.OfType<DataDimension>());
            // MeasuresAttributeDimension is exempt. Any other column attribute is orphaned when
            // its ParentDimension is not among the tuple's data dimensions.
            var orphanedAttributeDimensions = tupleDimensions.OfType<ColumnAttributeDimension>().Where(d => !(d is MeasuresAttributeDimension)).Where(d => !dataDimensions.Contains(d.ParentDimension));
            if (orphanedAttributeDimensions.Any())
            {
                var attrDimsString = orphanedAttributeDimensions.Select(d => "'" + d.Name + "' requires '" + d.ParentDimension.Name + "'").JoinNonNullOrWhitespace(", ");
                var parentRequiredMessage = "Planning input is not possible with attribute columns whose parent dimension is not also included in the report or filtered on a single member: " + attrDimsString + ".";
                // Every cell gets the same message, and false tells the caller a rule failed.
                planningCells.ForEach(c => AddMessageToResult(messages, c, parentRequiredMessage));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each distinct measure member across all cells is validated once. The messages are then
        /// copied to every cell whose first measure member failed. Returns false whenever any
        /// measure failed, whatever returnOnFirstFail is.
        /// </summary>
        private static bool CheckMeasureMembersForPlanningValidity(OlapReport report, IEnumerable<PlanningCell> planningCells, Dictionary<PlanningCell, List<string>> messages, bool returnOnFirstFail)
        {
            var planningCatalogProvider = PlanningCatalogProviderForCubeAndMeasureGroups(report);
            var cube = planningCatalogProvider.GetCube(report.CubeUniqueName);
            var checkedMeasureMembers = new Dictionary<MeasureMember, List<string>>();
            // Distinct avoids validating the same measure again for every cell that uses it.
            foreach (var measureMember in planningCells.SelectMany(c => c.ExpandedTuple.OfType<MeasureMember>()).Distinct())
            {
                var measureMessages = CheckMeasureMemberForPlanningValidity(planningCatalogProvider, cube, measureMember, returnOnFirstFail);
                if (measureMessages.Any())
                    checkedMeasureMembers[measureMember] = measureMessages;
            }

            if (checkedMeasureMembers.Any())
            {
                foreach (var cell in planningCells)
                {
                    // Only the first MeasureMember of a cell's tuple is used to look up its cached
                    // messages.
                    var measureMember = cell.ExpandedTuple.OfType<MeasureMember>().FirstOrDefault();
                    if (measureMember != null && checkedMeasureMembers.TryGetValue(measureMember, out var measureMessages))
                    {
                        AddMessagesToResult(messages, cell, measureMessages);
                        if (returnOnFirstFail)
                            return false; // no point iterating over all the cells, since plan to return all messages anyway
                    }
                }
                // Returns false even when every failing cell was recorded, so the caller can stop
                // in ReturnOnFirstError mode.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns messages for a measure member whose group is not a RelatableMeasureGroup, whose
        /// table entity is neither a Table nor an ApiEntity, or whose column is calculated.
        /// </summary>
        private static List<string> CheckMeasureMemberForPlanningValidity(ICatalogProvider catalogProvider, Cube cube, MeasureMember measureMember, bool returnOnFirstFail)
        {
            var messages = new List<string>();
            // A missing or non-relatable measure group ends the check at once, because the later
            // steps need its measures and table name.
            var measureGroup = catalogProvider.MeasureGroup(cube, measureMember.MeasureGroupName) as RelatableMeasureGroup;
            if (measureGroup == null)
            {
                messages.Add("Measure group '" + measureMember.MeasureGroupName + "' of cube '" + cube.Name + "' was either not found or is not of type RelatableMeasureGroup.");
                return messages;
            }

            // The catalog measure is matched by the name part of the member's unique name.
            var measureName = measureMember.UniqueName.ToName();
            var catalogMeasure = measureGroup.Measures.First(m => m.Name == measureName);
            var columns = catalogProvider.DatabaseColumns(measureGroup.TableName);
            // The entity is taken from the first database column of the measure group's table.
            var entity = columns.First().Table;
            if (!(entity is Table) && !(entity is ApiEntity))
            {
                messages.Add("Planning input is not possible with a measure such as '" + measureMember.UniqueName + "' which is not based on a table, but based on a '" + entity.GetType().Name + "' named '" + entity.Name + "'.");
                if (returnOnFirstFail)
                    return messages;
            }

            // A calculated column ends the check in every mode, since it is the last rule.
            if (columns.First(c => c.ColumnName == catalogMeasure.ColumnName) is CalculatedColumn)
            {
                messages.Add("Planning input is not possible with a calculated measure such as '" + measureMember.UniqueName + "'.");
                return messages;
            }

            return messages;
        }

        private static void AddMessageToResult(Dictionary<PlanningCell, List<string>> result, PlanningCell planningCell, string message)
        {
            // The list for a cell is created on the first message, so cells without errors never
            // get an entry.
            if (!result.ContainsKey(planningCell))
                result[planningCell] = new List<string>();
            result[planningCell].Add(message);
        }

        private static void AddMessagesToResult(Dictionary<PlanningCell, List<string>> result, PlanningCell planningCell, IEnumerable<string> messages)
        {
            // This works like AddMessageToResult but appends a whole sequence in one call.
            if (!result.ContainsKey(planningCell))
                result[planningCell] = new List<string>();
            result[planningCell].AddRange(messages);
        }

        /// <summary>
        /// Returns the comma-joined captions of dimensions that depend on the hierarchy dimension
        /// and that appear in the tuple or have a non-empty filter selection. Returns null when
        /// there are none.
        /// </summary>
        private static string CheckHierarchyParentNodesSubmittable(OlapReport report, ParentChildHierarchy hierarchy, IEnumerable<Dimension> tupleDimensions)
        {
            string cantSubmitParentNodesDimCaptions = null;

            var hierarchyDimension = (DataDimension)hierarchy.GetDimension();
            // Attribute dimensions of the hierarchy dimension that appear in the cell tuple are
            // collected.
            var dimsDependentOnHierarchyDimension = new HashSet<Dimension>(tupleDimensions.OfType<AttributeDimension>().Where(d => d.ParentDimension == hierarchyDimension));
            // Attribute dimensions of the hierarchy dimension that only have a non-empty filter
            // selection also count.
            dimsDependentOnHierarchyDimension.UnionWith(report.Selections.SelectionDimensions().OfType<AttributeDimension>().Where(d => d.ParentDimension == hierarchyDimension && !report.Selections.GetSelection(d).IsEmpty));
            var hierarchyDimsToTake = DiscoverHierarchyDependentDimensions(report, hierarchy);
            // Tuple dimensions reachable only through the hierarchy dimension count too, as do
            // attributes of those dimensions.
            dimsDependentOnHierarchyDimension.UnionWith(tupleDimensions.Where(d => hierarchyDimsToTake.Contains(d) || (d is AttributeDimension ad && hierarchyDimsToTake.Contains(ad.ParentDimension))));

            if (dimsDependentOnHierarchyDimension.Any())
            {
                cantSubmitParentNodesDimCaptions = dimsDependentOnHierarchyDimension.Select(d => d.Caption).JoinNonNullOrWhitespace(", ");
            }

            return cantSubmitParentNodesDimCaptions;
        }

        /// <summary>
        /// Collects schema dimensions that the cube can reach only through the hierarchy dimension.
        /// A linked catalog dimension counts when every link path to it passes through the
        /// hierarchy dimension.
        /// </summary>
        private static HashSet<Dimension> DiscoverHierarchyDependentDimensions(OlapReport report, ParentChildHierarchy hierarchy)
        {
            var result = new HashSet<Dimension>();
            var planningCatalogProvider = PlanningCatalogProviderForCubeAndMeasureGroups(report);
            var cube = planningCatalogProvider.GetCube(report.CubeUniqueName);
            var hierarchyDimension = (DataDimension)hierarchy.GetDimension();
            var hierarchyCatalogDimension = (CatalogDataDimension)planningCatalogProvider.Dimension(hierarchyDimension.OriginalName ?? hierarchyDimension.Name);
            // Candidates are all catalog dimensions linked to the hierarchy dimension, directly or
            // recursively.
            var allLinkedDims = planningCatalogProvider.DiscoverLinkedDimensionsRecursive(hierarchyCatalogDimension);

            var comparer = new LambdaComparer<DimensionLink>((a, b) => a.TargetDimensionName == b.TargetDimensionName, a => a.TargetDimensionName.GetHashCode());
            // These are the same target-name-deduplicated cube links that the report-level link
            // check uses.
            var distinctCubeDimLinks = cube.CubeMeasureGroups.OfType<RelatableMeasureGroup>().SelectMany(rmg => rmg.DimensionLinks).Distinct(comparer).ToList();
            foreach (var d in allLinkedDims)
            {
                var allDimPaths = planningCatalogProvider.FindAllLinksToDimension(distinctCubeDimLinks, d.OriginalName ?? d.Name);
                // A dimension is kept only if each of its paths has a link targeting the hierarchy
                // dimension's catalog name.
                var hasHierarchyDimension = allDimPaths.All(path => path.Any(dl => dl.TargetDimensionName == hierarchyCatalogDimension.Name));
                if (hasHierarchyDimension)
                {
                    // The schema dimension is resolved from the DimensionName of the last link in
                    // the first path.
                    var dim = report.Schema.GetDimension(report.CubeUniqueName, allDimPaths.First().Last().DimensionName.ToUniqueName());
                    result.Add(dim);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks a single expanded tuple for calculated members, rollups, a measure, a
        /// planning-capable connection and scenario rules. When returnOnFirstFail is true, the
        /// scenario checks run only if no earlier rule failed.
        /// </summary>
        private static List<string> CheckCellTupleForPlanningValidity(OlapReport report, Dictionary<string, PlanningScenario> scenariosByCode, IEnumerable<Guid> userGroupIds, OlapTuple cellTuple, bool returnOnFirstFail)
        {
            var messages = new List<string>();

            // Cannot have any calculated members (unless the Calculation Owner is SystemHierarchy)
            var calculatedMembers = cellTuple.OfType<CalculatedMember>().Where(c => c.Owner != CalculationOwner.SystemHierarchy);
            // Calculated members owned by SystemHierarchy were filtered out above, so only other
            // owners are reported.
            if (calculatedMembers.Any())
            {
                var calcMemberNames = calculatedMembers.Select(m => m.Name).JoinNonNullOrWhitespace(", ");
                messages.Add("Planning input is not possible with calculated members such as " + calcMemberNames + ".");
                if (returnOnFirstFail)
                    return messages;
            }

            // Rollup members are not allowed
            if (cellTuple.OfType<RollupMember>().Any())
            {
                // Any RollupMember in the tuple means the cell is a subtotal or grand total.
                messages.Add("Planning input is not possible in subtotal or grand total rows or columns.");
                if (returnOnFirstFail)
                    return messages;
            }

            // Must be a valid measure
            if (cellTuple.Cast<Member>().FirstOrDefault(m => m.Dimension is MeasuresDimension) == null)
            {
                // The member is matched by the dimension type MeasuresDimension, not by the
                // MeasureMember type.
                messages.Add("Could not find a Measure member for that cell: the Measures dimension must either be in the rows or columns, or be filtered to a single member.");
                if (returnOnFirstFail)
                    return messages;
            }

            // The as cast also gives null for a connection-dimension member that is not a
            // ConnectionMember, and that case gets the same message.
            var connectionMember = cellTuple.Cast<Member>().FirstOrDefault(m => m.Dimension is ConnectionDimension) as ConnectionMember;
            if (connectionMember == null)
            {
                messages.Add("Could not find a Connection member for that cell: the Connection dimension must either be in the rows or columns, or be filtered to a single member.");
                if (returnOnFirstFail)
                    return messages;
            }
            else if (IocContainer.Instance.Get<IDataProviderCollection>().Get(connectionMember).PlanningDataProvider == null)
            {
                // The connection member is present, but its data provider has no planning data
                // provider.
                messages.Add("The member '" + connectionMember.UniqueName.ToName() + "' of the " + connectionMember.Dimension.Caption + " dimension for this cell does not have planning configured.");
                if (returnOnFirstFail)
                    return messages;
            }

            // Scenario messages are appended after the general ones.
            var scenarioErrors = CheckScenarioForCellTuple(report, scenariosByCode, userGroupIds, cellTuple, returnOnFirstFail);
            messages.AddRange(scenarioErrors);
            return messages;
        }

        /// <summary>
        /// Checks the tuple's first PlanningScenarioMember against the scenario definitions, limit
        /// dimensions and user scopes. A tuple with no scenario member produces no messages.
        /// </summary>
        private static List<string> CheckScenarioForCellTuple(OlapReport report, Dictionary<string, PlanningScenario> scenariosByCode, IEnumerable<Guid> userGroupIds, OlapTuple cellTuple, bool returnOnFirstFail)
        {
            var messages = new List<string>();
            var scenario = cellTuple.OfType<PlanningScenarioMember>().FirstOrDefault();
            if (scenario != null)
            {
                // The ERP member returns at once in every mode, because no scenario definition
                // applies to it.
                if (PlanningScenarioDimension.IsERPPlanningScenarioMember(scenario))
                {
                    messages.Add("The Scenario member for that cell represents the ERP, not a planning scenario.");
                    return messages;
                }
                // The code value is read as a string so it matches the string keys of
                // scenariosByCode.
                var scenarioCode = scenario.CodeValue.GetValueAsString();
                if (!scenariosByCode.TryGetValue(scenarioCode, out var planningScenario))
                {
                    messages.Add("Could not find a planning scenario definition which has the code '" + scenarioCode + "'.");
                    if (returnOnFirstFail)
                        return messages;
                }
                else if (!planningScenario.AllowSubmission)
                {
                    messages.Add("The scenario with code '" + planningScenario.Code + "' is not allowing submission at this time.");
                    if (returnOnFirstFail)
                        return messages;
                }

                // Limit dimensions are checked whenever a definition was found, including one that
                // does not allow submission, so ReturnAllErrorsForAllCells can report both.
                var limitDimensionMessage = planningScenario != null ? CheckScenarioLimitDimensions(report, planningScenario, cellTuple) : null;
                if (!String.IsNullOrEmpty(limitDimensionMessage))
                {
                    messages.Add(limitDimensionMessage);
                    if (returnOnFirstFail)
                        return messages;
                }

                // Scopes apply only when the scenario defines at least one. With no definition or
                // no scopes, every user may submit.
                if (planningScenario?.Scopes != null && planningScenario.Scopes.Any())
                {
                    var typedTuple = new TypedOlapTuple<Member>(cellTuple.Elements.Cast<Member>());
                    // The cell passes when some scope shares a user group with the caller and its
                    // selection contains the tuple. Variables are compared by effective member,
                    // and dimensions missing from the tuple are treated as optional.
                    bool memberMustBeInScopes = planningScenario.Scopes.Any(s => s.UserGroupIds.Any(id => userGroupIds.Contains(id)) && s.Selection.ContainsMembers(typedTuple, RelatedMemberVariableComparison.EffectiveMember, MissingDimensionHandling.Optional));
                    if (!memberMustBeInScopes)
                    {
                        messages.Add("Submission restrictions for scenario '" + planningScenario.Code + "' do not include this cell for the current user.");
                        return messages;
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Returns null unless the scenario has both LimitDimensions and DimensionsLimited set and
        /// the tuple's dimensions differ from scenario.Dimensions. Otherwise it returns one message
        /// describing the missing and extra dimensions.
        /// </summary>
        private static string CheckScenarioLimitDimensions(OlapReport report, PlanningScenario scenario, OlapTuple cellTuple)
        {
            string scenarioLimitTuple = null;
            if (scenario.LimitDimensions && scenario.DimensionsLimited)
            {
                // Only data and lookup dimensions are compared, and the scenario dimension itself
                // is excluded.
                var cellTupleDims = cellTuple.Cast<Member>().Select(m => m.Dimension).Where(d => (d is DataDimension || d is LookupDimension) && !(d is PlanningScenarioDimension)).ToList();
                if (!cellTupleDims.AreEquivalentRegardlessOfOrder(scenario.Dimensions))
                {
                    var missingDimsScenarioTuple = scenario.Dimensions.Except(cellTupleDims).ToList();
                    // Names are replaced by schema captions where the lookup succeeds, sorted
                    // case-insensitively, and joined into a readable list by Humanizer.
                    var missingDimsScenarioDimsString = missingDimsScenarioTuple.Select(d => report.Schema.GetDimension(report.CubeUniqueName, d.UniqueName)).ToList().Select((d, i) => d == null ? missingDimsScenarioTuple[i].Name : d.Caption).OrderBy(s => s.ToUpperInvariant()).Humanize();
                    var extraDimsCellTuple = cellTupleDims.Except(scenario.Dimensions).ToList();
                    var extraDimsCellTupleString = extraDimsCellTuple.Select(d => report.Schema.GetDimension(report.CubeUniqueName, d.UniqueName)).ToList().Select((d, i) => d == null ? extraDimsCellTuple[i].Name : d.Caption).OrderBy(s => s.ToUpperInvariant()).Humanize();
                    // Example: if the scenario needs Region and the cell has Product instead, both
                    // lists are non-empty and the message says to include Region and not include
                    // Product.
                    if (missingDimsScenarioDimsString.Length > 0 && extraDimsCellTupleString.Length > 0)
                        scenarioLimitTuple = "The planning scenario '" + scenario.Code + "' in this planning cell requires that the dimensions across, down, or filtered include " + missingDimsScenarioDimsString + ", and do not include " + extraDimsCellTupleString + ".";
                    else if (missingDimsScenarioDimsString.Length > 0)
                        scenarioLimitTuple = "The planning scenario '" + scenario.Code + "' in this planning cell requires that the dimensions across, down, or filtered include " + missingDimsScenarioDimsString + ".";
                    else if (extraDimsCellTupleString.Length > 0)
                        scenarioLimitTuple = "The planning scenario '" + scenario.Code + "' in this planning cell requires that the dimensions across, down, or filtered do not include " + extraDimsCellTupleString + ".";
                }
            }

            return scenarioLimitTuple;
        }

        /// <summary>
        /// Checks the cell's member of the active parent-child hierarchy. Label rows, calculated
        /// nodes and non-submittable nodes are rejected. An aggregation node is also rejected when
        /// dependent dimensions are in play. Each rule returns at once with one message.
        /// </summary>
        private static List<string> CheckCellTupleForPlanningValidityWithHierarchy(ParentChildHierarchy hierarchy, string cantSubmitParentNodesDimCaptions, OlapTuple cellTuple, bool returnOnFirstFail)
        {
            var messages = new List<string>();

            // Has a member from the hierarchy
            var member = cellTuple.Cast<Member>().Where(m => m.Dimension == hierarchy.Dimension).FirstOrDefault();
            // The tuple must contain a member of the hierarchy dimension, otherwise the contract
            // fails and names the tuple's elements.
            Contract.RequiresNotNull(member, "There is an active parent-child hierarchy '" + hierarchy.Name + "' but this planning cell tuple did not contain any member from the hierarchy dimension '" + hierarchy.Dimension.Name + "': " + cellTuple.ElementUniqueNames);

            if (member is LabelMember)
            {
                messages.Add("Planning input is not possible in hierarchy label rows.");
                return messages;
            }

            // When the member has no node of its own, the node of the member that includes it is
            // used instead.
            var node = hierarchy.GetNode(member);
            if (node == null)
            {
                var includedByMember = hierarchy.IncludedBy(member);
                if (includedByMember != null) node = hierarchy.GetNode(includedByMember);
            }
            Contract.RequiresNotNull(node, "Could not find the node in hierarchy '" + hierarchy.Name + "' which corresponds to the member '" + member.UniqueName + "'.");

            // An aggregation node must be submittable. Even then, it is rejected when any
            // dependent dimension caption was found, because a parent total cannot be split across
            // those dimensions.
            if (node.NodeType == HierarchyNodeType.Aggregation)
            {
                if (node.IsSubmittable)
                {
                    if (!string.IsNullOrEmpty(cantSubmitParentNodesDimCaptions))
                    {
                        messages.Add("Planning input is not possible with a hierarchy parent node such as '" + node.Name + "' when the report includes or filters on any dimension which is dependent on the hierarchy dimension: " + cantSubmitParentNodesDimCaptions + ".");
                        return messages;
                    }
                }
                else
                {
                    messages.Add("The aggregated parent hierarchy node '" + node.Name + "' is not marked as submittable, or it has a parent or ancestor node which is submittable.");
                    return messages;
                }
            }
            else
            {
                if (node.NodeType == HierarchyNodeType.Calculated)
                {
                    messages.Add("Planning input is not possible with a calculated hierarchy node such as '" + node?.Name + "'.");
                    return messages;
                }

                // A non-aggregation node that is not submittable is reported with the member's
                // code value.
                if (!node.IsSubmittable)
                {
                    messages.Add(string.Format("The hierarchy member '{0}' has a parent or ancestor node which is submittable.", member.CodeValue));
                    return messages;
                }
            }

            // An empty list means the hierarchy position accepts input.
            return messages;
        }
    }
}
