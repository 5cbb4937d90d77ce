/*
 * Writes edited planning values back to the planning database after checking the report and every
 * cell's expanded tuple, throwing a warning-level PlanningException on the first report problem or
 * on any cell problems. Cells are grouped by their connection member. For each group it infers
 * missing members, copies the needed master data into planning dimension twin tables through merge
 * queries, and inserts header and fact rows. The cells' ExpandedTuple collections are shared,
 * mutable state: inferred members and header reference members are added to them in place, and the
 * fact-row step later reads them back. The dimension step must run first, because it returns the
 * table info the header and fact steps look up. After every group is written, scenarios flagged to
 * limit dimensions get their dimension list fixed.
 */
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Between;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Planning;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.Planning;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Planning;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using Humanizer;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CatalogDataDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;
using MemberCaption = QuasaRia.Core.Reports.Olap.Captions.MemberCaption;
using PlanningScenarioDimension = QuasaRia.Core.Olap.Elements.Dimensions.Planning.PlanningScenarioDimension;
using DataDimension = QuasaRia.Core.Olap.Elements.Dimensions.DataDimension;
using Dimension = QuasaRia.Core.Olap.Elements.Dimensions.Dimension;

namespace QuasaRia.UI.WPF.Services
{
    /// <summary>
    /// Keeps no per-submission state in fields; intermediate results pass between methods as
    /// parameters and through the mutated cell tuples.
    /// </summary>
    public class PlanningSubmissionService
    {
        /// <summary>
        /// Resolves the data provider for a connection member, which gives access to both the ERP
        /// schema and its planning data provider.
        /// </summary>
        private readonly IDataProviderCollection dataProviderCollection;
        private readonly ISecurityInfo securityInfo;
        /// <summary>
        /// Runs every schema query this class issues: inferred-member mappings, dimension master
        /// data and existing header keys.
        /// </summary>
        private readonly OlapReportRunner olapReportRunner;
        /// <summary>
        /// Executes the dimension merge procedures and the combined header and fact inserts against
        /// a planning data source.
        /// </summary>
        private readonly IPlanningDatabaseProvider planningDatabaseProvider;
        private readonly ILogger<PlanningSubmissionService> logger;

        public PlanningSubmissionService(IDataProviderCollection dataProviderCollection, ISecurityInfo securityInfo, OlapReportRunner olapReportRunner, IPlanningDatabaseProvider planningDatabaseProvider, ILogger<PlanningSubmissionService> logger)
        {
            this.dataProviderCollection = dataProviderCollection;
            this.securityInfo = securityInfo;
            this.olapReportRunner = olapReportRunner;
            this.planningDatabaseProvider = planningDatabaseProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Requires a non-null report and a non-empty cell sequence. Returns the scenario-limiting
        /// message from LimitScenarioDimensions, which is null when no scenario was limited. The
        /// cells are enumerated several times, so a lazily built sequence is re-evaluated on each
        /// pass.
        /// </summary>
        public async Task<string> SubmitPlanningValues(OlapReport report, IEnumerable<PlanningCell> planningCells)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNullOrEmpty(planningCells, nameof(planningCells));

            // The count is passed as a delegate rather than computed up front.
            logger.LogDebugOnly("Submitting planning values for {PlanningCellsCount} cells.", () => planningCells.Count());

            Stopwatch sw1 = Stopwatch.StartNew();

            // The helper stops at the first failing check; the check below turns that error into
            // an exception.
            IEnumerable<string> reportErrors = PlanningValidityHelper.CheckReportForPlanningValidity(
                report: report,
                returnOnFirstFail: true);

            // Only the first error is raised; with returnOnFirstFail set, the helper has no others
            // to offer.
            if (reportErrors.IsNullOrEmpty() == false)
                throw new PlanningException(reportErrors.First(), LogLevel.Warning);

            // This runs before the cell validity check and the grouping below, because both read
            // ExpandedTuple, which this call fills in from the report's selections and variables.
            PlanningValidityHelper.ExpandCellTuplesToIncludeSelectionsAndSubstituteVariables(report, planningCells);
            // The user's own id is appended to the group ids, so checks against this list cover
            // blocks set for the user personally as well as for their groups.
            List<Guid> allUserGroups = AuthenticationHelper.AllQuasaRiaGroups(securityInfo.ClaimsPrincipal).ToList();
            allUserGroups.Add(securityInfo.UserId);
            // An empty or null result means no cell is blocked; any entry stops the whole
            // submission before anything is written.
            IDictionary<PlanningCell, List<string>> blocksOrErrorsByCell = PlanningValidityHelper.CheckCellTuplesForPlanningValidity(report, allUserGroups, planningCells, PlanningValidityHelper.CheckCellTuplesForPlanningValidityMode.SkipToNextCellOnFirstError);

            if (blocksOrErrorsByCell.IsNullOrEmpty() == false)
            {
                // Messages from all cells are flattened and de-duplicated, and at most five are
                // shown. For example, 40 cells that share one block message and three other
                // distinct messages produce a four-line error.
                throw new PlanningException(
                    blocksOrErrorsByCell
                        .SelectMany(kvp => kvp.Value)
                        .Distinct()
                        .Take(5)
                        .JoinNonNullOrWhitespace(Environment.NewLine),
                    LogLevel.Warning
                );
            }

            // Group by connection member
            IEnumerable<IGrouping<ConnectionMember, PlanningCell>>
                cellsByConnectionMember = planningCells.GroupBy(c => (ConnectionMember)c.ExpandedTuple.Member(report.ConnectionDimension));

            // Each group covers one ERP connection. Groups are processed in turn, and a failure in
            // a later group leaves earlier groups' writes in place.
            foreach (IGrouping<ConnectionMember, PlanningCell> cells in cellsByConnectionMember)
            {
                // The connection member is the grouping key, so every cell in the group resolves
                // to this same provider.
                IDataProvider erpDataProvider = dataProviderCollection.Get(cells.Key);
                IPlanningDataProvider planningDataProvider = erpDataProvider.PlanningDataProvider;

                // Should never actually occur since we should only be showing planning reports where at least one ERP has planning enabled
                if (planningDataProvider == null)
                    throw new PlanningException("Planning cells included a connection member '" + cells.Key.UniqueName + "' which has no associated planning data provider.");

                // The cube is looked up in this ERP's catalog, because the same cube name can map
                // to different tables in different ERPs.
                Cube cube = erpDataProvider.CatalogProvider.GetCube(report.CubeUniqueName);

                // For any dimensions we are told to infer missing members for, add them to all the cells
                IEnumerable<DimensionMapping> dimensionsToInferMissingMembersFor = cube.PlanningProperties?.DimensionsToInferMissingMembersFor ?? Enumerable.Empty<DimensionMapping>();

                // Mappings run one after another, so members inferred by an earlier mapping are
                // already in the tuples when a later mapping checks which dimensions are present.
                foreach (DimensionMapping mapping in dimensionsToInferMissingMembersFor)
                {
                    // Inferred members are added only to the cells of the current connection
                    // group.
                    await AddInferredMembersToCellTuples(erpDataProvider, report, cells, mapping);
                }

                // Put any needed records in the dimension tables, then the header table and the fact tables
                var tableInfoByDimName = await InsertPlanningDimensionTableRecords(erpDataProvider, report, cube, cells);
                // This step must come after the dimension step: it uses the returned table info,
                // whose attribute values are filled during that step, to translate members into
                // column values.
                await InsertPlanningHeaderAndFactRecordsAsync(planningDataProvider, report, cube, tableInfoByDimName, cells);
            }

            // Runs once over all cells after every connection group has been written; it is not
            // reached if any group throws.
            string message = await LimitScenarioDimensions(report, planningCells);

            // The elapsed time covers validation, every group's queries and writes, and scenario
            // limiting.
            logger.LogInformation($"Submitted planning values for {planningCells.Count()} cells in {sw1.ElapsedMilliseconds} ms.");

            return message;
        }

        /// <summary>
        /// For each distinct scenario in the cells whose LimitDimensions flag is set and whose
        /// dimensions are not yet limited, replaces its dimension list with the data and lookup
        /// dimensions the submission used and saves the scenario. Returns a message naming the
        /// limited scenarios and those dimensions, or null when none were limited.
        /// </summary>
        public async Task<string> LimitScenarioDimensions(OlapReport report, IEnumerable<PlanningCell> planningCells)
        {
            string message = null;
            // The client service is resolved from the global IoC container instead of being
            // injected through the constructor.
            PlanningClientService planningClientService = IocContainer.Instance.Get<PlanningClientService>();
            List<PlanningScenario> scenariosLimited = new List<PlanningScenario>();
            IEnumerable<PlanningScenario> scenarios = report.PluginManager.Get<PlanningPlugin>().PlanningScenarios();
            // Takes the first scenario member from each cell's tuple; First throws if a cell has
            // none. Distinct collapses cells that share a scenario, so each scenario is considered
            // once.
            List<PlanningScenarioMember> scenarioMembers =
                planningCells.Select(c => c.ExpandedTuple.First(m => m is PlanningScenarioMember))
                    .Distinct()
                    .Cast<PlanningScenarioMember>()
                    .ToList();

            // The dimension set comes from the first cell alone, so every cell is treated as
            // having the same dimensions.
            IEnumerable<Dimension> expTupleDims = planningCells.First().ExpandedTuple.Cast<Member>().Select(m => m.Dimension);

            // The inferred members of the first cell are read here. They are filled by
            // AddInferredMembersToPlanningCells, so this method is called after those members have
            // been added.
            IEnumerable<Dimension> inferredMemberDims = planningCells.First().InferredMembers.Select(m => m.Dimension);

            // Dimensions added by inference are removed, and only data and lookup dimensions other
            // than the scenario dimension are kept. For example, tuple dimensions {Account, Dept,
            // Flow, Scenario, Measures} with Flow inferred give {Account, Dept}, if those two are
            // data dimensions.
            List<Dimension> limitDimensions =
                expTupleDims.Except(inferredMemberDims).Where(d => (d is DataDimension || d is LookupDimension)
                                                                   && !(d is PlanningScenarioDimension)).ToList();

            foreach (PlanningScenarioMember scenarioMem in scenarioMembers)
            {
                string memberCode = scenarioMem.CodeValue.GetValueAsString();
                // The scenario is matched by comparing its Code with the member's code rendered as
                // a string.
                PlanningScenario scenario = scenarios.FirstOrDefault(s => s.Code == memberCode);

                // DimensionsLimited is set below, so a scenario is limited once; later submissions
                // find it set and leave the dimension list alone.
                if (scenario.LimitDimensions == true && scenario.DimensionsLimited == false)
                {
                    logger.LogDebugOnly("Limiting planning scenario '{code}' to dimensions: {dims}",
                        () => scenario.Code, () => string.Join(", ", limitDimensions.Select(d => d.UniqueName)));
                    scenario.Dimensions.Clear();
                    scenario.Dimensions.AddRange(limitDimensions);
                    scenario.DimensionsLimited = true;
                    scenariosLimited.Add(scenario);
                    // The in-memory change is made first and then saved, one scenario at a time.
                    await planningClientService.UpdateScenario(scenario);
                }
            }

            if (scenariosLimited.Any())
            {
                // The singular wording names the one scenario. Otherwise Humanizer joins the
                // quoted codes into an English list, for example 'A', 'B' and 'C'.
                message = scenariosLimited.Count == 1
                         ? $"This submission to planning scenario '{scenariosLimited.First().Code}' has included these dimensions:" +
                           Environment.NewLine
                         : $"This submission to planning scenarios {scenariosLimited.Humanize(s => $"'{s.Code}'")} has included these dimensions:" +
                           Environment.NewLine;

                // Dimension captions are sorted without regard to case by comparing their
                // upper-invariant forms, then joined with commas.
                message += $"{string.Join(", ", limitDimensions.Select(d => d.Caption).OrderBy(s => s.ToUpperInvariant()))}{Environment.NewLine}Future submissions will require these specific dimensions unless you edit the scenario in the Planning Scenarios dialog.";
            }

            return message;
        }

