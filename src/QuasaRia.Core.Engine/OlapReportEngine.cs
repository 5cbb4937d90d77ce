/*
 * Runs an OLAP report spec from start to finish. It resolves the selected connections to data
 * providers, checks licensed features, fills one consolidating tuple cache from every provider,
 * and then either cross-tabulates measures or just sorts and lays out rows. The measured path goes
 * through CalculatedAndCrossTabulate, which works on the cache held in an
 * ExecuteQueryCommonParameters bag: first-pass calculations, row and column subtotals, post-rollup
 * calculations, missing parent-child rows, a final sort and the second-pass cross-tabulation. Each
 * stage is timed into the result's statistics, and an app setting can make the cache be dumped to
 * XML between stages.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Engine.Calculations;
using QuasaRia.Core.Engine.Crosstabulation;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.Engine.Statistics;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Olap.Reports.Sorting;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Security;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Statistics;
using Microsoft.Extensions.Logging;

#endregion

namespace QuasaRia.Core.Engine
{
    /// <summary>
    /// Implements IOlapEngine and holds no per-query state: each ExecuteQueryAsync call builds its
    /// own cache, calculation engine and parameter bag, and the only instance field is the logger.
    /// </summary>
    public class OlapReportEngine : IOlapEngine
    {
        /// <summary>
        /// Stage name of the statistic that times the whole engine run in ExecuteQueryAsync; it
        /// gets an iteration suffix when CalculationIterations is above one.
        /// </summary>
        public const string TotalEngineTimeStageName = "Total Engine Time";

        /// <summary>
        /// Sets how many times the calculate-and-cross-tabulate step is repeated. At 1 the step
        /// runs once on the real cache and result. At 3, iterations 0 and 1 run on clones,
        /// iteration 2 writes the real result, and the timings of all three are averaged into it.
        /// </summary>
        private static int CalculationIterations = 1;

        private readonly ILogger<OlapReportEngine> logger;

        /// <summary>
        /// The engine has no schema of its own, so every read of this property throws
        /// NotSupportedException.
        /// </summary>
        public ISchemaProvider Schema => throw new NotSupportedException();

        /// <summary>
        /// The logger is resolved from the global IoC container, so the container must be
        /// configured before an engine is constructed.
        /// </summary>
        public OlapReportEngine()
        {
            logger = IocContainer.Instance.Get<ILogger<OlapReportEngine>>();
        }

        /// <summary>
        /// Builds the debug query each provider would run for the spec, using the same connection
        /// resolution and provider selection as execution but without the licence checks. Results
        /// are keyed by provider connection name; a later provider with the same connection name
        /// replaces the earlier entry.
        /// </summary>
        public Dictionary<string, IEnumerable<GeneratedQueryForDebug>> GenerateDebugSql(OlapReportSpec spec, IDataProviderCollection dataProviderCollection)
        {
            Dictionary<string, IEnumerable<GeneratedQueryForDebug>> result = new Dictionary<string, IEnumerable<GeneratedQueryForDebug>>();
            IEnumerable<ConnectionMember> connectionMembers = ConnectionMembers(spec);
            foreach (var dataProvider in GetDataProviders(dataProviderCollection, spec, connectionMembers))
            {
                result[dataProvider.ConnectionName] = dataProvider.GenerateDebugQuery(spec);
            }
            return result;
        }

        /// <summary>
        /// Runs the spec held by the progress object and writes into its OlapQueryResult. A
        /// cancellation found by the checks in this method returns at once, skipping
        /// RefreshResultsView and the last-run statistic. A cancellation seen inside
        /// CalculatedAndCrossTabulate only ends that step, and the refresh below still happens.
        /// </summary>
        public async Task ExecuteQueryAsync(IDataProviderCollection dataProviderCollection, OlapQueryProgress olapQueryProgress)
        {
            Contract.RequiresNotNull(olapQueryProgress, "olapQueryProgress");
            Contract.RequiresNotNull(dataProviderCollection, "dataProviderCollection");
            OlapQueryResult result = olapQueryProgress.OlapQueryResult;
            OlapReportSpec spec = result.ReportSpec;
            CancellationToken cancellationToken = olapQueryProgress.CancellationToken;

            //Cache tuples returned by queries.
            var tupleCache = new ConsolidatingTupleCache();
            // With CalculationIterations at 3, this gives "Total Engine Time (for 3 calculation
            // iterations)"; at 1 it is the plain stage name.
            string totalEngineTimeName = CalculationIterations == 1
                ? TotalEngineTimeStageName
                : string.Format("{0} (for {1} calculation iterations)", TotalEngineTimeStageName, CalculationIterations);

            // Times everything inside this block; the results-view refresh and the last-run
            // statistic below fall outside the timing.
            using (new StatisticStopwatch(totalEngineTimeName, result.Statistics))
            {
                logger.LogDebug("Execute Query started.");

                // A spec with across-axis dimensions but no value columns is not run. The result
                // still gets the view refresh and the last-run statistic below.
                if (spec.AcrossAxisDimensions.Any() && !spec.ColumnDefinitions.Any(c => c.ColumnType == ColumnType.Value))
                {
                    logger.LogDebug("There are no value columns however there are dimensions on the across axis, the report will not be run. Use less restrictive filter criteria so that value columns can be generated.");
                }
                else
                {
                    IEnumerable<ConnectionMember> connectionMembers = ConnectionMembers(spec);

                    // Licence checks come before provider lookup and any data access; a missing
                    // feature surfaces here as LicenceNotFoundException.
                    EnforceLicencing(spec, connectionMembers, dataProviderCollection);
                    if (UserHasCancelled(cancellationToken)) { return; }

                    // The providers come back as a list, so the same instances are reused for
                    // filling, finding dependencies and running calculations.
                    IEnumerable<IDataProvider> dataProvidersInUse = GetDataProviders(dataProviderCollection, spec, connectionMembers);

                    // Compiles calculated dimensions before the cache is filled; it does nothing
                    // when the spec has none.
                    CompileCalculatedDimensions(spec, result);

                    // Must follow provider selection, because calculation dependencies are
                    // discovered against each provider's schema; the down-axis dimensions are
                    // passed to the cache as a second set.
                    IEnumerable<Dimension> dimensionsToStore = FindDimensionsToStore(spec, dataProvidersInUse);
                    tupleCache.Initialise(
                        dimensionsToStore,
                        spec.DownAxisDimensions);

                    // Every provider writes into the same cache, one after another; this method
                    // next checks for cancellation only after all of them have finished.
                    foreach (var dataProvider in dataProvidersInUse)
                    {
                        dataProvider.Fill(tupleCache, olapQueryProgress);
                    }
                    if (UserHasCancelled(cancellationToken)) { return; }

                    // When no rows were fetched, the calculation path is skipped and only column
                    // headers are produced.
                    if (tupleCache.DistinctDownTuples.Any())
                    {
                        await olapQueryProgress.NotifyProgress.UpdateReportProgressAsync(
                                      string.Format("Fetched data, returned {0} rows.", tupleCache.DistinctDownTuples.Count));

                        // Schema queries, and specs with no measure, calculated or across-axis
                        // content, take the sort-only branch below.
                        if (RequiresCrosstabulation(spec))
                        {
                            //REPEAT ALL OF THAT FOR EACH CALCULATION ITERATION AND AVERAGE THE COUNTERS.
                            //IGNORE RESULTS OF ALL BUT THE LAST ITERATION.
                            var iterationStatistics = new List<IResultStatistic>();

                            for (int iteration = 0; iteration < CalculationIterations; iteration++)
                            {
                                // Every iteration but the last works on clones, so only the final
                                // run leaves its data in the real cache and result. With one
                                // iteration, the real cache and result are used directly.
                                var iterationTupleCache = iteration == CalculationIterations -1 ? tupleCache : (ConsolidatingTupleCache)tupleCache.Clone();
                                var iterationQueryResult = iteration == CalculationIterations - 1 ? result : (OlapQueryResult)result.Clone();
                                // A fresh calculation engine is made for each iteration and bound
                                // to that iteration's cache.
                                var calcEngine = new CalculationEngine(
                                                        cancellationToken,
                                                        iterationTupleCache,
                                                        dataProvidersInUse,
                                                        spec);
                                // The parameter bag reads the dump setting and stamps its own file
                                // prefix in its constructor, so each iteration's dumps get
                                // separate file names.
                                var parameters = new ExecuteQueryCommonParameters
                                {
                                    Spec = spec,
                                    Result = iterationQueryResult,
                                    QueryProgress = olapQueryProgress,
                                    TupleCache = iterationTupleCache,
                                    CalcEngine = calcEngine,
                                    CancellationToken = cancellationToken
                                };

                                // A cancellation inside this step returns without an exception, so
                                // the statistics below are still collected and the loop goes on.
                                await CalculatedAndCrossTabulate(parameters, dataProvidersInUse);

                                //Collect the stats from the Query Engine (Query Readers etc) and add to our master list.
                                iterationStatistics.AddRange(iterationQueryResult.Statistics.OfType<Statistic>());

                                //Collect the stats from the calculation engine and add to our master list.
                                iterationStatistics.AddRange(iterationQueryResult.Statistics.OfType<CalculationStatistic>());
                            }

                            // Averaging overwrites elapsed times on the matching statistics
                            // already held in result.Statistics.
                            if (CalculationIterations > 1)
                            {
                                CalculateAverageStatistics(iterationStatistics, result.Statistics);
                            }
                        }
                        else
                        {
                            if (UserHasCancelled(cancellationToken)) { return; }

                            //Even if there's no crosstabulation required, we still need to sort the data for matching processing.
                            var comparer = new TupleComparer(spec.DownColumnDefinitions, spec.MemberCaptions, cancellationToken);
                            // Uses the same TupleComparer ordering as the measured path: by down
                            // column definitions and member captions.
                            tupleCache.SortDownTuples(comparer);

                            // Builds the result from the sorted rows with no calculation, subtotal
                            // or post-rollup step.
                            var crossTabulator = new SecondPassCrossTabulator(spec, tupleCache, result, cancellationToken);
                            crossTabulator.ExecuteWithoutMeasures();
                        }
                    }
                    else
                    {
                        // With no rows, the result gets column headers only.
                        ExecuteQueryAddColumnHeadersToResult(spec, result);
                    }
                }
            }

            // Reached on every path that does not return early, including the skipped
            // no-value-column case, with hidden empty columns honoured.
            result.RefreshResultsView(spec.HideColumnsWithoutData);

            // Added last, after the engine timing has stopped.
            result.Statistics.Add(new LastReportRunStatsitic());
            // The debug log lists every collected statistic, one per line.
            logger.LogDebug(
                "Execute Query completed." + Environment.NewLine +
                result.Statistics.Select(s => s.ToString()).JoinNonNullOrWhitespace(Environment.NewLine));
        }

        /// <summary>
        /// Replaces each elapsed time in resultStatistics with the mean over all iterations. Query
        /// statistics are grouped by stage name, and calculation statistics by calculation unique
        /// name plus execution pass. For example, three "Tuple Caching" entries of 10, 20 and 30 ms
        /// average to 20 ms, which is written onto the first result entry with that stage. Entries
        /// from different steps that share a stage name, such as the two "Hierarchy Rollup" stages,
        /// fall into one group.
        /// </summary>
        private void CalculateAverageStatistics(List<IResultStatistic> iterationStatistics, List<IResultStatistic> resultStatistics)
        {
            //Any query engine stats average
            var stats = iterationStatistics.OfType<Statistic>();
            
            foreach (var group in stats.GroupBy(s => s.Stage))
            {
                // The mean of the ticks is a double; the cast to long drops any fraction of a
                // tick.
                var elapsedAvg = group.Average(s => s.Elapsed.Ticks);

                var averageStat = TimeSpan.FromTicks((long)elapsedAvg);

                // First throws InvalidOperationException when resultStatistics has no entry for
                // the group's stage.
                var matchingResultStat = resultStatistics.OfType<Statistic>().First(s => s.Stage == group.Key);
                matchingResultStat.Elapsed = averageStat;
            }

            //Calculation engine stats average
            var calcStats = iterationStatistics.OfType<CalculationStatistic>();

            // Tuple.Create gives value equality, so a group forms only when both the name and the
            // pass match.
            foreach (var group in calcStats.GroupBy(s => Tuple.Create(s.CalculationUniqueName, s.ExecutionPass)))
            {
                var elapsedAvg = group.Average(s => s.Elapsed.Ticks);

                var averageStat = TimeSpan.FromTicks((long)elapsedAvg);

                var matchingResultStat = resultStatistics.OfType<CalculationStatistic>()
                                                         .First(s=> s.CalculationUniqueName == group.Key.Item1
                                                             && s.ExecutionPass == group.Key.Item2);
                matchingResultStat.Elapsed = averageStat;
            }
        }

        /// <summary>
        /// Runs the measured pipeline in a fixed order: prepare and sort the cache, first-pass
        /// calculations, row subtotals, column subtotals, post-rollup calculations, then
        /// missing-row injection, final sort and cross-tabulation. The cancellation checks sit
        /// between stages and return without changing the result any further.
        /// </summary>
        private async Task CalculatedAndCrossTabulate(ExecuteQueryCommonParameters cp, IEnumerable<IDataProvider> dataProvidersInUse)
        {
            //Remove any tuples that aren't in the active hierarchy. Convert into TypedOlapTuples and sort.
            //For instance on a parent child, we are going to place the default member in the tuple to ensure a value exists, during a rollup we're going to remove all tuples which don't have the 
            //correct leaf member. Eg. When doing asset at coa level, exclude a tuple which has liability so correct value is returned.
            PrepareTupleCache(cp);
            if (UserHasCancelled(cp.CancellationToken)) { return; }

            //Perform calculations on each tuple in the active hierarchy.
            if (cp.Spec.CalculationOrder.Any())
            {
                // The row count reported here is taken after preparation, so excluded tuples are
                // already gone.
                await cp.QueryProgress.NotifyProgress.UpdateReportProgressAsync(
                  string.Format("Executing calculations on {0} rows.", cp.TupleCache.DistinctDownTuples.Count));

                ExecuteFirstPassCalculations(cp);
            }

            if (UserHasCancelled(cp.CancellationToken)) { return; }

            //Calculate subtotals on the rows axis.  
            //Rollup the down axis by summing.  Generates subtotals for down axis given the active hierarchy along the down axis that will need their descendants rolled up.
            //Columns already exist in the result set in the appropriate structure, so need to introduce new rows to satisfy subtotals for these columns to achieve a "rectangular" matrix.
            //Generate subtotal rows by passing innermost tuple for active hierarchy.
            //For Asset at Parent/Child level 2, pass [Asset], null subtotal tuple for Asset1 through to last Asset, then pass [Liability], [Asset] subtotal is running total.

            var activeDownAxisSubtotals = cp.Spec.ActiveHierarchy as SubtotalHierarchy;
            // A missing or non-subtotal hierarchy makes the null-conditional yield null, which is
            // not equal to false, so the rollup is skipped. It runs only when the hierarchy exists
            // and its down side is not empty.
            if (activeDownAxisSubtotals?.IsDownEmpty == false)
            {
                await cp.QueryProgress.NotifyProgress.UpdateReportProgressAsync(
                  string.Format("Calculating row totals on {0} rows.", cp.TupleCache.DistinctDownTuples.Count));

                ExecuteRowSubtotals(cp, activeDownAxisSubtotals);
            }

            //Calculate subtotals on the columns axis.
            if (cp.Spec.ColumnSubtotals?.IsAcrossEmpty == false)
            {
                await cp.QueryProgress.NotifyProgress.UpdateReportProgressAsync("Calculating column totals.");

                ExecuteColumnSubtotals(cp);
            }

            if (UserHasCancelled(cp.CancellationToken)) { return; }

            //Execute calculations on data after subtotal rollup.
            if (cp.CalcEngine.AnyPostRollupCalcs())
            {
                await cp.QueryProgress.NotifyProgress.UpdateReportProgressAsync(
                  string.Format("Executing second pass calculations on {0} rows.", cp.TupleCache.DistinctDownTuples.Count));

                // This may swap cp.TupleCache for a newly built cache; every later step here reads
                // cp.TupleCache, so they all see the swapped cache.
                ExecutePostRollupCalculations(cp);
            }

            // Clears the calculation processors on the spec once this run's calculation passes are
            // done.
            cp.Spec.CalculationProcessors.Clear();

            if (UserHasCancelled(cp.CancellationToken)) { return; }

            //by now we should have distinct down tuples that contain the data populated by the tuple cache (default members in non active hierarchies on 
            //rows)
            //Before we sort and pivot up, need to add rows in from the non active dimensions (where show zeros is true) that don't have any data so far
            //to ensure that there is a complete picture.  This should only be done for dimensions that are down axis dims.
            using (new StatisticStopwatch("Cross Tabulation", cp.Result.Statistics))
            {
                //Add rows for parent child hierarchy members that have no data, unless rows without values are hidden.
                if (!cp.Spec.HideRowsWithoutValues)
                {
                    var activeParentChildHierarchy = cp.Spec.ActiveHierarchy as ParentChildHierarchy;
                    // Missing rows are injected only for a parent-child hierarchy whose dimension
                    // lies on the down axis, and only when rows without values are shown.
                    if (activeParentChildHierarchy != null && cp.Spec.DownAxisDimensions.Contains(activeParentChildHierarchy.Dimension))
                    {
                        InjectMissingBalanceMembers(cp, dataProvidersInUse, activeParentChildHierarchy);
                    }
                }
                
                // Repeats the preparation done in PrepareTupleCache, now after any injected tuples
                // have been appended.
                cp.TupleCache.PrepareForRetrieval();
                // The sort order depends on the hierarchy type; see SortDownTuples.
                SortDownTuples(cp);

                await cp.QueryProgress.NotifyProgress.UpdateReportProgressAsync(string.Format("Cross-tabulating {0} rows.", cp.TupleCache.DistinctDownTuples.Count));
                var crossTabulator = new SecondPassCrossTabulator(cp.Spec, cp.TupleCache, cp.Result, cp.CancellationToken);
                // Runs inside the "Cross Tabulation" stopwatch together with injection and
                // sorting, so that stage's time includes all three.
                crossTabulator.Execute();
            }
        }

        /// <summary>
        /// Logs the cancellation and returns true; callers return early rather than throwing.
        /// </summary>
        private bool UserHasCancelled(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                logger.LogDebug("ReportEngine execution cancelled at request of the user.");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks three licensed features in turn, each only when the spec uses it, and the first
        /// missing one throws and stops the rest. Multi-connection needs more than one active
        /// connection. Planning needs planning sources requested and at least one connection with a
        /// planning provider. Dimension security needs any dimension security selection.
        /// </summary>
        private void EnforceLicencing(
           OlapReportSpec spec,
           IEnumerable<ConnectionMember> connectionMembers,
           IDataProviderCollection dataProviderCollection)
        {
            //Do we have multi connection queries enabled?
            if (connectionMembers.Count() > 1)
            {
                string message =
                    "Your licence does not allow you to query multiple connections simultaneously, " +
                    "please select a connection or contact QuasaRia for a licence key with this feature.";

                EnsureLicenced(LicencedFeature.MultiConnectionQueries, message, spec.SecurityInfo.ClaimsPrincipal);
            }

            //Did the user ask us to include one of the planning data sources, but the feature isn't licenced?
            if (spec.IncludePlanningDataSources &&
                connectionMembers.Any(m => dataProviderCollection.Get(m)?.PlanningDataProvider != null))
            {
                string message =
                    "Your licence does not allow you to use Planning and Budgeting. " +
                    "Please contact QuasaRia for a licence key with this feature.";

                EnsureLicenced(LicencedFeature.Planning, message, null);
            }

            //Did the user ask us to use dimension security, but the feature isn't licenced?
            if (spec.DimensionSecuritySelections.Any())
            {
                string message =
                    "Your licence does not allow you to use Dimension Security. " +
                    "Please contact QuasaRia for a licence key with this feature.";

                EnsureLicenced(LicencedFeature.DimensionSecurity, message, spec.SecurityInfo.ClaimsPrincipal);
            }
        }

        /// <summary>
        /// Collects up to two providers per connection. The main provider is added when ERP sources
        /// are included and it is active for the spec. Its planning provider is added when planning
        /// sources are included, one exists and it is active. For example, two connections with
        /// active main providers, one of which has an active planning provider, give three
        /// providers in connection order.
        /// </summary>
        private static IEnumerable<IDataProvider> GetDataProviders(IDataProviderCollection dataProviderCollection, OlapReportSpec spec, IEnumerable<ConnectionMember> connectionMembers)
        {
            var dataProviders = new List<IDataProvider>();

            foreach (ConnectionMember connectionMember in connectionMembers)
            {
                var dataProvider = dataProviderCollection.Get(connectionMember);
                if (spec.IncludeErpDataSources && dataProvider.IsActive(spec))
                {
                    dataProviders.Add(dataProvider);
                }

                IPlanningDataProvider planningDataProvider = dataProvider.PlanningDataProvider;
                if (spec.IncludePlanningDataSources && planningDataProvider != null && planningDataProvider.IsActive(spec))
                {
                    dataProviders.Add(planningDataProvider);
                }
            }

            // An empty list goes to the contract check together with a message listing the
            // connections' unique names joined by commas.
            Contract.RequiresNotNullOrEmpty(
                dataProviders,
                "OlapReportEngine.GetDataProviders found no data providers for the given OlapReportSpec and connection members: "
                + connectionMembers?.Select(m => m.UniqueName).JoinNonNullOrWhitespace(", ") + ".");

            return dataProviders;
        }

        /// <summary>
        /// Compiles the calculated-dimension processors into the spec, timed as their own stage,
        /// only when the spec orders any calculated dimensions.
        /// </summary>
        private static void CompileCalculatedDimensions(OlapReportSpec spec, OlapQueryResult result)
        {
            if (spec.CalculatedDimensionOrder.Any())
            {
                using (new StatisticStopwatch("Compiling Calculated Dimensions", result.Statistics))
                {
                    CalculationEngine.PrepareCalculatedDimensionProcessors(spec);
                }
            }
        }

        /// <summary>
        /// Readies the freshly filled cache for reads, drops tuples a parent-child hierarchy does
        /// not require, and then sorts rows by the down column definitions. The exclusion here uses
        /// the first-pass rule, which differs from the membership test used in the final sort.
        /// </summary>
        private static void PrepareTupleCache(ExecuteQueryCommonParameters cp)
        {
            using (new StatisticStopwatch("Tuple Caching", cp.Result.Statistics))
            {
                cp.TupleCache.PrepareForRetrieval();

                if (cp.Spec.ActiveHierarchy is ParentChildHierarchy)
                {
                    // secondPass false makes ExcludeNonHierarchyTuples test RequiresMember instead
                    // of HasMember.
                    ExcludeNonHierarchyTuples(cp.Spec.ActiveHierarchy as ParentChildHierarchy, cp.TupleCache, secondPass: false);
                }

                //Sort the tuples by the level they are displayed
                var comparer = new TupleComparer(cp.Spec.DownColumnDefinitions, cp.Spec.MemberCaptions, cp.CancellationToken);
                cp.TupleCache.SortDownTuples(comparer);

                // Writes only when the dump setting on the parameter bag is on.
                DumpTupleCacheToDisk(cp.TupleCache, "AfterTupleCaching", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
            }
        }

        /// <summary>
        /// Runs the pre-rollup calculations under their own stopwatch, with optional cache dumps
        /// before and after, and passes back the calculation engine's success flag.
        /// </summary>
        private static bool ExecuteFirstPassCalculations(ExecuteQueryCommonParameters cp)
        {
            bool calculationsSucceeded;
            using (new StatisticStopwatch("Executing Calculations", cp.Result.Statistics))
            {
                DumpTupleCacheToDisk(cp.TupleCache, "BeforeFirstCalcPass", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
                calculationsSucceeded = cp.CalcEngine.DoPreRollupCalculations(cp.Result.Statistics);
                DumpTupleCacheToDisk(cp.TupleCache, "AfterFirstCalcPass", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
            }

            return calculationsSucceeded;
        }

        /// <summary>
        /// The subtotal-aware sort here replaces the plain sort from PrepareTupleCache. The rollup
        /// engine then receives the cache, the hierarchy and all column definitions, and its
        /// success flag is passed back.
        /// </summary>
        private static bool ExecuteRowSubtotals(ExecuteQueryCommonParameters cp, SubtotalHierarchy activeDownAxisSubtotals)
        {
            bool rollupSucceeded;
            using (new StatisticStopwatch("Hierarchy Rollup", cp.Result.Statistics))
            {
                DumpTupleCacheToDisk(cp.TupleCache, "BeforeRowRollup", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);

                //Sort the downtuples so matching tuples from a specific arrangment of the hierarchy are respected. 
                //Sorted particularly so we can find the final tuple which will hold cumulative values.
                var comparer = new SubtotalHierarchyTupleComparer(cp.Spec.DownColumnDefinitions, activeDownAxisSubtotals, cp.Spec.MemberCaptions,  cp.CancellationToken);
                cp.TupleCache.SortDownTuples(comparer);

                var rollupEngine = new RollupEngine(cp.CancellationToken);
                // The row rollup uses an engine instance that carries the cancellation token,
                // unlike the static column rollup.
                rollupSucceeded = rollupEngine.DoRowSubtotals(cp.TupleCache, activeDownAxisSubtotals, cp.Spec.ColumnDefinitions);
              
                DumpTupleCacheToDisk(cp.TupleCache, "AfterRowRollup", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
            }

            return rollupSucceeded;
        }

        /// <summary>
        /// Rolls up columns using the spec's column subtotal hierarchy. It records under the same
        /// "Hierarchy Rollup" stage name as the row rollup, so a run with both holds two statistics
        /// with that name.
        /// </summary>
        private static void ExecuteColumnSubtotals(ExecuteQueryCommonParameters cp)
        {
            using (new StatisticStopwatch("Hierarchy Rollup", cp.Result.Statistics))
            {
                DumpTupleCacheToDisk(cp.TupleCache, "BeforeColumnRollup", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);

                RollupEngine.DoColumnSubtotals(cp.TupleCache, cp.Spec.ColumnSubtotals, cp.Spec.ColumnDefinitions);

                DumpTupleCacheToDisk(cp.TupleCache, "AfterColumnRollup", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
            }
        }

        /// <summary>
        /// When the grid's dimensions differ from the stored dimensions, FirstPassCrosstabulator
        /// builds a new cache that replaces cp.TupleCache, and the calculation engine is rebound to
        /// it before the post-rollup pass. SequenceEqual is order-sensitive, so the same dimensions
        /// in a different order also trigger the rebuild.
        /// </summary>
        private static bool ExecutePostRollupCalculations(ExecuteQueryCommonParameters cp)
        {
            bool calculationsSucceeded = false;
            using (new StatisticStopwatch("Executing Post Rollup Calculations", cp.Result.Statistics))
            {
                if (!cp.Spec.DimensionsInGrid.SequenceEqual(cp.TupleCache.StoredDimensions))
                {
                    DumpTupleCacheToDisk(cp.TupleCache, "BeforePostRollupConsolidation", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
                    cp.TupleCache = new FirstPassCrosstabulator().Execute(cp.Spec, cp.TupleCache, cp.CancellationToken);
                    cp.CalcEngine.ChangeTupleCache(cp.TupleCache);
                    // A cancellation after the rebuild returns false without running the
                    // post-rollup pass.
                    if (cp.CancellationToken.IsCancellationRequested) return false;
                }

                DumpTupleCacheToDisk(cp.TupleCache, "BeforePostRollupCalcPass", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
                // The post-rollup pass also receives the across-axis dimensions.
                calculationsSucceeded = cp.CalcEngine.DoPostRollupCalculations(cp.Result.Statistics, cp.Spec.AcrossAxisDimensions);
                DumpTupleCacheToDisk(cp.TupleCache, "AfterPostRollupCalcPass", cp.DumpTupleCacheFilenamePrefix, featureToggle: cp.DumpTupleCacheToDisk);
            }

            return calculationsSucceeded;
        }

        /// <summary>
        /// Chooses the final row order by hierarchy type. Subtotal hierarchies use the
        /// subtotal-aware comparer. Parent-child hierarchies first drop tuples whose member is not
        /// in the hierarchy and then use the parent-child comparer. Anything else falls back to the
        /// plain tuple comparer.
        /// </summary>
        private static void SortDownTuples(ExecuteQueryCommonParameters cp)
        {
            var activeDownAxisSubtotals = cp.Spec.ActiveHierarchy as SubtotalHierarchy;
            if (activeDownAxisSubtotals != null)
            {
                var comparer = new SubtotalHierarchyTupleComparer(cp.Spec.DownColumnDefinitions, activeDownAxisSubtotals, cp.Spec.MemberCaptions, cp.CancellationToken);
                cp.TupleCache.SortDownTuples(comparer);
            }
            else if (cp.Spec.ActiveHierarchy is ParentChildHierarchy)
            {
                // secondPass true tests membership with HasMember rather than the first-pass
                // RequiresMember.
                ExcludeNonHierarchyTuples(cp.Spec.ActiveHierarchy as ParentChildHierarchy, cp.TupleCache, secondPass: true);
                var comparer = new ParentChildHierarchyTupleComparer(cp.Spec.DownColumnDefinitions, cp.Spec.ActiveHierarchy as ParentChildHierarchy, cp.Spec.MemberCaptions, cp.CancellationToken);
                // Sorts the list directly rather than going through SortDownTuples as the other
                // branches do.
                cp.TupleCache.DistinctDownTuples.Sort(comparer);
            }
            else
            {
                //Sort the tuples by the level they are displayed
                var comparer = new TupleComparer(cp.Spec.DownColumnDefinitions, cp.Spec.MemberCaptions, cp.CancellationToken);
                cp.TupleCache.SortDownTuples(comparer);
            }
        }

        /// <summary>
        /// Used only when no rows came back. With HideColumnsWithoutData set, every value column is
        /// left out and the rest keep spec order. For example, two down columns and three value
        /// columns give two headers with the flag set, or five without it.
        /// </summary>
        private static void ExecuteQueryAddColumnHeadersToResult(OlapReportSpec spec, OlapQueryResult result)
        {
            foreach (ColumnDefinition colDef in spec.ColumnDefinitions)
            {
                bool addColumnToResult = true;
                if (colDef.ColumnType == ColumnType.Value && spec.HideColumnsWithoutData)
                {
                    //Don't add value columns if we had no data to return.
                    addColumnToResult = false;
                }

                if (addColumnToResult)
                {
                    result.ColumnHeaders.Add(colDef.ToColumnHeader(spec.MemberCaptions));
                }
            }
        }

        /// <summary>
        /// Schema queries never cross-tabulate. Otherwise, a column whose tuple holds a measure
        /// member, the measures dimension or a calculated member is enough, and the loop stops at
        /// the first such column. Failing that, any across-axis dimension forces it. A spec with
        /// only plain down-axis columns returns false.
        /// </summary>
        private static bool RequiresCrosstabulation(OlapReportSpec spec)
        {
            bool crossTabRequired = false;
            if (!spec.IsSchemaQuery)
            {
                for (int colIdx = 0; !crossTabRequired && colIdx < spec.ColumnDefinitions.Count; colIdx++)
                {
                    ColumnDefinition colDef = spec.ColumnDefinitions[colIdx];

                    crossTabRequired = colDef.Tuple.OfType<MeasureMember>().Any() || colDef.Tuple.OfType<MeasuresDimension>().Any();

                    if (!crossTabRequired)
                    {
                        crossTabRequired = colDef.Tuple.OfType<CalculatedMember>().Any();
                    }
                }

                if (!crossTabRequired)
                {
                    crossTabRequired = spec.AcrossAxisDimensions.Any();
                }
            }

            return crossTabRequired;
        }

        /// <summary>
        /// Appends a row for each hierarchy member that has no data yet. Bill-of-materials
        /// hierarchies supply all their members directly. Otherwise, members come from every
        /// provider's schema under the current selections, stripped of calculated and non-hierarchy
        /// members, plus the hierarchy-owned calculations on that dimension. Rows are matched on
        /// CodeValue: with members A, B and C and existing rows for A and C, one row for B is
        /// added.
        /// </summary>
        private static void InjectMissingBalanceMembers(ExecuteQueryCommonParameters cp, IEnumerable<IDataProvider> dataProviders, ParentChildHierarchy activeParentChildHierarchy)
        {
            //Build a list of required leaf members for the report.
            var spec = cp.Spec;
            var tupleCache = cp.TupleCache;

            var hierarchyDimension = activeParentChildHierarchy.Dimension;

            UniqueList<Member> allLeafHierarchyMembers = new UniqueList<Member>();

            if (activeParentChildHierarchy is BillOfMaterialsHierarchy)
            {
                allLeafHierarchyMembers.AddRange(activeParentChildHierarchy.AllMembers);
            }
            else
            {
                //Read all the leaf nodes of the parent child hierarchy
                var getMemberArgs = new GetMembersArgs(spec.CubeUniqueName, activeParentChildHierarchy.Dimension, spec.Selections, cp.CancellationToken);
                foreach (var dataProvider in dataProviders)
                {
                    allLeafHierarchyMembers.AddRange(dataProvider.Schema.GetMembers(getMemberArgs));
                }

                //Drop calculated members and members that are not in the hierarchy.
                var calculatedsNotRequired = new List<Member>();
                foreach (var member in allLeafHierarchyMembers)
                {
                    // Removals are gathered first and applied after the loop, so the list is not
                    // changed while it is being enumerated.
                    if ((member is CalculatedMember) || !activeParentChildHierarchy.HasMember(member))
                    {
                        calculatedsNotRequired.Add(member);
                    }
                }
                foreach (var member in calculatedsNotRequired)
                {
                    allLeafHierarchyMembers.Remove(member);
                }

                //Add just the calculates from the parent-child hierarchy.
                allLeafHierarchyMembers.AddRange(
                    spec.CalculationOrder.Where(
                        c => c.Owner.IsOwnedByHierarchy() && c.Dimension == hierarchyDimension));
            }

            // Custom captions are applied before any rows are built, so injected rows show the
            // overridden captions.
            UpdateCaptions(spec, allLeafHierarchyMembers);

            //Index the members of the hierarchy dimension that already have data.
            var nonActiveTuplesToMatchWith = new Dictionary<Variant, Member>();
            foreach (var tuple in tupleCache.DistinctDownTuples)
            {
                var memberFromActiveDimension = tuple.Member(activeParentChildHierarchy.Dimension);
                if (memberFromActiveDimension != null)
                {
                    // Keyed by CodeValue; a later tuple with the same code overwrites the entry,
                    // which does not matter because only the presence of a key is tested.
                    nonActiveTuplesToMatchWith[memberFromActiveDimension.CodeValue] = memberFromActiveDimension;
                }
            }

            // Serves as a lookup set of down-axis dimensions; ToDictionary throws
            // ArgumentException if the down axis lists a dimension twice.
            var downDimsDictionary = spec.DownAxisDimensions.ToDictionary(d => d, d => d);

            var tuplesToAddToTupleCache = new UniqueList<TypedOlapTuple<Member>>();
            foreach (var leafMemberInHierarchy in allLeafHierarchyMembers)
            {
                // Only hierarchy members whose code has no row yet get a new tuple.
                if (!nonActiveTuplesToMatchWith.ContainsKey(leafMemberInHierarchy.CodeValue))
                {
                    //This leaf hierarchy member has not been returned from the catalog, we need to check whether 
                    //our leaf member has an associated attribute we should be including in this update.
                    TypedOlapTuple<Member> newTuple = new TypedOlapTuple<Member>();

                    //Add the members storage.
                    UniqueList<Member> membersToCheck =
                        new UniqueList<Member>(leafMemberInHierarchy.StorageMembers());

                    //Add this members attribute from the injected information.
                    IHasInjectedAttributes hasInjectedAttributes = leafMemberInHierarchy as IHasInjectedAttributes;
                    if (hasInjectedAttributes != null)
                    {
                        membersToCheck.AddRange(hasInjectedAttributes.AllAttributes);
                    }

                    foreach (var memberInHierarchy in membersToCheck)
                    {
                        // Storage members and injected attributes on dimensions off the down axis
                        // are left out of the new row.
                        if (downDimsDictionary.ContainsKey(memberInHierarchy.Dimension))
                        {
                            newTuple.Add(memberInHierarchy);
                        }
                    }

                    tuplesToAddToTupleCache.Add(newTuple);
                }
            }

            // New rows hold members only and are appended unsorted; the sort that follows in
            // CalculatedAndCrossTabulate puts them in place.
            tupleCache.DistinctDownTuples.AddRange(tuplesToAddToTupleCache);
        }

        /// <summary>
        /// Sets a caption override, in place, on each member whose selection member has a custom
        /// element caption in the spec; members without one keep their caption.
        /// </summary>
        private static void UpdateCaptions(OlapReportSpec spec, UniqueList<Member> members)
        {
            //Fix captions against custom HL names.
            foreach (var member in members)
            {
                var selectionMember = member.SelectionMember();
                ElementCaption customCaption;
                if (spec.ElementCaptionsBySelectionMember.TryGetValue(selectionMember, out customCaption))
                {
                    member.SetCaptionOverride(customCaption.Caption);
                }
            }
        }

        /// <summary>
        /// Resolves the active connection members from the spec's connection selection. A spec
        /// without a connection selection is logged as a warning and rejected with
        /// InvalidOperationException.
        /// </summary>
        private IEnumerable<ConnectionMember> ConnectionMembers(OlapReportSpec spec)
        {
            var connectionSelection = SelectionHelpers.ConnectionSelection(spec.Selections);
            if (connectionSelection == null)
            {
                string exMessage = "Cannot find selection for the connections.";
                logger.LogWarning(exMessage);
                throw new InvalidOperationException(exMessage);
            }
            var connectionDimension = connectionSelection.Dimension as ConnectionDimension;
            return connectionDimension.ActiveMembers(connectionSelection);
        }

        /// <summary>
        /// Writes an XML dump of the whole cache only when featureToggle is set. Files go to a
        /// ReportEngine folder under the common application data folder and are named
        /// prefix_stage.xml, for example "&lt;ticks&gt;_AfterRowRollup.xml". The directory creation
        /// call runs on every dump.
        /// </summary>
        private static void DumpTupleCacheToDisk(ITupleCache tupleCache, string stage, string fileNamePrefix, bool featureToggle = false)
        {
            if (featureToggle)
            {
                var fileSystem = IocContainer.Instance.Get<IDirectory>();
                var filename = Path.Combine(
                    Paths.CommonApplicationDataFolder,
                    "ReportEngine");

                fileSystem.CreateDirectory(filename);
                filename = Path.Combine(
                    filename,
                    fileNamePrefix + "_" + stage + ".xml");

                tupleCache.FullCacheDump().WriteXml(filename);
            }
        }

        /// <summary>
        /// Removes every row containing a tuple that does not belong to the parent-child hierarchy.
        /// Empty tuples, and tuples with no member on the hierarchy's dimension, are kept. A
        /// calculated member on that dimension is kept only if it is owned by a hierarchy. Any
        /// other member is tested with RequiresMember in the first pass and HasMember in the
        /// second. Only the first member on that dimension in each tuple is examined.
        /// </summary>
        public static void ExcludeNonHierarchyTuples(ParentChildHierarchy hierarchy, ConsolidatingTupleCache tupleCache, bool secondPass)
        {
            // Matches are collected and removed after the scan, so the list is not modified while
            // it is enumerated.
            var tuplesToRemove = new List<TypedOlapTuple<Member>>();

            // With no rows the scan is skipped, but the remove call below still runs with an empty
            // list.
            if (tupleCache.DistinctDownTuples.Any())
            {
                //Filter the tuples out that aren't in the active parent child hierarchy.
                foreach (TypedOlapTuple<Member> tuple in tupleCache.DistinctDownTuples)
                {
                    if (tuple.Any())
                    {
                        //Find member on the same dimension to the active parent child hierarchy.
                        var activeTupleMember = tuple.FirstOrDefault(m => m.Dimension == hierarchy.Dimension);
                        
                        //Check if the tuple is a calculated member and not owned by anyone.
                        var calculatedActiveMember = activeTupleMember as CalculatedMember;
                        if (calculatedActiveMember != null)
                        {
                            if (!calculatedActiveMember.Owner.IsOwnedByHierarchy())
                            {
                                tuplesToRemove.Add(tuple);
                            }
                        }
                        else if (activeTupleMember != null)
                        {
                            bool exclude = false;
                            if (secondPass)
                            {
                                exclude = !hierarchy.HasMember(activeTupleMember);
                            }
                            else
                            {
                                exclude = !hierarchy.RequiresMember(activeTupleMember);
                            }

                            if (exclude)
                            {
                                tuplesToRemove.Add(tuple);
                            }
                        }
                    }
                }
            } 

            tupleCache.RemoveRowsIncludingTuples(tuplesToRemove);
        }

        /// <summary>
        /// Decides which dimensions each cached tuple keeps. These are the measures dimension
        /// unless this is a schema query, the across and down axes, the dimensions calculations
        /// depend on, calculated dimensions with their own dependencies, and bucketing dimensions.
        /// Any data dimension lacking a code attribute dimension stops the run with
        /// RequiredDimensionsNotAvailableException naming those dimensions.
        /// </summary>
        private static IEnumerable<Dimension> FindDimensionsToStore(OlapReportSpec spec, IEnumerable<IDataProvider> dataProviders)
        {
            var dimensionsToStore = new UniqueList<Dimension>();

            if (!spec.IsSchemaQuery)
            {
                //Calculations aren't supposed to have measures members in them, so measures dimension needs to be added.
                dimensionsToStore.Add(spec.MeasuresDimension);
            }
            dimensionsToStore.AddRange(spec.AcrossAxisDimensions);
            dimensionsToStore.AddRange(spec.DownAxisDimensions);

            if (spec.CalculationOrder.Any())
            {
                // Adds CustomeFieldDependancies which may not have a role on the down axis or across axis.
                foreach (var dataProvider in dataProviders)
                {
                    // Dependencies are worked out against each provider's schema in turn, so a
                    // dimension needed through only one provider is still stored.
                    var dependencies = new CalculationDependencies(dataProvider.Schema, spec.Selections, spec.CubeUniqueName, false);
                    dependencies.DetermineDependencies(spec.CalculationOrder, spec.CalculatedDimensionOrder);
                    dimensionsToStore.AddRange(dependencies.RequiredDimensions);
                }
            }

            foreach (var calcDim in spec.CalculatedDimensionOrder)
            {
                dimensionsToStore.Add(calcDim);
                dimensionsToStore.AddRange(calcDim.DimensionDependencies);
            }

            dimensionsToStore.AddRange(spec.BucketingDimensions);
      
            // Checked last, after every source has added its dimensions.
            var missingDims = dimensionsToStore.OfType<DataDimension>().Where(d => d.CodeAttributeDimension == null);
            if(missingDims.Any())
            {
                throw new RequiredDimensionsNotAvailableException(missingDims);
            }

            return dimensionsToStore;
        }

        /// <summary>
        /// The constructor is the only call in the try block, so any licence failure surfaces from
        /// it, and the instance is not kept. A missing licence is rethrown as a new
        /// LicenceNotFoundException that carries the feature-specific message, with the original as
        /// the inner exception. Any other failure is logged and rethrown by throw, which keeps its
        /// stack trace.
        /// </summary>
        private void EnsureLicenced(LicencedFeature licencedFeature, string notLicencedMessage, ClaimsPrincipal user)
        {
            try
            {
                new RequiresLicenceCodeBlock(
                   licencedFeature, user);
            }
            catch (LicenceNotFoundException ex)
            {
                logger.LogInformation(notLicencedMessage);
                throw new LicenceNotFoundException(notLicencedMessage, ex);
            }
            catch (Exception ex)
            {
                logger.LogInformation(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// This class passes a number of parameters around methods during query execution.
        /// </summary>
        private class ExecuteQueryCommonParameters
        {
            public OlapQueryProgress QueryProgress { get; set; }
            public OlapQueryResult Result { get; set; }
            public OlapReportSpec Spec { get; set; }
            public CancellationToken CancellationToken { get; set; }
            /// <summary>
            /// Replaced by ExecutePostRollupCalculations when the cache is rebuilt, so read it from
            /// here rather than holding an earlier reference.
            /// </summary>
            public ConsolidatingTupleCache TupleCache { get; set; }
            public CalculationEngine CalcEngine { get; set; }

            /// <summary>
            /// Read once, when the bag is constructed, from the app setting DumpTupleCacheToDisk,
            /// which defaults to false.
            /// </summary>
            public bool DumpTupleCacheToDisk { get; }
            public string DumpTupleCacheFilenamePrefix { get; }

            public ExecuteQueryCommonParameters()
            {
                var appSettings = IocContainer.Instance.Get<IAppSettings>();
                DumpTupleCacheToDisk = appSettings.Get("DumpTupleCacheToDisk", false);
                // The tick count at construction becomes the prefix, so every dump from one bag
                // shares it and bags created at different ticks, such as separate iterations, get
                // different prefixes.
                DumpTupleCacheFilenamePrefix = DateTime.Now.Ticks.ToString();
            }
        }
    }
}
