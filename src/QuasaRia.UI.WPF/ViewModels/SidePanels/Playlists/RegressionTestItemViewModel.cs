/*
 * A view model for one playlist item in a regression test run: it runs the item's report from the
 * repository and compares the output with a stored benchmark result. It then exposes the outcome
 * to bindings as status, duration, message and exception. Run replaces Result, fetches and
 * deserializes the report, runs it synchronously and loads the benchmark on first need. It
 * compares the two, may drop the report data of a passing run, and ends with OnResultChanged.
 * SetBenchmark swaps the baseline and marks it dirty, and SaveBenchmark writes a dirty baseline to
 * the repository. The displayed StatusCode is held separately from Result.StatusCode, and Message
 * reads the displayed one.
 */
using System;
using System.Diagnostics;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Engine.Helpers;
using QuasaRia.Core.Engine.Statistics;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Playlists.Playlists;
using QuasaRia.Core.Playlists.Results;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.ApiClient;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists
{
    /// <summary>
    /// Represents a regression test item (playlist item result) in the MVVM UI.
    /// </summary>
    public class RegressionTestItemViewModel : QuasaRiaViewModel, IDisposable
    {
        #region Private
        /// <summary>
        /// Asked after a passing, uncancelled run that had a benchmark comparison step; when it
        /// returns true, that run's report data is cleared and dropped.
        /// </summary>
        private Func<bool> clearResultsIfRunOk;
        private bool disposed;
        /// <summary>
        /// Set by SetBenchmark and cleared only by a successful SaveBenchmark; while set, Run keeps
        /// Benchmark in memory even when it drops the report data.
        /// </summary>
        private bool benchmarkDirty;
        /// <summary>
        /// The status shown in the UI; Run and SetBenchmark copy values into it from
        /// Result.StatusCode at chosen points, so the two can differ while a run is in progress.
        /// </summary>
        private StatusCode statusCode;

        #endregion //Private

        #region Properties

        public PlaylistItem PlaylistItem { get; private set; }
        public RegressionTestViewModel PlaylistViewModel { get; private set; }

        /// <summary>
        /// Guid.Empty means no benchmark; the id can be set while Benchmark is still null, because
        /// Run loads it only when first needed.
        /// </summary>
        public bool HasBenchmark { get { return BenchmarkId != Guid.Empty; } }

        public string HasBenchmarkDisplayString { get { return new Variant(HasBenchmark).ToString(); } }

        public Guid BenchmarkId
        {
            // Reads and writes through to the PlaylistItem, so SetBenchmark changes the item
            // itself and not just this view model.
            get { return PlaylistItem.BenchmarkId; }
            private set { PlaylistItem.BenchmarkId = value; }
        }

        /// <summary>
        /// The baseline that Run compares against; it stays null until it is loaded or set, and can
        /// be dropped again after a passing run.
        /// </summary>
        public PlaylistItemResult Benchmark
        {
            get;
            private set;
        }

        /// <summary>
        /// Replaced with a new instance at the start of every Run, so the previous outcome is gone
        /// even if the new run fails.
        /// </summary>
        public PlaylistItemResult Result
        {
            get;
            private set;
        }

        /// <summary>
        /// A result that exists but carries no report data counts as having no result, which also
        /// hides its duration; its message still shows.
        /// </summary>
        public bool HasResult { get { return Result?.ReportResults != null; } }

        public Guid ItemId { get { return PlaylistItem.ItemId; } }

        public StatusCode StatusCode
        {
            get { return statusCode; }
            set
            {
                if (statusCode != value)
                {
                    statusCode = value;
                    RaisePropertyChanged(() => StatusCode);
                    RaisePropertyChanged(() => Message);
                    RaisePropertyChanged(() => HasMessage);
                }
            }
        }

        public TimeSpan Duration
        {
            // Zero when there is no report data, which makes DurationDisplay empty as well.
            get { return HasResult ? Result.Duration : TimeSpan.FromSeconds(0); }
        }

        public string DurationDisplay
        {
            get
            {
                // A zero duration gives an empty string, so a cleared or failed result shows no
                // time at all.
                return Duration.TotalMilliseconds > 0.0D ? Duration.ToSecondsString() : String.Empty;
            }
        }

        public RepositoryObjectViewModel RepositoryObject { get; private set; }

        public Exception Exception
        {
            get
            {
                return Result?.Exception;
            }
        }

        public string StackTrace
        {
            get
            {
                return Result?.Exception?.StackTrace;
            }
        }

        public bool HasException
        {
            get { return Exception != null; }
        }

        public bool HasMessage
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Message);
            }
        }

        public string Message
        {
            get
            {
                // Checks run in priority order: an exception message wins, then the text for the
                // displayed StatusCode; statuses not listed here, such as Running or NotRun, give
                // an empty string.
                var retVal = String.Empty;
                if (Result != null)
                {
                    var showVersionMessage = false;
                    if (Result.Exception != null)
                    {
                        retVal = Result.Exception.Message;
                    }
                    else if (StatusCode == StatusCode.RunOK)
                    {
                        // Empty when the report data was cleared after a passing run, because
                        // GetSuccessfulMessage needs an OlapQueryResult.
                        retVal = GetSuccessfulMessage(Result.ReportResults);
                    }
                    else if (StatusCode == StatusCode.ColumnsDifferent)
                    {
                        retVal = "There are differences in the column definitons between the report and the benchmark.";
                        showVersionMessage = true;
                    }
                    else if (StatusCode == StatusCode.DataDifferent)
                    {
                        retVal = "There are differences in the data returned by the report and the benchmark.";
                        showVersionMessage = true;
                    }
                    else if (StatusCode == StatusCode.ValidationMessagesChanged)
                    {
                        retVal = "There are differences in the validation messages between the report and the benchmark.";
                        showVersionMessage = true;
                    }
                    else if (StatusCode == StatusCode.HierarchyDifferent)
                    {
                        retVal = "There are differences in the hierarchy data between the report and the benchmark.";
                        showVersionMessage = true;
                    }
                    else if (StatusCode == StatusCode.PlaylistItemDeleted)
                    {
                        // The deletion date is optional, so there is a fallback text without the
                        // date and user.
                        if (Result.DateDeleted.HasValue)
                        {
                            retVal = $"The report was deleted from the repository on {Result.DateDeleted.Value.ToShortDateAndTimeString()} by {Result.DeletedBy}.";
                        }
                        else
                        {
                            retVal = "The report was deleted from the repository.";
                        }
                    }
                    else if (StatusCode == StatusCode.FormattingDifferent)
                    {
                        // Formatting differences leave showVersionMessage false, so they never get
                        // the version note.
                        retVal = "There are differences in the formatting between the report and the benchmark.";
                    }
                    if (showVersionMessage)
                    {
                        var resultVersion = Result.SerializedReportVersion;
                        var benchmarkVersion = Benchmark?.SerializedReportVersion;
                        // The note needs a loaded benchmark with a version: for example, result
                        // version 5 against benchmark 3 adds it, while a null Benchmark makes
                        // HasValue false and adds nothing.
                        if (resultVersion > benchmarkVersion.GetValueOrDefault() && benchmarkVersion.HasValue)
                        {
                            retVal += Environment.NewLine + Environment.NewLine;
                            retVal += "The report has a new version since the benchmark was created." + Environment.NewLine;
                            retVal += "It would be a good idea to review the benchmark and update if necessary.";
                        }
                    }
                }
                return retVal;
            }
        }

        public IReportResult LastQueryResult
        {
            get
            {
                // Null before any run, after ClearResults, and after a passing run whose data was
                // dropped.
                return Result?.ReportResults;
            }
        }

        #endregion //Properties

        #region Constructor
        public RegressionTestItemViewModel(RegressionTestViewModel playlistViewModel, PlaylistItem playlistItem, RepositoryObjectDescriptorModel descriptor, Func<bool> clearResultsIfRunOk)
        {
            // The clearResultsIfRunOk delegate is not checked here; Run invokes it after a passing
            // comparison.
            Contract.RequiresNotNull(playlistViewModel, nameof(playlistViewModel));
            Contract.RequiresNotNull(playlistItem, nameof(playlistItem));
            Contract.RequiresNotNull(descriptor, nameof(descriptor));
            PlaylistViewModel = playlistViewModel;
            PlaylistItem = playlistItem;
            // Built from the constructor's descriptor; Run later overwrites its serialized object
            // and version with the server's copy.
            RepositoryObject = RepositoryObjectViewModel.Create(descriptor);
            this.clearResultsIfRunOk = clearResultsIfRunOk;
        }

        #endregion //Constructor

        #region Public Methods

        public void ClearResults()
        {
            // Only Result is cleared; Benchmark and the dirty flag are left as they are.
            Result = null;
            OnResultChanged();
        }

        public void SetBenchmark(PlaylistItemResult benchmark)
        {
            // Stores a clone rather than the caller's instance; passing null clears the benchmark
            // and resets BenchmarkId to Guid.Empty.
            Benchmark = (PlaylistItemResult)benchmark?.Clone();
            BenchmarkId = Benchmark == null ? Guid.Empty : Benchmark.Id;
            // Marked dirty even when the benchmark is null, but SaveBenchmark then writes nothing
            // because it also requires Benchmark.
            benchmarkDirty = true;
            RaisePropertyChanged(() => HasBenchmarkDisplayString);
            // Result is used without a null check, so this may only be called after a run has set
            // Result; accepting a new benchmark marks the current run, and its display, as passing.
            Result.StatusCode = StatusCode.RunOK;
            StatusCode = StatusCode.RunOK;
            OnResultChanged();
        }

        public void Dispose()
        {
            // The flag makes repeat calls no-ops; ClearResults runs first, so bindings are
            // notified before the references are dropped.
            if (!disposed)
            {
                ClearResults();
                Benchmark = null;
                clearResultsIfRunOk = null;
                PlaylistViewModel = null;
                PlaylistItem = null;
                RepositoryObject = null;
                disposed = true;
            }
        }

        public bool SaveBenchmark()
        {
            // Returns true when there is nothing to save; it returns false only when the save
            // request reports errors, and then the dirty flag stays set so a later call saves
            // again.
            var retVal = true;
            if (benchmarkDirty && Benchmark != null)
            {
                var api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                // Benchmarks are saved into the special folder of type PlaylistBenchmark.
                var specialPlaylistBenchmarkFolder = IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolder(FolderType.PlaylistBenchmark);
                var request = api.RepositoryObjects.Save(specialPlaylistBenchmarkFolder.Id.ToString(), Benchmark, null);
                if (request.HasErrors)
                {
                    retVal = false;
                }
                else
                {
                    this.benchmarkDirty = false;
                }
            }
            return retVal;
        }

        public void Run(ThreadCancellationToken threadCancellationToken)
        {
            // A null or already cancelled token makes Run return at once, with no change to Result
            // and no notification.
            if (threadCancellationToken != null && !threadCancellationToken.IsCancellationRequested)
            {
                var stopWatch = new Stopwatch();
                var serverApi = IocContainer.Instance.Get<QuasaRiaServerRepositoryObjectsApi>();
                // The result is keyed by the item's id and set as Result immediately, so bindings
                // see the new, empty run as it progresses.
                var result = new PlaylistItemResult { ItemId = ItemId };
                this.Result = result;
                try
                {
                    var descriptorRequest = serverApi.GetRepositoryObjectDescriptor(ItemId.ToString(), true);
                    if (descriptorRequest.ResultOk)
                    {
                        var serverReportDescriptor = descriptorRequest.Result;
                        // The serialized report and its version are recorded even for deleted
                        // items; Message later compares this version with the benchmark's.
                        result.SerializedReport = serverReportDescriptor.SerializedObject;
                        result.SerializedReportVersion = serverReportDescriptor.Version;
                        // A deleted or missing report is not run at all; ReportResults stays null,
                        // so HasResult is false, but Message still shows the deletion text.
                        if (serverReportDescriptor.Deleted || !serverReportDescriptor.Exists)
                        {
                            StatusCode = StatusCode.PlaylistItemDeleted;
                        }
                        else
                        {
                            var newLogger = IocContainer.Instance.Get<ILogger<RegressionTestItemViewModel>>();
                            using (newLogger.BeginScope("ReportId", serverReportDescriptor.Id))
                            {
                                // Get the report ourselves so we have access to the validation messages.
                                var olapReportRunner = IocContainer.Instance.Get<OlapReportRunner>();
                                // Keeps the displayed repository object in step with the server
                                // copy that is about to run.
                                RepositoryObject.Descriptor.SerializedObject = serverReportDescriptor.SerializedObject;
                                RepositoryObject.Descriptor.Version = serverReportDescriptor.Version;
                                var olapReportSerializer = new OlapReportSerializer();
                                var appServices = IocContainer.Instance.Get<ISecurityInfo>();
                                // The validation messages come out of deserialization and are
                                // stored on the result below next to the report data.
                                var olapReport = SerializedObject.Deserialize<OlapReport>(serverReportDescriptor.Id.ToString(), serverReportDescriptor.Name, serverReportDescriptor.SerializedObject, olapReportSerializer, appServices, out IEnumerable<ValidationMessage> validationMessages);
                                // The setter notifies bindings at once, so the UI shows Running
                                // while RunSync blocks.
                                StatusCode = StatusCode.Running;
                                result.ValidationMessages = validationMessages.ToList();
                                stopWatch.Start();
                                // Runs synchronously on the calling thread with no progress
                                // reporting; the token is passed so the runner can observe
                                // cancellation.
                                result.ReportResults = olapReportRunner.RunSync(olapReport, new NullNotifyProgress(), threadCancellationToken);
                                // Marked as passing before the comparison; CompareAndSetErrors
                                // below can replace this status, which the check on
                                // Result.StatusCode after it relies on.
                                result.StatusCode = StatusCode.RunOK;
                                stopWatch.Stop();

                                var logMessage = ReportRunLog.CreateLogMessage(olapReport.Name, ReportType.Normal, result.ReportResults as OlapQueryResult);
                                newLogger.LogInformation(logMessage);
                                // Writes statistics only when the setting allows it; see the
                                // LogStatistics overload that reads the setting.
                                LogStatistics(result);

                                // The report has already run and been logged; a cancellation
                                // noticed now skips the benchmark comparison and marks the result
                                // as NotRun instead of comparing partial output.
                                if (threadCancellationToken.IsCancellationRequested)
                                {
                                    result.StatusCode = StatusCode.NotRun;
                                    StatusCode = StatusCode.NotRun;
                                }
                                else
                                {
                                    if (HasBenchmark)
                                    {
                                        // The benchmark is loaded lazily: only when an id is set
                                        // and nothing is in memory yet.
                                        if (Benchmark == null)
                                        {
                                            var benchmarkRequest = serverApi.GetRepositoryObjectDescriptor(BenchmarkId.ToString(), true);
                                            if (benchmarkRequest.ResultOk)
                                            {
                                                // A benchmark descriptor that no longer exists is
                                                // skipped without logging; Benchmark stays null and
                                                // no comparison happens, so the run keeps RunOK.
                                                if (benchmarkRequest.Result.Exists)
                                                {
                                                    var serverBenchmarkDescriptor = benchmarkRequest.Result;
                                                    this.Benchmark = serverApi.Deserialize<PlaylistItemResult>(serverBenchmarkDescriptor.Id.ToString(),
                                                                                                               serverBenchmarkDescriptor.Name,
                                                                                                               serverBenchmarkDescriptor.SerializedObject,
                                                                                                               out var deserializeValidationMessages);
                                                }
                                            }
                                            else
                                            {
                                                // A failed benchmark request is logged but does not
                                                // fail the run.
                                                var msg = benchmarkRequest.GetErrorMessage(null);
                                                IocContainer.Instance.Get<IOldLogger>().Error<RegressionTestItemViewModel>(msg, null);
                                            }
                                        }

                                        if (Benchmark != null)
                                        {
                                            result.CompareAndSetErrors(Benchmark, false);
                                        }
                                    }

                                    newLogger.LogInformation("Benchmark run for report '{reportName}' completed in {seconds} seconds with status code {statusCode}.", olapReport.Name, stopWatch.Elapsed.TotalSeconds, Result.StatusCode);
                                    // Only passing runs are trimmed, and only when the delegate
                                    // agrees; afterwards HasResult is false and Duration is zero
                                    // for this item.
                                    if (Result.StatusCode == StatusCode.RunOK && clearResultsIfRunOk())
                                    {
                                        ((OlapQueryResult)Result.ReportResults)?.Clear();
                                        Result.ReportResults = null;
                                        // An unsaved benchmark is kept so SaveBenchmark can still
                                        // write it; a saved one is dropped and loaded again by the
                                        // next Run.
                                        if (!benchmarkDirty)
                                        {
                                            Benchmark = null;
                                        }
                                    }
                                    // Copies the final status, after the comparison, into the
                                    // displayed status.
                                    StatusCode = Result.StatusCode;
                                }
                                // Duration covers the period from just before RunSync to just
                                // after the result is marked passing.
                                result.Duration = stopWatch.Elapsed;
                                result.StatusCode = StatusCode.RunOK;
                            }
                        }
                    }
                    else
                    {
                        // The error text is wrapped in an exception so that Message and
                        // HasException show why the descriptor could not be fetched.
                        StatusCode = StatusCode.RunWithErrors;
                        var msg = descriptorRequest.GetErrorMessage(null);
                        result.Exception = new Exception(msg);
                        IocContainer.Instance.Get<IOldLogger>().Error<RepositoryFolderViewModel>(msg, null);
                    }
                }
                catch (Exception ex)
                {
                    // A duration is recorded only if the failure happened while the stopwatch was
                    // running; otherwise the result keeps its default duration.
                    if (stopWatch.IsRunning)
                    {
                        stopWatch.Stop();
                        result.Duration = stopWatch.Elapsed;
                    }
                    StatusCode = StatusCode.RunWithErrors;
                    result.StatusCode = StatusCode.RunWithErrors;
                    result.Exception = ex;
                }
                // Every path that gets past the token check ends here, including exceptions, so
                // bindings refresh once per run.
                OnResultChanged();
            }
        }

        #endregion //Public Methods

        #region Private Methods
        private void LogStatistics(PlaylistItemResult playlistItemResult)
        {
            var appSettings = IocContainer.Instance.Get<IAppSettings>();
            // Statistics logging is off unless the LogRegressionRunStatistics setting is true.
            var logRegressionRunStatistics = appSettings.Get("LogRegressionRunStatistics", false);
            if (logRegressionRunStatistics)
            {
                // The direct cast requires an OlapQueryResult; any other type throws, and Run's
                // catch turns that into RunWithErrors.
                var allStats = ((OlapQueryResult)playlistItemResult.ReportResults).Statistics;
                var newLogger = IocContainer.Instance.Get<ILogger<RegressionTestItemViewModel>>();
                // Each category is logged with its own label; every statistic of that type becomes
                // one log line.
                LogStatistics(newLogger, "Engine", allStats.OfType<Statistic>());
                LogStatistics(newLogger, "Data", allStats.OfType<CountStatistic>());
                LogStatistics(newLogger, "Calculation Errors", allStats.OfType<CalculationErrorStatistic>());
                LogStatistics(newLogger, "Calculations", allStats.OfType<CalculationStatistic>());
            }
        }

        private void LogStatistics(ILogger<RegressionTestItemViewModel> newLogger, string statType, IEnumerable<IResultStatistic> statistics)
        {
            foreach (IResultStatistic s in statistics)
            {
                var statItems = s.ToColumnArray();
                // Headers and column values are paired by index and joined with tabs: headers Rows
                // and Time with values 10 and 2 give "Rows\t10\tTime\t2". A statistic needs at
                // least as many columns as headers.
                var line = ((IEnumerable<object>)s.HeaderLabels()).Select((object h, Int32 i) => String.Format("{0}\t{1}", h, statItems[i])).JoinNonNullOrWhitespace("\t");
                newLogger.LogInformation("{type}\t{entry}", statType, line);
            }
        }

        private string GetSuccessfulMessage(IReportResult queryResult)
        {
            var retVal = string.Empty;
            var olapResult = queryResult as OlapQueryResult;
            // Empty unless the displayed status is RunOK and the data is an OlapQueryResult;
            // otherwise it is, for example, "Rows: 10, Columns: 3." followed by one line per
            // last-run statistic.
            if (StatusCode == StatusCode.RunOK && olapResult != null)
            {
                var messageBuilder = new StringBuilder();
                messageBuilder.AppendFormat("Rows: {0}, Columns: {1}.", olapResult.ResultsView.Count, olapResult.ResultsView.ColumnCount);
                messageBuilder.AppendLine();
                olapResult.Statistics.OfType<LastReportRunStatsitic>().ForEach(s => messageBuilder.AppendLine(s.ToString()));
                retVal = messageBuilder.ToString();
            }
            return retVal;
        }

        private void OnResultChanged()
        {
            // StatusCode is raised here even when it is unchanged, because its setter only
            // notifies on a change. This refreshes all the result-derived values in one pass.
            RaisePropertyChanged(() => StatusCode);
            RaisePropertyChanged(() => Duration);
            RaisePropertyChanged(() => DurationDisplay);
            RaisePropertyChanged(() => Exception);
            RaisePropertyChanged(() => HasException);
            RaisePropertyChanged(() => Message);
            RaisePropertyChanged(() => HasMessage);
            RaisePropertyChanged(() => LastQueryResult);
        }

        #endregion //Private Methods
    }
}