        /// <summary>
        /// Fills in members of value and target dimensions that the cells lack, derived from the
        /// members they have on key dimensions. The mapping comes from an ERP query of the key and
        /// value dimensions together. It returns without changes if a named dimension is missing
        /// from this ERP's schema, if the tuples lack a key dimension, or if no value or target
        /// dimension is missing.
        /// </summary>
        private async Task AddInferredMembersToCellTuples(IDataProvider erpDataProvider, OlapReport report, IEnumerable<PlanningCell> planningCells, DimensionMapping mapping)
        {
            IEnumerable<string> keyDimensionNames = mapping.KeyDimensionNames;
            IEnumerable<string> valueDimensionNames = mapping.ValueDimensionNames;
            IEnumerable<string> targetDimensionNames = mapping.TargetDimensionNames;

            // Names are resolved in this ERP's schema; a name with no match gives null, which the
            // check below catches.
            List<Dimension> keyDimensions = keyDimensionNames.Select(n => erpDataProvider.Schema.GetDimension(report.CubeUniqueName, n)).ToList();
            List<Dimension> valueDimensions = valueDimensionNames.Select(n => erpDataProvider.Schema.GetDimension(report.CubeUniqueName, n)).ToList();
            List<Dimension> targetDimensions = targetDimensionNames.Select(n => erpDataProvider.Schema.GetDimension(report.CubeUniqueName, n)).ToList();

            if (keyDimensions.Any(d => d == null)
                || valueDimensions.Any(d => d == null)
                || targetDimensions.Any(d => d == null))
            {
                logger.LogDebugOnly(() => $"Not adding any inferred members because at least one of these dimensions was not available in the schema: {keyDimensionNames.Concat(valueDimensionNames).Concat(targetDimensionNames).JoinNonNullOrWhitespace(", ")}.");
                return;
            }

            var cellTuples = planningCells.Select(p => p.ExpandedTuple).ToList();
            // Dimension presence is judged from the first cell's tuple, and the same set is
            // assumed for every cell in the group.
            HashSet<Dimension> tupleDims = new HashSet<Dimension>(cellTuples.First().Cast<Member>().Select(m => m.Dimension));

            if (!keyDimensions.All(d => tupleDims.Contains(d)))
            {
                logger.LogDebugOnly(() => $"Not adding any inferred members because the cell tuples do not include all key dimensions ({keyDimensionNames.JoinNonNullOrWhitespace(", ")}).");
                return;
            }

            // The method proceeds when at least one value or target dimension is absent. For
            // example, with value {Account} and target {Flow}, a tuple holding Account but not
            // Flow still gets inferred Flow members.
            if (!valueDimensions.Union(targetDimensions).Any(d => !tupleDims.Contains(d)))
            {
                logger.LogDebugOnly(() => $"Not adding any inferred members because the cell tuples already include all value and target dimensions ({valueDimensionNames.Union(targetDimensionNames).JoinNonNullOrWhitespace(", ")}).");
                return;
            }

            logger.LogDebugOnly(() => $"Started adding inferred members for dimensions {valueDimensionNames.JoinNonNullOrWhitespace(", ")} for {cellTuples.Count} planning cell tuples based on key dimensions {keyDimensionNames.JoinNonNullOrWhitespace(", ")}.");

            // ErpOnly restricts the scenario dimension to the ERP scenario member, so the mapping
            // is read from ERP data rather than from earlier planning submissions.
            OlapReportSpec reportSpec = CreateReportSpecForDimensionQueries(report, cellTuples, erpDataProvider.ConnectionMember, OlapReportSpec.InclusionMode.ErpOnly);
            // Build a mapping from key members to value members
            var keyToMembers = await BuildInferredMembersMapping(reportSpec, keyDimensions, valueDimensions);
            AddInferredMembersToPlanningCellTuples(planningCells, mapping, keyDimensions, valueDimensions, targetDimensions, keyToMembers);

            logger.LogDebugOnly(() => $"Finished adding inferred members for dimensions {valueDimensionNames.JoinNonNullOrWhitespace(", ")} for {cellTuples.Count} planning cell tuples based on dimensions {keyDimensionNames.JoinNonNullOrWhitespace(", ")}.");
        }

        /// <summary>
        /// Adds the key dimensions and then the value dimensions as down-axis columns with code
        /// captions, runs the query, and maps each row's key-member codes to its value members.
        /// Values are read by column position, so the key-then-value order of the columns is what
        /// makes the indexes below line up. When two rows share a key, the later row replaces the
        /// earlier one.
        /// </summary>
        private async Task<Dictionary<string, TypedOlapTuple<Member>>> BuildInferredMembersMapping(OlapReportSpec reportSpec, IEnumerable<Dimension> keyDimensions, IEnumerable<Dimension> valueDimensions)
        {
            foreach (Dimension dimension in keyDimensions.Concat(valueDimensions))
            {
                reportSpec.DownAxisDimensions.Add(dimension);
                OlapTuple olapTuple = new OlapTuple { dimension };
                reportSpec.DownColumnDefinitions.Add(new ColumnDefinition { Tuple = olapTuple });
                reportSpec.MemberCaptions.Add(olapTuple, new MemberCaption { CaptionType = CaptionType.Code });
            }

            // ColumnDefinitions is rebuilt from Down then Across. The across definitions were
            // cleared by CreateReportSpecForDimensionQueries, so in effect only the columns just
            // added remain, in that order.
            reportSpec.ColumnDefinitions.Clear();
            reportSpec.ColumnDefinitions.AddRange(reportSpec.DownColumnDefinitions);
            reportSpec.ColumnDefinitions.AddRange(reportSpec.AcrossColumnDefinitions);

            logger.LogDebugOnly(() => "Running report to retrieve mapping for inferred members.");

            Stopwatch sw = Stopwatch.StartNew();
            OlapQueryResult queryResult = await olapReportRunner.GetReportDataAsync(reportSpec, new NullNotifyProgress(), new ThreadCancellationToken());

            logger.LogDebugOnly(() => $"Retrieved {queryResult.SizeOfResult} rows for dimensions {keyDimensions.Concat(valueDimensions).Select(d => d.UniqueName).JoinNonNullOrWhitespace(", ")} in {sw.ElapsedMilliseconds} ms.");

            var keyToMembers = new Dictionary<string, TypedOlapTuple<Member>>();
            foreach (ResultsRowView row in queryResult.ResultsView)
            {
                var keyMembers = new List<Member>();
                int i = 0;

                foreach (Dimension dimension in keyDimensions)
                {
                    // The first keyDimensions.Count cells of the row hold key members. For
                    // example, with two key dimensions and one value dimension, cells 0 and 1 are
                    // keys and cell 2 is the value.
                    Member member = (Member)row[i].Tuple[0];
                    keyMembers.Add(member);
                    i++;
                }

                var valueMembers = new TypedOlapTuple<Member>();
                foreach (Dimension dimension in valueDimensions)
                {
                    // The index continues from where the key loop stopped, so value members come
                    // from the remaining cells in valueDimensions order.
                    Member member = (Member)row[i].Tuple[0];
                    valueMembers.Add(member);
                    i++;
                }

                // The key is built from member codes in keyDimensions order;
                // AddInferredMembersToPlanningCellTuples builds its lookup key the same way so the
                // two match.
                string key = PlanningHelper.KeyForMembersBasedOnCodes(keyMembers);
                keyToMembers[key] = valueMembers;
            }

            return keyToMembers;
        }

        /// <summary>
        /// For each cell, looks up its key-dimension member codes in the mapping; cells with no
        /// match are left unchanged. For each value dimension reference, it adds either the value
        /// member itself or, when a target is named, a member of the target dimension built from
        /// the value member. Added members are recorded in InferredMembers as well, which is how
        /// LimitScenarioDimensions leaves them out.
        /// </summary>
        private static void AddInferredMembersToPlanningCellTuples(IEnumerable<PlanningCell> planningCells, DimensionMapping mapping, IEnumerable<Dimension> keyDimensions, IEnumerable<Dimension> valueDimensions, IEnumerable<Dimension> targetDimensions, Dictionary<string, TypedOlapTuple<Member>> keyToMembers)
        {
            foreach (PlanningCell cell in planningCells)
            {
                // First throws if the cell lacks a key dimension, although only the first cell's
                // tuple was checked for key dimensions.
                string cellKey = PlanningHelper.KeyForMembersBasedOnCodes(keyDimensions.Select(d => cell.ExpandedTuple.Cast<Member>().First(m => m.Dimension == d)));
                if (!keyToMembers.TryGetValue(cellKey, out TypedOlapTuple<Member> allValueMembers))
                    continue;

                // Add any value members and/or target members which aren't already in the tuple to the tuple
                foreach (ValueDimensionReference valueDimensionReference in mapping.ValueDimensions)
                {
                    string valueDimensionName = valueDimensionReference.DimensionName;
                    // A reference may give either the unique name or the plain name of the
                    // dimension.
                    Dimension valueDimension = valueDimensions.First(d => d.UniqueName == valueDimensionName || d.Name == valueDimensionName);
                    string targetDimensionName = valueDimensionReference.Target;

                    if (string.IsNullOrEmpty(targetDimensionName))
                    {
                        // Add a value dimension member if the tuple doesn't already include a member from this value dimension
                        if (!cell.ExpandedTuple.Cast<Member>().Any(m => m.Dimension == valueDimension))
                        {
                            // The value member comes from the mapping row whose key codes matched
                            // this cell.
                            Member member = allValueMembers.Member(valueDimension);
                            cell.ExpandedTuple.Add(member);
                            cell.InferredMembers.Add(member);
                        }
                    }
                    else
                    {
                        Dimension targetDimension = targetDimensions.First(d => d.UniqueName == targetDimensionName || d.Name == targetDimensionName);

                        // Add a target ("balancing") dimension member if the tuple doesn't already include a member from this target dimension
                        if (!cell.ExpandedTuple.Cast<Member>().Any(m => m.Dimension == targetDimension))
                        {
                            // e.g., we have a member of Account.Revenue; determine an equivalent member in the FC_Flow dimension
                            Member valueMem = allValueMembers.Member(valueDimension);

                            // The target member is created outside the database, with the value
                            // member's code and evaluated caption. For example, a value member
                            // with code 4000 yields a target member whose code is also 4000.
                            Member targetMem = targetDimension.CreateNonDatabaseMember(valueMem.CodeValue, valueMem.EvaluateMemberCaption());

                            cell.ExpandedTuple.Add(targetMem);
                            cell.InferredMembers.Add(targetMem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Populate the needed dimension tables.
        /// </summary>
        /// <remarks>
        /// <para>Example: for FC_AccountDepartmentFX and FC_AccountDepartment, populate FC_AccountDepartment from data in the Account and Dept master tables and the ERP.</para>
        /// <para>Example: for FC_BS we need Account, Department, Project, BookingEntity, IntercompanyPartner, Company, CostCenter, Flow, Type, BusinessUnit, Product, Resource, and IntercoBS.</para>
        /// </remarks>
        private async Task<Dictionary<string, PlanningTableInfo>> InsertPlanningDimensionTableRecords(IDataProvider erpDataProvider, OlapReport report, Cube cube, IEnumerable<PlanningCell> planningCells)
        {
            // The provider is cast to the concrete type; a provider of another type makes the cast
            // throw before the null check is reached.
            PlanningDataProvider planningDataProvider = (PlanningDataProvider)erpDataProvider.PlanningDataProvider;
            Contract.RequiresNotNull(planningDataProvider, nameof(planningDataProvider));

            logger.LogDebugOnly(() => $"Generating merge queries for planning dimension table records for {planningCells.Count()} cells.");

            var tableInfoByDimName = new Dictionary<string, PlanningTableInfo>();
            // Pairs of twin-table entity and rows are collected across all dimensions and merged
            // in one call after the loop, so a failure partway through writes no dimension
            // records.
            List<System.Tuple<Entity, DataTable>> mergeProcedureItems = new List<System.Tuple<Entity, DataTable>>();
            List<OlapTuple> cellTuples = planningCells.Select(p => p.ExpandedTuple).ToList();
            // A single spec is shared by every dimension below; PrepareReportSpecForDimension
            // clears and refills its down axis for each one, while the selections built here stay
            // the same.
            OlapReportSpec reportSpec = CreateReportSpecForDimensionQueries(report, cellTuples, erpDataProvider.ConnectionMember, OlapReportSpec.InclusionMode.ErpOnly);

            logger.LogDebugOnly(() => $"Report spec selections for all dim tables: {reportSpec.Selections.OfType<SingleDimensionSelection>().SelectMany(s => s.SelectedMembers).Select(m => m.UniqueName).JoinNonNullOrWhitespace(", ")}");

            // Covers the dimensions of all cell tuples plus the data dimensions that lookup
            // dimensions and prerequisites need, not only those shown in the report.
            UniqueList<DataDimension> dataDimensions = DetermineDimensionsToPopulate(erpDataProvider, reportSpec, cube, cellTuples);

            // The active hierarchy will affect some of the data we retrieve, e.g., for parent columns/attributes, header ref columns/attributes, '*_Child' members
            Hierarchy activeHierarchy = report.PluginManager.GetIfExists<HierarchiesPlugin>()?.ActiveHierarchy();
            // This is null when the hierarchies plugin is absent, no hierarchy is active, or the
            // active hierarchy is not parent-child.
            ParentChildHierarchy parentChildHierarchy = activeHierarchy as ParentChildHierarchy;

            foreach (DataDimension dataDimension in dataDimensions)
            {
                // Table info may put a substitute dimension into the ERP data provider; the
                // finally block below removes it.
                PlanningTableInfo tableInfo = PlanningHelper.PlanningTableInfoForDimension(planningDataProvider, erpDataProvider, cube, dataDimension, parentChildHierarchy);

                logger.LogDebugOnly(() => $"Planning table info {tableInfo.Summary()}.");

                // The finally block runs on continue and on throw as well, so a substitute
                // dimension does not stay in the provider after its iteration.
                try
                {
                    // Ignored dimensions are left out of tableInfoByDimName, so the fact and
                    // header steps find no table info for them.
                    if (tableInfo.IgnoreDimensionForPlanning)
                    {
                        logger.LogDebugOnly(() => $"Dimension {dataDimension.UniqueName} is marked ignore for this procedure.");
                        continue;
                    }

                    // Track the table info (substitute dimensions, where relevant, have been updated for this) for use in fact table records.
                    tableInfoByDimName[dataDimension.Name] = tableInfo;

                    // This is the report-level selection for the dimension, if one exists; it is
                    // used only in the skip test below.
                    SingleDimensionSelection dimSelection = reportSpec.Selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimension == dataDimension);
                    Member singleMember = dimSelection?.SelectedMembers.FirstOrDefault();
                    // When there is no selection, singleMember is null, none of the type tests
                    // match, and the flag is true, so this clause of the skip test cannot apply.
                    bool hasNonNullSpecificSingleMember = !(singleMember is NullMember || singleMember is EmptyStringMember || singleMember is CalculatedMember);

                    // Confirm we actually need to query for this dimension
                    List<Member> selectedMembers = cellTuples.Select(t => t.OfType<Member>().FirstOrDefault(m => m.Dimension == dataDimension)).Where(m => m != null).Distinct().ToList();
                    // If you are selecting e.g. Entity from report filter, you will still get a cell tuple for the Entity member in here for aggregate data objects, e.g., LE_DataValues
                    bool actualMembersExist = selectedMembers.Count != 1 || !(selectedMembers.First() is NullMember);
                    // All returns true for an empty list, so a dimension no cell tuple uses is
                    // also skipped by this test.
                    bool allCalculatedMembers = selectedMembers.All(m => m is CalculatedMember); // e.g., [Total] members unless you have changed the default to no collapsed [Total] members
                    // Skipped dimensions keep their table info entry but get no twin-table rows.
                    if (allCalculatedMembers || !actualMembersExist || (dimSelection != null && dimSelection.SelectedMembers.Count() == 1 && !dimSelection.Negate && !hasNonNullSpecificSingleMember))
                    {
                        // If there is just one selection (or none in the tuples) and it is the Null member or we are hiding the [Total] member then skip querying this dimension when updating the planning data in the ERP
                    }
                    else
                    {
                        // The down axis is reset for this dimension: the dimension itself plus the
                        // attribute columns the twin table needs, each shown by code.
                        PrepareReportSpecForDimension(reportSpec, dataDimension, tableInfo);

                        logger.LogDebugOnly(() => $"Running report for data dimension {dataDimension.Name}.");

                        Stopwatch sw2 = Stopwatch.StartNew();
                        OlapQueryResult queryResult = await olapReportRunner.GetReportDataAsync(reportSpec, new NullNotifyProgress(), new ThreadCancellationToken());
                        // A dimension that passed the skip test must return master data, and zero
                        // rows aborts the whole submission before any merge has run.
                        int rowCount = queryResult.RawDataGrid.RowCount;

                        logger.LogDebugOnly(() => $"Report for data dimension {dataDimension.Name} returned {rowCount} rows in {sw2.ElapsedMilliseconds} ms.");

                        if (rowCount > 0)
                        {
                            // Prepare the DataTable to insert records from the ERP.
                            DataTable dataTable = PlanningHelper.CreateDataTableToPopulatePlanningTwinTableForDimension(planningDataProvider.PlanningCatalogProvider, tableInfo, queryResult);

                            // Merge in the new records to the planning table twin
                            mergeProcedureItems.Add(System.Tuple.Create(tableInfo.Entity, dataTable));
                        }
                        else
                        {
                            throw new PlanningException("Planning: querying master data of dimension '" + dataDimension.UniqueName + "' returned no rows.");
                        }
                    }
                }
                finally
                {
                    // The substitute dimension is removed after its query, while
                    // tableInfoByDimName keeps the table info for the later steps.
                    PlanningHelper.RemoveSubstituteDimensionFromDataProvider(erpDataProvider, tableInfo);
                }
            }

            // Now actually do the update to the twin planning tables
            if (mergeProcedureItems.Any())
            {
                logger.LogDebugOnly(() => $"Add/Update planning dimension table records for {planningCells.Count()} cells.");

                Stopwatch sw1 = Stopwatch.StartNew();

                // All collected merges run in this single call against the planning data source.
                await planningDatabaseProvider.GenerateAndRunMergeProcedureQueriesAsync(planningDataProvider.DataSource, mergeProcedureItems);

                logger.LogDebugOnly(() => $"Executed {mergeProcedureItems.Count} planning dimension merge queries in {sw1.ElapsedMilliseconds} ms.");
            }

            // Keys are dimension Name values, not unique names; the fact and header steps look
            // table info up by the same Name.
            return tableInfoByDimName;
        }

        /// <summary>
        /// The header step runs first because it adds the header reference member to each cell's
        /// tuple, and the fact step writes that member's value into the reference column through
        /// the measure attribute values. Both sets of rows are handed to the database provider in
        /// one call; the header part is null when there is no header dimension or nothing new to
        /// insert.
        /// </summary>
        private async Task InsertPlanningHeaderAndFactRecordsAsync(IPlanningDataProvider planningDataProvider, OlapReport report, Cube cube, Dictionary<string, PlanningTableInfo> tableInfoByDimName, IEnumerable<PlanningCell> planningCells)
        {
            Tuple<Entity, DataTable> headerInsert = null;
            PlanningHeaderDimension headerDimension = cube.PlanningProperties.HeaderDimension;

            if (headerDimension != null)
            {
                // This call mutates the cell tuples; CreatePlanningFactTableInsertRecords below
                // relies on those additions.
                headerInsert = await CreatePlanningHeaderTableInsertRecords(planningDataProvider, headerDimension, cube, report, tableInfoByDimName, planningCells);
            }

            // The fact rows are built from the same cells and table info, one table per measure.
            List<Tuple<Entity, DataTable>> factInserts = CreatePlanningFactTableInsertRecords(planningDataProvider, cube, tableInfoByDimName, planningCells);

            await planningDatabaseProvider.InsertPlanningHeaderAndFactRecordsAsync(planningDataProvider.DataSource, headerInsert, factInserts);
        }

        /// <summary>
        /// Matches each cell to a header row through the header dimension's links to the cells'
        /// dimensions. Existing header rows are reused by their key member. Otherwise a new row
        /// with a fresh GUID key is staged, filled from the linked members' attribute values.
        /// Either way the cell's tuple gets a reference member carrying that key. Returns the
        /// header entity, trimmed to the written columns, with its rows, or null when nothing new
        /// is needed.
        /// </summary>
        private async Task<Tuple<Entity, DataTable>> CreatePlanningHeaderTableInsertRecords(IPlanningDataProvider planningDataProvider, PlanningHeaderDimension header, Cube cube, OlapReport report, Dictionary<string, PlanningTableInfo> tableInfoByDimName, IEnumerable<PlanningCell> planningCells)
        {
            logger.LogDebugOnly(() => $"InsertPlanningHeaderTableRecords: For header dimension '{header.DimensionName}' " +
                                      $"with header table '{header.TableName}', " +
                                      $"key column '{header.KeyColumnName}', " +
                                      $"detail table '{header.DetailTableName}', reference column '{header.RefColumnName}'.");

            CatalogDataDimension headerCatalogDimension = planningDataProvider.CatalogProvider.Dimension(header.DimensionName) as CatalogDataDimension;
            Contract.RequiresNotNull(headerCatalogDimension, $"InsertPlanningHeaderTableRecords: Could not find header data dimension '{header.DimensionName}' in catalog.");

            // Identify all the dimension members used in the tuple for each planning cell
            var cellTuples = planningCells.Select(p => p.ExpandedTuple).ToList();

            // We should only have one cube over all connection members but that cube could have data dimensions mapping to different tables in
            // different ERPs
            var cellTupleDimsByName = cellTuples.First().OfType<Member>().Select(m => m.Dimension).ToDictionary(d => d.Name);

            // Qualify relationships/dims against dims on tuples from cells
            List<Dimension> linkedDims =
                headerCatalogDimension.DimensionLinks
                    .Where(dl => cellTupleDimsByName.ContainsKey(dl.DimensionName))
                    .Select(dl => cellTupleDimsByName[dl.DimensionName])
                    .ToList();

            // With no linked dimension in the tuples, no reference member is added to the cells
            // and no header rows are written.
            if (!linkedDims.Any())
            {
                logger.LogDebugOnly(() => $"InsertPlanningHeaderTableRecords: No linked dimensions found in planning cell tuples.");
                return null;
            }

            // Retrieve all existing keys of header table - using dimensions linked to the data dimension and the data dimension itself
            // Get a mapping from the key of existing rows, made up of all the dimension member codes (linked dimensions and the data dimension,
            // e.g., Account.[300] and Dept.[102] will be part of the key), to a member of the attribute dimension of the table
            Dictionary<string, Member> headerKeysToMembers = await RetrieveExistingHeaderTableKeys(planningDataProvider, header, report, cellTuples, linkedDims);

            IEnumerable<Column> dataColumns = planningDataProvider.Schema.CatalogProvider.DatabaseColumns(header.TableName);

            // Calculated columns are left out of the staging table, so no values are written for
            // them.
            DataTable tableToInsert = PlanningHelper.CreateDataTable(planningDataProvider.PlanningCatalogProvider, header.TableName, dataColumns.Where(c => !(c is CalculatedColumn)));

            // The reference column lives on the measure group built on the header's detail table;
            // without that group the reference dimension cannot be resolved.
            RelatableMeasureGroup measureGroup = cube.CubeMeasureGroups.OfType<RelatableMeasureGroup>().FirstOrDefault(mg => mg.TableName == header.DetailTableName);
            Contract.RequiresNotNull(measureGroup, $"InsertPlanningHeaderTableRecords: Could not find a measure group in the cube '{cube.Name}' which is based on the fact table '{header.DetailTableName}'.");

            // The unique name is composed as [measures dimension].[measure group].[reference
            // column], for example [M].[G].[R].
            string refMeasureAttribDimUniqueName = $"[{cube.MeasuresDimensionProperties.MeasuresDimensionName}].[{measureGroup.Name}].[{header.RefColumnName}]";
            MeasuresAttributeDimension refMeasureAttribDim = (MeasuresAttributeDimension)planningDataProvider.Schema.GetDimension(cube.Name, refMeasureAttribDimUniqueName);
            Contract.RequiresNotNull(refMeasureAttribDim, $"InsertPlanningHeaderTableRecords: Could not find header reference attribute/column '{header.RefColumnName}' in measure group '{measureGroup.Name}' using unique name '{refMeasureAttribDimUniqueName}'.");
            logger.LogDebugOnly(() => $"Found header reference attribute/column '{header.RefColumnName}' in measure group '{measureGroup.Name}' using unique name '{refMeasureAttribDimUniqueName}'.");

            // Identify columns we actually need to include in the header table insert
            // We are going to determine this only when we know we have data so we can avoid inserting rows
            // with the Key and Ref columns only and nothing else
            var columnNamesWithValues = new HashSet<string>();

            foreach (PlanningCell cell in planningCells)
            {
                // Members are taken in linkedDims order, which is the order in which
                // CreateReportSpecForHeaderDimension adds the linked columns; keys built here and
                // in RetrieveExistingHeaderTableKeys only match because the two orders agree.
                var memberList = linkedDims.Select(d => cell.ExpandedTuple.Cast<Member>().First(m => m.Dimension == d)).ToList();
                string key = PlanningHelper.KeyForMembersBasedOnCodes(memberList);

                if (headerKeysToMembers.TryGetValue(key, out Member headerMember))
                {
                    // Override the null member for the header ref. attribute dimension
                    var refMember = refMeasureAttribDim.CreateNonDatabaseMember(headerMember.CodeValue, headerMember.CodeValue);
                    // The existing row's key value serves as both the code and the caption of the
                    // reference member.
                    cell.ExpandedTuple.Add(refMember);
                }
                else
                {
                    // Add a new row. Use a guid for unique identifier.
                    Dictionary<string, Variant> rowValuesByColumnName = GetHeaderRowValuesForLinkedDims(planningDataProvider,
                                                                                                        header,
                                                                                                        tableInfoByDimName,
                                                                                                        headerCatalogDimension,
                                                                                                        linkedDims,
                                                                                                        memberList);

                    //
                    // the header key column needs to be added as its a key and shouldn't be included with other attributes.
                    //
                    Variant guid1 = new Variant(Guid.NewGuid().ToString());
                    // The key column is set after the linked-dimension values, so it replaces any
                    // value those produced for the same column.
                    rowValuesByColumnName[header.KeyColumnName] = guid1;

                    AddRowToDataTable(tableToInsert, rowValuesByColumnName);

                    // Keep track of which columns have values
                    columnNamesWithValues.UnionWith(rowValuesByColumnName.Keys);

                    // Override the null member for the header ref. attribute dimension
                    var refMember = refMeasureAttribDim.CreateNonDatabaseMember(guid1, guid1);
                    cell.ExpandedTuple.Add(refMember);
                }
            }

            if (tableToInsert.Rows.Count > 0)
            {
                logger.LogDebugOnly(() => $"Creating query to insert {tableToInsert.Rows.Count} records in planning table '{header.TableName}' for header dimension '{header.DimensionName}'.");

                Stopwatch sw1 = Stopwatch.StartNew();

                // The entity of the first column's table is cloned, and its Columns and UniqueKeys
                // are replaced below.
                Entity clone = (Entity)dataColumns.First().Table.Clone();

                // Force the order of columns to the ERP catalog() one
                clone.Columns = dataColumns
                    .Where(c => columnNamesWithValues.Contains(c.ColumnName))
                    .ToList();
                // The key column becomes the single unique key, marked as not primary.
                clone.UniqueKeys = new[] { new UniqueKey
                {
                    IsPrimaryKey = false,
                    KeyColumnNames = new[] { header.KeyColumnName }
                } };

                return System.Tuple.Create(clone, tableToInsert);
            }
            else
            {
                logger.LogDebugOnly(() => $"No new records to insert in planning header table '{header.TableName}' for header dimension '{header.DimensionName}'.");
            }

            return null;
        }

        /// <summary>
        /// Returns a map from the linked-member code key to the header key member for rows already
        /// in the header table. Each result row's first cell is the key attribute member and the
        /// rest are linked members in linkedDims order; when two rows share a code key, the later
        /// row replaces the earlier one.
        /// </summary>
        private async Task<Dictionary<string, Member>> RetrieveExistingHeaderTableKeys(IPlanningDataProvider planningDataProvider, PlanningHeaderDimension header, OlapReport report, List<OlapTuple> cellTuples, List<Dimension> linkedDims)
        {
            OlapReportSpec reportSpec = CreateReportSpecForHeaderDimension(planningDataProvider, header, report, cellTuples, linkedDims);

            logger.LogDebugOnly(() => $"Running report to retrieve existing records for header dimension '{header.DimensionName}' with catalog table name '{header.TableName}'.");

            Stopwatch sw = Stopwatch.StartNew();
            OlapQueryResult queryResult = await olapReportRunner.GetReportDataAsync(reportSpec, new NullNotifyProgress(), new ThreadCancellationToken());

            logger.LogDebugOnly(() => $"Retrieved {queryResult.SizeOfResult} rows for header dimension {header.DimensionName} in {sw.ElapsedMilliseconds} ms.");

            var keysToAttributeMembers = new Dictionary<string, Member>();

            foreach (ResultsRowView row in queryResult.ResultsView)
            {
                var memberList = row.Select(c => (Member)c.Tuple[0]).ToList();
                Member member = memberList.First();
                string key = PlanningHelper.KeyForMembersBasedOnCodes(memberList.Skip(1));

                keysToAttributeMembers[key] = member;
            }

            return keysToAttributeMembers;
        }

        /// <summary>
        /// Builds a spec whose first down column is the header key attribute, followed by each
        /// linked dimension shown by code. ErpAndPlanning skips the ERP scenario restriction that
        /// CreateReportSpecForDimensionQueries applies for ErpOnly.
        /// </summary>
        private OlapReportSpec CreateReportSpecForHeaderDimension(IPlanningDataProvider planningDataProvider, PlanningHeaderDimension header, OlapReport report, List<OlapTuple> cellTuples, List<Dimension> linkedDims)
        {
            // ErpAndPlanning leaves the scenario selection alone. The scenario restriction
            // applies only with ErpOnly.
            OlapReportSpec reportSpec = CreateReportSpecForDimensionQueries(report, cellTuples, planningDataProvider.ConnectionMember, OlapReportSpec.InclusionMode.ErpAndPlanning);

            // Draw the key and linked dims down 
            AttributeDimension keyDimension = planningDataProvider.Schema.GetDimension(report.CubeUniqueName, $"[{header.DimensionName}].[{header.KeyColumnName}]") as AttributeDimension;
            // The key attribute is resolved by the composed name [header dimension].[key column];
            // anything other than an AttributeDimension fails this check.
            Contract.RequiresNotNull(keyDimension, $"Could not find the attribute dimension for key column '{header.KeyColumnName}' in header dimension '{header.DimensionName}' in the schema.");
            reportSpec.DownAxisDimensions.Add(keyDimension);
            // The key column gets no code caption of its own, unlike the linked columns below.
            reportSpec.DownColumnDefinitions.Add(new ColumnDefinition { Tuple = new OlapTuple { keyDimension } });

            // Draw the linked dims down
            foreach (Dimension linkedDim in linkedDims)
            {
                reportSpec.DownAxisDimensions.Add(linkedDim);
                OlapTuple olapTuple = new OlapTuple { linkedDim };
                reportSpec.DownColumnDefinitions.Add(new ColumnDefinition { Tuple = olapTuple });
                reportSpec.MemberCaptions.Add(olapTuple, new MemberCaption { CaptionType = CaptionType.Code });
            }

            // Across definitions were cleared when the spec was created, so only the down columns
            // are used, in the order RetrieveExistingHeaderTableKeys depends on.
            reportSpec.ColumnDefinitions.AddRange(reportSpec.DownColumnDefinitions);
            return reportSpec;
        }

        /// <summary>
        /// Turns the report's spec into a plain schema query: calculations, hierarchy, bucketing,
        /// hiding, subtotals, axes and captions are removed. The connection selection is forced to
        /// this ERP's member. Each data or lookup dimension used by the cells is restricted to the
        /// non-null members the cells hold. Measure attribute selections are dropped, and with
        /// ErpOnly the scenario is fixed to the ERP scenario member. Callers then add their own
        /// down-axis columns.
        /// </summary>
        private static OlapReportSpec CreateReportSpecForDimensionQueries(OlapReport report, IEnumerable<OlapTuple> cellTuples, ConnectionMember erpConnectionMember, OlapReportSpec.InclusionMode inclusionMode)
        {
            OlapReportSpec reportSpec = (OlapReportSpec)report.GenerateReportSpec();

            // Calculated dimensions will need to be excluded
            // Hierarchy and bucketing mods will need to be excluded
            reportSpec.CalculationOrder.Clear();
            reportSpec.CalculatedDimensionOrder.Clear();
            reportSpec.BucketingDimensions.Clear();
            reportSpec.ActiveHierarchy = null;
            // Rows are not dropped for lacking values, because these queries read members and
            // attributes rather than measure values.
            reportSpec.HideColumnsWithoutData = false;
            reportSpec.HideRowsWithoutValues = false;
            reportSpec.ColumnSubtotals = null;

            // Marks the spec as a schema query; inclusionMode decides which data sources it reads.
            reportSpec.IsSchemaQuery = true;
            reportSpec.DataSourceInclusionMode = inclusionMode;

            // We won't need any axes or column definitions from a report
            reportSpec.AcrossAxisDimensions.Clear();
            reportSpec.AcrossColumnDefinitions.Clear();
            reportSpec.DownAxisDimensions.Clear();
            reportSpec.DownColumnDefinitions.Clear();
            reportSpec.ColumnDefinitions.Clear();
            reportSpec.MemberCaptions.Clear();

            //
            // Also force selection on connection member (dimension member of connection dimension, e.g., [GetErpConScenario]).
            //
            SingleDimensionSelection connSelection = reportSpec.Selections
                                                               .OfType<SingleDimensionSelection>()
                                                               .First(s => s.ContainsDimension(report.ConnectionDimension));
            // First above throws when no selection covers the connection dimension; the selection
            // is then cleared so it holds just this ERP's connection member.
            connSelection.Clear();
            connSelection.Add(erpConnectionMember);

            // Draw all the tuples in the query
            List<IGrouping<Dimension, Member>> members =
                cellTuples.SelectMany(c => c.OfType<Member>()
                                            .Where(m => !(m is NullMember) && (m.Dimension is DataDimension || m.Dimension is LookupDimension)
                                                            && !(m.Dimension is PlanningScenarioDimension)))
                          .GroupBy(m => m.Dimension)
                          .ToList();
            // The scenario dimension and Null members are excluded here, so their existing report
            // selections are kept rather than replaced.
            HashSet<Dimension> dimensions = new HashSet<Dimension>(members.Select(grp => grp.Key));

            // Remove selections for these members so we don't overwrite their selected members
            reportSpec.Selections.RemoveAll(s => s.Dimensions.Any(d => dimensions.Contains(d)));

            // Each new selection holds the members the cell tuples use on that dimension,
            // replacing the report's own selection.
            foreach (IGrouping<Dimension, Member> grp in members)
            {
                SingleDimensionSelection selection = new SingleDimensionSelection(grp.Key);
                selection.AddRange(grp);
                reportSpec.Selections.Add(selection);
            }

            // Selections on measures attribute dimensions are removed after the selections above
            // have been added.
            reportSpec.Selections.RemoveAll(s => s.Dimensions.Any(d => d is MeasuresAttributeDimension));

            // Also restrict the scenario dim (e.g., [FC_Scenario]) to the ERP scenario member
            if (inclusionMode == OlapReportSpec.InclusionMode.ErpOnly)
            {
                // Only the first planning scenario dimension in use is restricted.
                PlanningScenarioDimension scenarioDim = report.DimensionsInUse.OfType<PlanningScenarioDimension>().FirstOrDefault();

                if (scenarioDim != null)
                {
                    reportSpec.Selections.RemoveAll(s => s.Dimensions.Any(d => d == scenarioDim));

                    SingleDimensionSelection scenarioSelection = new SingleDimensionSelection(scenarioDim);
                    scenarioSelection.Add(scenarioDim.ErpScenarioMember);
                    reportSpec.Selections.Add(scenarioSelection);
                }
            }

            return reportSpec;
        }

        /// <summary>
        /// Determine the data dimensions whose planning tables need to be populated: the data dimensions of the cell tuples, the data dimensions
        /// required by lookup dimensions and their prerequisite dimensions
        /// </summary>
        private UniqueList<DataDimension> DetermineDimensionsToPopulate(IDataProvider erpDataProvider, OlapReportSpec reportSpec, Cube cube, List<OlapTuple> cellTuples)
        {
            // Dimensions are gathered from every cell tuple, not only the first, and re-resolved
            // in this ERP's schema; names this schema does not know are dropped by OfType.
            IEnumerable<string> dimensionUniqueNamesDistinct = cellTuples.SelectMany(t => t.Cast<Member>()).Select(m => m.Dimension.UniqueName).Distinct();
            List<Dimension> cellTupleDims = dimensionUniqueNamesDistinct.Select(n => erpDataProvider.Schema.GetDimension(reportSpec.CubeUniqueName, n)).OfType<Dimension>().ToList();
            logger.LogDebugOnly(() => $"Distinct cell tuple dimensions: {cellTupleDims.Select(d => d.Name).JoinNonNullOrWhitespace(", ")}");

            // The scenario dimension is excluded, since this list feeds the planning twin-table
            // population step.
            UniqueList<DataDimension> dataDimensionsAndPrerequisites = new UniqueList<DataDimension>(cellTupleDims.OfType<DataDimension>().Where(d => !(d is PlanningScenarioDimension)));

            // Add in the data dimensions which the lookup dimensions of the cell tuples are linked from
            IEnumerable<DataDimension> dataDimensionsToAddForLookups = DataDimensionsRequiredForLookupDimensions(erpDataProvider, cellTupleDims, cube);
            logger.LogDebugOnly(() => $"Data dimensions required by lookup dimensions: {dataDimensionsToAddForLookups.Select(d => d.Name).JoinNonNullOrWhitespace(", ")}");
            dataDimensionsAndPrerequisites.AddRange(dataDimensionsToAddForLookups);

            // Prerequisites are sought for the cell dimensions and the lookup-required dimensions
            // together.
            IEnumerable<DataDimension> prerequisiteDimensions = DiscoverPrerequisiteDimensions(erpDataProvider, cube, dataDimensionsAndPrerequisites);
            logger.LogDebugOnly(() => $"Prerequisite dimensions required by data dimensions: {prerequisiteDimensions.Select(d => d.Name).JoinNonNullOrWhitespace(", ")}");
            dataDimensionsAndPrerequisites.AddRange(prerequisiteDimensions);

            return dataDimensionsAndPrerequisites;
        }

        /// <summary>
        /// Find the data dimensions of the cube whose catalog dimension links target any of the lookup dimensions among the cell tuple dimensions.
        /// </summary>
        private IEnumerable<DataDimension> DataDimensionsRequiredForLookupDimensions(IDataProvider erpDataProvider, IEnumerable<Dimension> cellTupleDims, Cube cube)
        {
            // Stays empty when the cell tuples hold no lookup dimension.
            IEnumerable<DataDimension> dimensionsToAdd = Enumerable.Empty<DataDimension>();
            List<LookupDimension> lookupDims = cellTupleDims.OfType<LookupDimension>().ToList();
            if (lookupDims.Any())
            {
                IEnumerable<CatalogDataDimension> allCubeCatalogDataDimensions = erpDataProvider.Schema.CatalogProvider.AllDimensions(cube).OfType<CatalogDataDimension>();
                // Selects catalog data dimensions that have a link whose target is a lookup
                // dimension in the cells, matched by name.
                var catalogDataDimensionsToAdd =
                    lookupDims
                        .SelectMany(ld => allCubeCatalogDataDimensions.Where(d => d.DimensionLinks
                                                                                   .Any(dl => dl.TargetDimensionName == ld.Name)));
                // For example, we may need a lookup to the Company data dimension, so we put in a query in the report spec asking for that dimension in addition to the other dims we aggregate over
                dimensionsToAdd = erpDataProvider.Schema.GetDimensions(cube.Name).OfType<DataDimension>().Where(od => catalogDataDimensionsToAdd.Any(cd => cd.Name == od.Name));
            }

            // The result is a deferred LINQ query, evaluated when the caller enumerates it.
            return dimensionsToAdd;
        }

        /// <summary>
        /// Collects the prerequisite dimensions named by the measure-group dimension links of the
        /// given data dimensions. Names already in the input set are skipped, and names that do not
        /// resolve to a data dimension in this schema are dropped. Only one level is searched:
        /// prerequisites of the returned dimensions are not looked up.
        /// </summary>
        private IEnumerable<DataDimension> DiscoverPrerequisiteDimensions(IDataProvider erpDataProvider, Cube cube, IEnumerable<DataDimension> dataDimensions)
        {
            List<DimensionLink> dimensionLinks =
                cube.QueryGroups.SelectMany(qg => qg.MeasureGroups.OfType<RelatableMeasureGroup>().SelectMany(rmg => rmg.DimensionLinks)).ToList();

            UniqueList<DataDimension> dataDimensionsToAdd = new UniqueList<DataDimension>();
            // Input names come from ToName applied to unique names and are compared with the
            // links' PrerequisiteDimension strings.
            var dataDimensionNames = new HashSet<string>(dataDimensions.Select(d => d.UniqueName.ToName()));

            foreach (DataDimension dataDimension in dataDimensions)
            {
                IEnumerable<DataDimension> prerequisiteDimensions =
                    dimensionLinks.Where(dl => dl.DimensionName == dataDimension.Name && !string.IsNullOrEmpty(dl.PrerequisiteDimension))
                                  .Select(dl => dl.PrerequisiteDimension)
                                  .Where(pdn => !dataDimensionNames.Contains(pdn)) // Skip dimensions which are already included
                                  .Select(pdn => erpDataProvider.Schema.GetDimension(cube.Name, pdn))
                                  .OfType<DataDimension>();

                // Prerequisites shared by several data dimensions are added through the
                // UniqueList.
                dataDimensionsToAdd.AddRange(prerequisiteDimensions);
            }

            return dataDimensionsToAdd;
        }

        /// <summary>
        /// Using the ColumnsEqual link criteria of the relationships from the header dimension to the linked dimensions,
        /// figure out the header table column values for the linked dimension members of a cell.
        /// </summary>
        private Dictionary<string, Variant> GetHeaderRowValuesForLinkedDims(IPlanningDataProvider planningDataProvider, PlanningHeaderDimension header, Dictionary<string, PlanningTableInfo> tableInfoByDimName, CatalogDataDimension headerCatalogDimension, List<Dimension> linkedDims,
                List<Member> linkedDimMembersForCell)
        {
            // headerColValue holds values taken from code columns of linked dimensions;
            // planningFactKeyColumnNamesToValues holds values from other attribute columns, merged
            // in at the end only where no code value exists.
            Dictionary<string, Variant> headerColValue = new Dictionary<string, Variant>();
            Dictionary<string, Variant> planningFactKeyColumnNamesToValues = new Dictionary<string, Variant>();

            foreach (Dimension linkedDim in linkedDims)
            {
                Member member = linkedDimMembersForCell.First(m => m.Dimension == linkedDim);

                // The scenario dimension has no twin table info, so its member code is written
                // straight into the FC_Scenario column.
                if (linkedDim is PlanningScenarioDimension)
                    headerColValue["FC_Scenario"] = member.CodeValue;
                else
                {
                    // Narrow down to the specific link from the header dimension to this linked dimension
                    DimensionLink link = headerCatalogDimension.DimensionLinks.First(dl => dl.DimensionName == linkedDim.Name);
                    Relationship relationship = planningDataProvider.CatalogProvider.Relationship(link.RelationshipName);
                    Contract.RequiresNotNull(relationship, $"Could not find relationship '{link.RelationshipName}' in catalog, referenced by dimension link for '{linkedDim.Name}' from header dimension '{header.DimensionName}'.");
                    // Only ColumnsEqual and ColumnValue criteria are accepted; the Requires below
                    // fails on any other type, naming the offending types.
                    string unsupportedLinkCriteriaTypes = relationship.LinkCriteria.Where(lc => !(lc is ColumnsEqual) && !(lc is ColumnValue)).Select(lc => lc.GetType().FullName).JoinNonNullOrWhitespace(", ");
                    Contract.Requires(string.IsNullOrEmpty(unsupportedLinkCriteriaTypes), $"Planning doesn't support link criteria type(s) '{unsupportedLinkCriteriaTypes}' in relationship '{relationship.Name}' to dimension '{linkedDim.Name}' from header dimension '{header.DimensionName}'.");

                    // Derive values to write from the planning table twin dimension for the basis DataDimension (e.g., get the key, child key, attribute values)
                    tableInfoByDimName.TryGetValue(linkedDim.Name, out PlanningTableInfo dimTableInfo);
                    // Table info exists only for dimensions the dimension step recorded; an
                    // ignored linked dimension fails here.
                    Contract.RequiresNotNull(dimTableInfo, $"Planning could not find an entry in tableInfoByDimName for linked dimension '{linkedDim.Name}'.");

                    // Attribute values were filled by the dimension step, keyed by member code; a
                    // member with no entry fails the next check.
                    dimTableInfo.AttributeValueByCodeAndColumnName.TryGetValue(member.CodeValue, out Dictionary<string, Variant> attribValuesByColumnName);
                    Contract.RequiresNotNull(attribValuesByColumnName,
                                             $"Planning could not find an entry in " +
                                             $"{nameof(dimTableInfo.AttributeValueByCodeAndColumnName)} " +
                                             $"for linked dimension '{linkedDim.Name}' for the member '{member.UniqueName}' with code value '{member.CodeValue}'. ");

                    // Only criteria whose left side is the header table are used: the left column
                    // is the header column to fill, and the right column is the linked table
                    // column whose value is copied.
                    foreach (ColumnsEqual criteria in relationship.LinkCriteria.OfType<ColumnsEqual>().Where(ce => ce.LeftTableName == header.TableName))
                    {
                        string headerColumnName = criteria.LeftColumn;
                        string catalogTableLinkedColName = criteria.RightColumn;
                        Contract.Requires(attribValuesByColumnName.TryGetValue(catalogTableLinkedColName, out Variant attribValue),
                                          $"Planning could not find an entry in " +
                                          $"{nameof(dimTableInfo.AttributeValueByCodeAndColumnName)} " +
                                          $"for linked dimension '{linkedDim.Name}' for the member '{member.UniqueName}' with code value '{member.CodeValue}' " +
                                          $"and the column name '{catalogTableLinkedColName}'.");

                        // For a substitute dimension, the code column is compared against the
                        // dimension it substitutes.
                        Dimension dimensionBeingMapped = dimTableInfo.IsSubstituteDimension ? dimTableInfo.SubstitutedDimension : dimTableInfo.Dimension;

                        if (catalogTableLinkedColName == ((DataDimension)dimensionBeingMapped).CodeAttributeDimension.ColumnName)
                        {
                            // The code column of the linked dimension
                            headerColValue[headerColumnName] = attribValue;
                        }
                        else
                        {
                            // Another attribute column of the linked dimension; only used where no code column value is set
                            planningFactKeyColumnNamesToValues[headerColumnName] = attribValue;
                        }
                    }
                }
            }

            // Code column values take priority over other attribute column values
            foreach (KeyValuePair<string, Variant> col_value in planningFactKeyColumnNamesToValues)
            {
                // A column set from both a code column and another attribute column keeps the code
                // value.
                if (!headerColValue.ContainsKey(col_value.Key))
                    headerColValue[col_value.Key] = col_value.Value;
            }

            return headerColValue;
        }

        /// <summary>
        /// For each measure of the planning cells, create the records to insert in the fact table of its measure group, one row per planning cell.
        /// </summary>
        private List<Tuple<Entity, DataTable>> CreatePlanningFactTableInsertRecords(IPlanningDataProvider planningDataProvider, Cube cube, Dictionary<string, PlanningTableInfo> tableInfoByDimName, IEnumerable<PlanningCell> planningCells)
        {
            // Groups the cells by their first measure member and builds one staging table per
            // measure from that measure group's fact table. Each cell becomes one row. The
            // returned entity keeps only the written columns, and its unique key is every written
            // column except the measure column and the non-key hierarchy columns.
            logger.LogDebugOnly(() => $"Generating planning fact table insert records for {planningCells.Count()} cells.");

            List<Tuple<Entity, DataTable>> inserts = new List<Tuple<Entity, DataTable>>();

            // Group by measure members
            foreach (IGrouping<MeasureMember, PlanningCell> measureMemGrp in planningCells.GroupBy(p => p.ExpandedTuple.OfType<MeasureMember>().First()))
            {
                // The first MeasureMember in each tuple sets the group; First throws if a tuple
                // has none.
                MeasureMember measureMember = measureMemGrp.Key;

                // Get the measure group for this cell
                var measureGroup = (RelatableMeasureGroup)planningDataProvider.Schema.CatalogProvider.MeasureGroup(cube, measureMember.MeasureGroupName);

                // Get the table that this measure group brings in data for
                var refTableColumns = planningDataProvider.Schema.CatalogProvider.DatabaseColumns(measureGroup.TableName)
                                                          .ToList();
                Entity factTableClone = (Entity)refTableColumns.First().Table.Clone();
                // The measure is found by comparing measure names with the member's unique name
                // reduced by ToName.
                string measureColumnName = measureGroup.Measures.First(m => m.Name == measureMember.UniqueName.ToName()).ColumnName;

                logger.LogDebugOnly(() => $"Identified planning fact table {factTableClone.Name} column {measureColumnName} for measure member {measureMember.UniqueName}.");

                DataTable dataTable = PlanningHelper.CreateDataTable(planningDataProvider.PlanningCatalogProvider, measureGroup.TableName,
                                                                     refTableColumns.Where(c => !(c is CalculatedColumn)));

                // Holds the union of columns written by any row, so a column set by one cell only
                // is still kept in the entity.
                HashSet<string> columnsToUpdate = new HashSet<string>();

                foreach (PlanningCell cell in measureMemGrp)
                {
                    Dictionary<string, Variant> rowValuesByColumnName =
                        DetermineFactValuesByColumnName(planningDataProvider, tableInfoByDimName, measureGroup, refTableColumns, measureColumnName, cell);

                    AddRowToDataTable(dataTable, rowValuesByColumnName);
                    columnsToUpdate.UnionWith(rowValuesByColumnName.Keys);
                }

                // So the user can upsert only this limited set of columns, and so we do not try to update key/readonly/identity columns
                factTableClone.Columns = refTableColumns.Where(c => columnsToUpdate.Contains(c.ColumnName)).ToList();
                // For example, written columns {A, B, FC_Scenario, V} with V as the measure column
                // give a unique key of {A, B, FC_Scenario}, minus any names in
                // NonKeyHierarchyColumnNames.
                List<string> keyColumnNames =
                    columnsToUpdate.Where(s => s != measureColumnName && !PlanningDatabaseSchema.NonKeyHierarchyColumnNames.Contains(s)).ToList();
                var uniqueKey = new UniqueKey { KeyColumnNames = keyColumnNames, IsPrimaryKey = false };
                factTableClone.UniqueKeys = new[] { uniqueKey };

                inserts.Add(System.Tuple.Create(factTableClone, dataTable));
            }

            return inserts;
        }

        /// <summary>
        /// Create a report spec which is tailored to pull down this dimension's member's and codes for the column types we need (code, name, etc.)
        /// </summary>
        private static void PrepareReportSpecForDimension(OlapReportSpec reportSpec, DataDimension dataDimension, PlanningTableInfo tableInfo)
        {
            // The shared spec still holds the previous dimension's down axis, captions and
            // columns, so these are cleared first.
            reportSpec.DownAxisDimensions.Clear();
            reportSpec.DownColumnDefinitions.Clear();
            reportSpec.MemberCaptions.Clear();

            reportSpec.DownAxisDimensions.Add(dataDimension); // e.g., Entity
            OlapTuple olapTuple = new OlapTuple { dataDimension };
            reportSpec.DownColumnDefinitions.Add(new ColumnDefinition { Tuple = olapTuple });
            // The code caption on this column lets the result rows be matched with the member
            // codes used in the cell tuples.
            reportSpec.MemberCaptions.Add(olapTuple, new MemberCaption { CaptionType = CaptionType.Code }); // We just need the code as well as its value (not name, etc.)

            // Draw down each attribute we need to write to the ERP twin table
            foreach (ColumnAttributeDimension columnAttribDim in tableInfo.AttributesToQuery)
            {
                reportSpec.DownAxisDimensions.Add(columnAttribDim); // e.g., Entity's ERP name, Entity's ERP Code, etc.

                olapTuple = new OlapTuple { columnAttribDim };
                reportSpec.DownColumnDefinitions.Add(new ColumnDefinition { Tuple = olapTuple });
                reportSpec.MemberCaptions.Add(olapTuple, new MemberCaption { CaptionType = CaptionType.Code });  // We actually need the value when generating column names for substitution dimensions
            }

            // Across definitions were cleared earlier, so the column list matches the down axis
            // just built.
            reportSpec.ColumnDefinitions.Clear();
            reportSpec.ColumnDefinitions.AddRange(reportSpec.DownColumnDefinitions);
            reportSpec.ColumnDefinitions.AddRange(reportSpec.AcrossColumnDefinitions);
        }

        /// <summary>
        /// Dynamically figure out what values to use in the fact table to write to the ERP, taking into account which connection member the PlanningCell had
        /// </summary>
        private Dictionary<string, Variant> DetermineFactValuesByColumnName(IPlanningDataProvider planningDataProvider, Dictionary<string, PlanningTableInfo> tableInfoByDimName, RelatableMeasureGroup measureGroup, List<Column> factTableColumns, string measureColumnName,
                PlanningCell planningCell)
        {
            // Values are layered in a fixed order: data dimension links first, then lookup
            // dimensions and measure attributes overwriting, then filter criteria filling only the
            // gaps. Scenario and measure value are written last. For example, a column set by both
            // a data dimension link and a filter criterion keeps the link's value.
            string factTableCatalogName = measureGroup.TableName;

            Dictionary<string, Variant> factValuesByColumnName = FactValuesFromDataDimensions(planningDataProvider, tableInfoByDimName, planningCell.ExpandedTuple, measureGroup, factTableCatalogName);

            logger.LogDebugOnly(() => $"Fact values from linked data dimensions by column name: {factValuesByColumnName.Select(kvp => $"{kvp.Key} = {kvp.Value}").JoinNonNullOrWhitespace(", ")}");

            Dictionary<string, Variant> valuesForLookupDims = FactValuesFromLookupDimensions(planningDataProvider, measureGroup, factTableCatalogName, planningCell.ExpandedTuple);

            logger.LogDebugOnly(() => $"Fact values from lookup dimensions by column name: {valuesForLookupDims.Select(kvp => $"{kvp.Key} = {kvp.Value}").JoinNonNullOrWhitespace(", ")}");

            // Lookup values replace any data dimension value written to the same column.
            valuesForLookupDims.ForEach(kvp => factValuesByColumnName[kvp.Key] = kvp.Value);

            Dictionary<string, Variant> valuesForMeasureAttributes = FactValuesFromMeasureAttributeDimensions(planningCell.ExpandedTuple, factTableCatalogName, factTableColumns);

            logger.LogDebugOnly(() => $"Fact values from measure attribute dimensions by column name: {valuesForMeasureAttributes.Select(kvp => $"{kvp.Key} = {kvp.Value}").JoinNonNullOrWhitespace(", ")}");

            // Measure attribute values, including the header reference member added earlier,
            // replace values already in the dictionary.
            valuesForMeasureAttributes.ForEach(kvp => factValuesByColumnName[kvp.Key] = kvp.Value);

            Dictionary<string, Variant> valuesForLinkCriteria = FactValuesFromFilterCriteria(measureGroup, factTableCatalogName, factTableColumns);

            // Only add in values that aren't already set
            IEnumerable<KeyValuePair<string, Variant>> newValuesFromFilterCriteria = valuesForLinkCriteria.Where(kvp => !factValuesByColumnName.ContainsKey(kvp.Key));

            logger.LogDebugOnly(() => $"Fact values from filter criteria in catalog by column name: {newValuesFromFilterCriteria.Select(kvp => $"{kvp.Key} = {kvp.Value}").JoinNonNullOrWhitespace(", ")}");

            newValuesFromFilterCriteria.ForEach(kvp => factValuesByColumnName[kvp.Key] = kvp.Value);

            // Set the scenario of the cell tuple we are writing
            PlanningScenarioMember scenMember = planningCell.ExpandedTuple.OfType<PlanningScenarioMember>().First();
            // The cell's scenario code is written last, replacing any FC_Scenario value from
            // earlier sources; First throws if the tuple has no scenario member.
            factValuesByColumnName["FC_Scenario"] = scenMember.CodeValue;

            // Update the measured value column
            factValuesByColumnName[measureColumnName] = (planningCell.NewValue.HasValue) ? new Variant(planningCell.NewValue.Value) : Variant.Null;

            return factValuesByColumnName;
        }

        /// <summary>
        /// Translates the cell's data dimension members into fact columns through the ColumnsEqual
        /// criteria of each measure-group dimension link. Links to dimensions without table info
        /// are skipped. Calculated hierarchy members instead fill the FC_Hierarchy columns. Null
        /// and empty members write nulls.
        /// </summary>
        private Dictionary<string, Variant> FactValuesFromDataDimensions(IPlanningDataProvider planningDataProvider, Dictionary<string, PlanningTableInfo> tableInfoByDimName, OlapTuple expandedCellTuple, RelatableMeasureGroup measureGroup, string factTableCatalogName)
        {
            Dictionary<string, Variant> factValuesByColumnName = new Dictionary<string, Variant>();

            // Values of attribute (non-code) columns, only used for columns which get no code column value
            Dictionary<string, Variant> unassignedColumnNamesToCustomValues = new Dictionary<string, Variant>();

            // Look at each dimension link of the measure group
            foreach (DimensionLink dimensionLink in measureGroup.DimensionLinks)
            {
                if (tableInfoByDimName.TryGetValue(dimensionLink.DimensionName, out PlanningTableInfo tableInfo))
                {
                    // Get the original dimension, because substitute dimensions (if any) are not part of the cell tuple
                    DataDimension originalDimension = tableInfo.IsSubstituteDimension ? tableInfo.SubstitutedDimension : tableInfo.Dimension;
                    // The member is found on the original dimension, because substitute dimensions
                    // do not appear in the tuple.
                    Member member = expandedCellTuple.Cast<Member>().FirstOrDefault(m => m.Dimension == originalDimension);

                    if (member == null)
                    {
                        throw new PlanningException("Planning unexpectedly did not find a member in the cell tuple " + expandedCellTuple.ToUniqueNames() + " for the PlanningTableInfo " + tableInfo.Summary() + ".");
                    }

                    // A calculated member must be a hierarchy aggregate and an active parent-child
                    // hierarchy must exist; it is written as a hierarchy node, and its
                    // relationship criteria are not processed.
                    if (member is CalculatedMember calcMember)
                    {
                        // Handle calculations made by the active hierarchy
                        Contract.Requires<InvalidOperationException>(calcMember.Owner == CalculationOwner.SystemHierarchy, "Planning only supports submission with calculated members which are aggregated parent nodes in a hierarchy.");
                        Contract.RequiresNotNull<InvalidOperationException>(tableInfo.ParentChildHierarchy, "Attempt to submit against a calculated hierarchy member but with no active hierarchy.");
                        factValuesByColumnName["FC_HierarchyDimension"] = new Variant(calcMember.Dimension.UniqueName);
                        factValuesByColumnName["FC_HierarchyName"] = new Variant(tableInfo.ParentChildHierarchy.Name);
                        factValuesByColumnName["FC_HierarchyID"] = new Variant(tableInfo.ParentChildHierarchy.Id);
                        // The hierarchy node type column is set to 0 for these members.
                        factValuesByColumnName["FC_HierarchyNodeType"] = new Variant(0);
                        factValuesByColumnName["FC_HierarchyCode"] = calcMember.CodeValue;
                    }
                    else
                    {
                        // Note that the NullMember is not calculated but returns a null variant value typically, not a *BLANK string, and there is only one name attribute dimension
                        // So don't look for a name/code attribute in this case but get null from the attribute values (e.g., department is the null member, department name null, department code null, etc.).
                        bool isNullOrEmpty = member is NullMember || member is EmptyStringMember;

                        tableInfo.AttributeValueByCodeAndColumnName.TryGetValue(member.CodeValue, out Dictionary<string, Variant> attributeValuesByColumnName);

                        // Missing attribute values are tolerated only for Null and empty-string
                        // members, whose columns are written as null.
                        if (!isNullOrEmpty && (attributeValuesByColumnName == null))
                        {
                            throw new PlanningException(
                                $"Planning unexpectedly did not find the attribute values for member {member.UniqueName} with code value '{member.CodeValue}' " +
                                $"in AttributeValueByMemberAndColumnName.");
                        }

                        string relationshipName = dimensionLink.RelationshipName;
                        Relationship relationship = planningDataProvider.Schema.CatalogProvider.Relationship(relationshipName);
                        foreach (LinkCriteria linkCriteria in relationship.LinkCriteria)
                        {
                            if (linkCriteria is ColumnsEqual columnsEqualCriteria)
                            {
                                if (columnsEqualCriteria.LeftTableName == factTableCatalogName)
                                {
                                    // E.g., FACT.DEPTCODE = DEPT_MD.DEPTCODE so the left is the expected column on the fact table
                                    Variant columnValue = Variant.Null;
                                    // For Null and empty members the lookup is skipped by
                                    // short-circuit, so the null attribute map is never
                                    // dereferenced and the value stays Variant.Null.
                                    if (!isNullOrEmpty && (!attributeValuesByColumnName.TryGetValue(columnsEqualCriteria.RightColumn, out columnValue)))
                                    {
                                        throw new PlanningException(
                                            $"Planning unexpectedly could not find an attribute value for column {columnsEqualCriteria.RightColumn} " +
                                            $"of the {nameof(ColumnsEqual)} link criteria " +
                                            $"joining {factTableCatalogName} to {columnsEqualCriteria.RightTableName} " +
                                            $"for the dimension {dimensionLink.DimensionName} " +
                                            $"linked from measure group {measureGroup.Name}.");
                                    }

                                    // The value goes straight in when the criterion's right column
                                    // is the dimension's code column; other attribute columns wait
                                    // in the secondary map.
                                    if (columnsEqualCriteria.RightColumn == ((AttributeDimension)originalDimension.CodeAttributeDimension).ColumnName)
                                    {
                                        factValuesByColumnName[columnsEqualCriteria.LeftColumn] = columnValue;
                                    }
                                    else
                                    {
                                        // Is an attribute value but not the code
                                        unassignedColumnNamesToCustomValues[columnsEqualCriteria.LeftColumn] = columnValue;
                                    }
                                }
                            }
                            else if (linkCriteria is ColumnValue)
                            {
                                // Column value criteria are skipped
                            }
                            else
                            {
                                throw new PlanningException(
                                    $"Planning does not support the '{linkCriteria.GetType().FullName}' link criteria type, " +
                                    $"found within relationship '{relationshipName}' for dimension '{dimensionLink.DimensionName}' " +
                                    $"of measure group '{measureGroup.Name}'.");
                            }
                        }
                    }
                }
            }

            // Attribute-column values are added last and only where no code-column value claimed
            // the same fact column.
            unassignedColumnNamesToCustomValues
                .Where(kvp => !factValuesByColumnName.ContainsKey(kvp.Key)) // Code column values take priority
                .ForEach(kvp => factValuesByColumnName[kvp.Key] = kvp.Value);

            return factValuesByColumnName;
        }

        /// <summary>
        /// For each lookup member whose dimension the measure group links to, writes the member's
        /// QueryValue to every fact column named on the left of a ColumnsEqual criterion. Lookup
        /// members without a link are skipped, and unsupported criterion types throw.
        /// </summary>
        private Dictionary<string, Variant> FactValuesFromLookupDimensions(IPlanningDataProvider planningDataProvider, RelatableMeasureGroup measureGroup, string catalogTableName, OlapTuple expandedCellTuple)
        {
            // Make sure to get the query values on these lookups
            Dictionary<string, Variant> factValuesByColumnName = new Dictionary<string, Variant>();
            foreach (Member lookupDimMember in expandedCellTuple.OfType<Member>().Where(m => m.Dimension is LookupDimension))
            {
                DimensionLink lookupDimensionLink = measureGroup.DimensionLinks.FirstOrDefault(dl => dl.DimensionName == lookupDimMember.Dimension.Name);

                if (lookupDimensionLink != null)
                {
                    foreach (LinkCriteria linkCriteria in planningDataProvider.Schema.CatalogProvider.Relationship(lookupDimensionLink.RelationshipName).LinkCriteria)
                    {
                        if (linkCriteria is ColumnsEqual columnsEqualCriteria)
                        {
                            if (columnsEqualCriteria.LeftTableName == catalogTableName)
                            {
                                // The member's query value is copied directly, without the
                                // twin-table attribute values used for data dimensions.
                                factValuesByColumnName[columnsEqualCriteria.LeftColumn] = lookupDimMember.QueryValue;
                            }
                        }
                        else if (!(linkCriteria is ColumnValue))
                        {
                            throw new PlanningException(
                                $"Planning does not support the '{linkCriteria.GetType().FullName}' link criteria type, " +
                                $"found within relationship '{lookupDimensionLink.RelationshipName}' for dimension '{lookupDimensionLink.DimensionName}' " +
                                $"of measure group '{measureGroup.Name}'.");
                        }
                    }
                }
            }

            return factValuesByColumnName;
        }

        /// <summary>
        /// Writes each measures attribute member's query value, or null for a Null member, into the
        /// fact column its dimension names. A column missing from the fact table throws and
        /// suggests resyncing the planning schema.
        /// </summary>
        private static Dictionary<string, Variant> FactValuesFromMeasureAttributeDimensions(OlapTuple expandedCellTuple, string catalogTableName, List<Column> factTableColumns)
        {
            var factValuesByColumnName = new Dictionary<string, Variant>();

            // Make sure to get the query values for these measure attributes we included in the report spec but which were not in the relationship
            foreach (AttributeMember measureAttributeMember in expandedCellTuple
                .OfType<AttributeMember>().Where(m => m.Dimension is MeasuresAttributeDimension))
            {
                Variant value = measureAttributeMember is NullMember ? Variant.Null :
                    measureAttributeMember.QueryValue;

                string columnName = ((MeasuresAttributeDimension)measureAttributeMember.Dimension).ColumnName;

                if (factTableColumns.Any(c => c.ColumnName == columnName))
                {
                    factValuesByColumnName[columnName] = value;
                }
                else
                {
                    throw new PlanningException(
                        $"Insert planning fact table record: could not find the column '{columnName}' in table '{catalogTableName}' " +
                        $"to put the value '{value}' of attribute '{measureAttributeMember.UniqueName}' into. " +
                        $"A resync of the planning schema with the ERP may be required.");
                }
            }

            return factValuesByColumnName;
        }

        /// <summary>
        /// Produces literal values that satisfy the measure group's fixed filter criteria for this
        /// fact table, so inserted rows are picked up by the same filters. Parameter-based,
        /// column-to-column and between criteria are skipped; criteria on other tables are ignored.
        /// Unsupported criteria or column types throw, and a later criterion on the same column
        /// replaces an earlier one.
        /// </summary>
        private static Dictionary<string, Variant> FactValuesFromFilterCriteria(RelatableMeasureGroup measureGroup, string catalogTableName, IEnumerable<Column> factTableColumns)
        {
            var valuesForMD = new Dictionary<string, Variant>();

            foreach (LinkCriteria linkCriteria in measureGroup.FilterCriteria)
            {
                // Impose criteria here as well by overwriting any default member from dim link or relationship defaults
                if (!(linkCriteria is ColumnValueEqualToParameter
                      || linkCriteria is ColumnValueNotEqualToParameter
                      || linkCriteria is ColumnsEqual
                      || linkCriteria is BetweenColumns))
                {
                    if (linkCriteria is ColumnValueNotEqualTo r5NotEqualTo)
                    {
                        ColumnValueNotEqualTo rel = r5NotEqualTo;
                        if (rel.TableName == catalogTableName)
                        {
                            // Flip this to a literal value which is not equal to the criterion's value
                            if (factTableColumns.Single(c => c.ColumnName == rel.Column).VariantType == VariantType.String)
                            {
                                // Any value other than the forbidden one will do: "X" unless the
                                // criterion forbids "X", in which case "Y".
                                string newValue = rel.Value == "X" ? "Y" : "X";
                                valuesForMD[rel.Column] = new Variant(newValue);
                            }
                            else if (factTableColumns.Single(c => c.ColumnName == rel.Column).VariantType == VariantType.Boolean)
                            {
                                // A criterion value of true in any letter case yields false;
                                // anything else yields true.
                                bool newValue = rel.Value.ToLowerInvariant() != "true";
                                valuesForMD[rel.Column] = new Variant(newValue);
                            }
                            else if (factTableColumns.Single(c => c.ColumnName == rel.Column).VariantType == VariantType.Integer)
                            {
                                // The value 1 is written when the criterion forbids "0", and 0
                                // otherwise.
                                int newValue = rel.Value == "0" ? 1 : 0;
                                valuesForMD[rel.Column] = new Variant(newValue);
                            }
                            else
                            {
                                throw new PlanningException(
                                    $"Planning does not support the VariantType of '{factTableColumns.Single(c => c.ColumnName == rel.Column).VariantType}' " +
                                    $"within the '{nameof(ColumnValueNotEqualTo)}' filter criterion " +
                                    $"of measure group '{measureGroup.Name}'.");
                            }
                        }
                    }
                    else if (linkCriteria is ColumnValue c6Value)
                    {
                        ColumnValue rel = c6Value;
                        if (rel.TableName == catalogTableName)
                        {
                            // The criterion's value is written as a string variant.
                            valuesForMD[rel.Column] = new Variant(rel.Value);
                        }
                    }
                    else if (linkCriteria is IsNotBlank r7NotBlank)
                    {
                        IsNotBlank rel = r7NotBlank;
                        if (rel.TableName == catalogTableName)
                        {
                            // A non-empty string placeholder satisfies the not-blank test.
                            valuesForMD[rel.ColumnName] = new Variant("X");
                        }
                    }
                    else if (linkCriteria is IsBlank r6Blank)
                    {
                        IsBlank rel = r6Blank;
                        if (rel.TableName == catalogTableName)
                        {
                            // An empty string is written to satisfy the blank test.
                            valuesForMD[rel.ColumnName] = new Variant("");
                        }
                    }
                    else if (linkCriteria is IsNotNull r8NotNull)
                    {
                        IsNotNull rel = r8NotNull;
                        if (rel.TableName == catalogTableName)
                        {
                            // A non-null default is written by column type: empty string, false or
                            // 0; other types throw.
                            VariantType variantType = factTableColumns.Single(c => c.ColumnName == rel.ColumnName).VariantType;
                            switch (variantType)
                            {
                                case VariantType.String:
                                    valuesForMD[rel.ColumnName] = new Variant("");
                                    break;
                                case VariantType.Boolean:
                                    valuesForMD[rel.ColumnName] = new Variant(false);
                                    break;
                                case VariantType.Integer:
                                    valuesForMD[rel.ColumnName] = new Variant(0);
                                    break;
                                default:
                                    throw new PlanningException(
                                        $"Planning does not support the VariantType of '{variantType}' " +
                                        $"within the '{nameof(IsNotNull)}' filter criterion " +
                                        $"of measure group '{measureGroup.Name}'.");

                            }
                        }
                    }
                    else if (linkCriteria is IsNull r9Null)
                    {
                        IsNull rel = r9Null;
                        if (rel.TableName == catalogTableName)
                        {
                            // The column is written as null.
                            valuesForMD[rel.ColumnName] = Variant.Null;
                        }
                    }
                    else
                    {
                        // Filter criteria types other than those handled above stop the
                        // submission.
                        throw new PlanningException(
                            $"Planning does not support the filter criteria type '{linkCriteria.GetType().FullName}' found within measure group '{measureGroup.Name}'.");
                    }
                }
            }

            return valuesForMD;
        }

        /// <summary>
        /// Adds one row built from the dictionary; columns not named keep the DataTable's default.
        /// Variants without a value become DBNull, and strings longer than
        /// MaximumStringColumnLength are cut to that length. For example, with a limit of 10, a
        /// 14-character value keeps its first 10 characters. A name the table lacks makes the
        /// DataRow indexer throw.
        /// </summary>
        private static void AddRowToDataTable(DataTable dataTable, Dictionary<string, Variant> rowValuesByColumnName)
        {
            DataRow row = dataTable.NewRow();

            foreach (KeyValuePair<string, Variant> col_value in rowValuesByColumnName)
            {
                string col = col_value.Key;
                Variant value = col_value.Value;
                object val = value.HasValue ? value.Value() : DBNull.Value;
                if (val is string strVal && strVal.Length > PlanningDatabaseSchema.MaximumStringColumnLength)
                {
                    val = strVal.Substring(0, PlanningDatabaseSchema.MaximumStringColumnLength);
                }
                row[col] = val;
            }

            dataTable.Rows.Add(row);
        }
    }
}
