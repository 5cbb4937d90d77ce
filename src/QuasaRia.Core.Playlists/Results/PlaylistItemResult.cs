/*
 * Compares one executed playlist item against a stored benchmark run of the same item and records
 * the outcome as a StatusCode. CompareAndSetErrors is the entry point. It checks validation
 * messages first and only then compares data. The data check runs through CompareColumnHeaders,
 * then a cell-by-cell grid scan that calls CompareHierarchyData. Differences are written as
 * markers onto this result's own cells, so the benchmark is only read. Json.NET serializes just
 * the members tagged JsonProperty, and Clone gives each copy its own report result and message
 * list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Playlists.Results;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports;

namespace QuasaRia.Core.Playlists.Results
{
    /// <summary>
    /// Opt-in serialization means Id, Name and the deletion fields are not written to JSON, so a
    /// deserialized instance gets a fresh Id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlaylistItemResult : IRepositoryObject, IHasId, INameable, ICloneable
    {
        /// <summary>
        /// A new Guid is generated on every construction, including when Json.NET rebuilds an
        /// instance.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        private Guid itemId;
        [JsonProperty]
        public Guid ItemId
        {
            get => itemId;
            // The setter also runs during deserialization, so Name is rebuilt from ItemId even
            // though Name itself is not serialized.
            set
            {
                // An empty Guid is rejected here, both when set in code and when read from JSON.
                Contract.RequiresNotEmpty(value, nameof(value));
                itemId = value;
                Name = itemId.ToString();
            }
        }

        public String Name { get; set; }
        [JsonProperty]
        public TimeSpan Duration { get; set; }
        [JsonProperty]
        public StatusCode StatusCode { get; set; }
        [JsonProperty]
        public Exception Exception { get; set; }
        [JsonProperty]
        public IReportResult ReportResults { get; set; }
        [JsonProperty]
        public List<ValidationMessage> ValidationMessages { get; set; }

        [JsonProperty]
        public string SerializedReport { get; set; }
        [JsonProperty]
        public int SerializedReportVersion { get; set; }
        /// <summary>
        /// These three can only be set from inside this assembly.
        /// </summary>
        public DateTime? DateDeleted { get; internal set; }
        public string DeletedBy { get; internal set; }
        public bool Deleted { get; internal set; }

        /// <summary>
        /// MemberwiseClone shares every reference field, so ReportResults and ValidationMessages
        /// are replaced afterwards to keep the copy independent.
        /// </summary>
        public object Clone()
        {
            var cloneThis = (PlaylistItemResult)this.MemberwiseClone();
            // A null ReportResults stays null through the conditional call, and otherwise the
            // report result's own Clone is used.
            cloneThis.ReportResults = (IReportResult)((ICloneable)ReportResults)?.Clone();
            // The list is new, but the ValidationMessage objects in it are the same instances as
            // in the original.
            cloneThis.ValidationMessages = new List<ValidationMessage>(ValidationMessages);
            return cloneThis;
        }

        /// <summary>
        /// Only items that ran with RunOK are compared. Any other status, such as a run failure, is
        /// left untouched so it is not hidden by a benchmark difference.
        /// </summary>
        public void CompareAndSetErrors(PlaylistItemResult benchmarkResult, bool logDataDifferentErrors = false)
        {
            Contract.RequiresNotNull(benchmarkResult, nameof(benchmarkResult));

            // Do not check benchmark for those scripts that did not execute properly
            if (StatusCode == StatusCode.RunOK)
            {
                StatusCode statusCode;
                // A change in validation messages short-circuits the data comparison, so the grid
                // is not marked in that case.
                statusCode = CompareValidationMessages(benchmarkResult);
                if (statusCode == StatusCode.RunOK)
                    statusCode = CompareData(benchmarkResult, logDataDifferentErrors);
                // The outcome overwrites the item's status, so after this call RunOK means the
                // item matched its benchmark.
                StatusCode = statusCode;
            }
        }

        /// <summary>
        /// The logger is resolved from the IoC container for every new instance, including
        /// deserialized and cloned ones.
        /// </summary>
        Microsoft.Extensions.Logging.ILogger<PlaylistItemResult> logger = IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILogger<PlaylistItemResult>>();
        /// <summary>
        /// This returns DataDifferent when either side is not an OLAP result. Otherwise the
        /// column-header status is the starting value and each later difference overwrites it, so
        /// the last difference found in the scan decides the returned code. For example, a header
        /// mismatch followed by a formatting difference in a later cell returns
        /// FormattingDifferent.
        /// </summary>
        private StatusCode CompareData(PlaylistItemResult benchmarkResult, bool logDataDifferentErrors)
        {
            StatusCode statusCode = StatusCode.DataDifferent;
            var olapReportResults = ReportResults as OlapQueryResult;
            var benchmarkOlapReportResults = benchmarkResult.ReportResults as OlapQueryResult;
            if (benchmarkOlapReportResults != null && olapReportResults != null)
            {
                // This call can return RunOK, which then stands as the result when no cell
                // difference is found.
                statusCode = CompareColumnHeaders(olapReportResults, benchmarkOlapReportResults);

                var resultValue = olapReportResults.RawDataGrid;
                var benchmarkValue = benchmarkOlapReportResults.RawDataGrid;

                // The scan runs to the larger of the two sizes, so extra rows or columns on either
                // side are visited. For example, a benchmark with 3 rows against a result with 5
                // visits rows 0 to 4.
                var rowCount = Math.Max(benchmarkValue.RowCount, resultValue.RowCount);
                var colCount = Math.Max(benchmarkValue.ColumnCount, resultValue.ColumnCount);

                for (var j = 0; j < rowCount; j++)
                {
                    ResultsRow benchmarkRowValues = null;
                    ResultsRow rowValues = null;

                    // All Benchmark markers are written onto this result's cells.
                    if (benchmarkValue.RowCount > j)
                    {
                        benchmarkRowValues = benchmarkValue[j];
                    }

                    if (resultValue.RowCount > j)
                    {
                        rowValues = resultValue[j];
                    }

                    // A row that exists only in this result has each of its cells flagged
                    // RowAdded.
                    if (benchmarkRowValues == null)
                    {
                        if (logDataDifferentErrors)
                        {
                            logger.LogInformation("There is a new row of data since the benchmark was created.");
                        }

                        rowValues.ForEach(cell => { cell.Benchmark.RowAdded = true; });
                        statusCode = StatusCode.DataDifferent;
                    }

                    // A row that exists only in the benchmark has no cell here to mark, so only
                    // the status records it.
                    if (rowValues == null)
                    {
                        if (logDataDifferentErrors)
                        {
                            logger.LogInformation("There is a missing row of data since the benchmark was created.");
                        }

                        statusCode = StatusCode.DataDifferent;
                    }

                    if (benchmarkRowValues != null && rowValues != null)
                    {
                        var nCount = benchmarkRowValues.Count();
                        var nCount2 = rowValues.Count();

                        // colCount is the widest row in either grid, and the per-row counts nCount
                        // and nCount2 decide which cells actually exist in this row.
                        for (var i = 0; i < colCount; i++)
                        {
                            DataCell benchmarkCellValue = null;
                            DataCell cellValue = null;
                            if (nCount > i)
                            {
                                benchmarkCellValue = benchmarkRowValues[i];
                            }
                            if (nCount2 > i)
                            {
                                cellValue = rowValues[i];
                            }

                            if (benchmarkCellValue != null && cellValue != null)
                            {
                                // Cells count as different only when their values are unequal, and
                                // only when at least one side holds a non-null value. A benchmark
                                // that holds null or zero against a result with no value is
                                // treated as a match. For example, benchmark 0 against an empty
                                // result passes, while benchmark 5 against 6 is flagged.
                                if (benchmarkCellValue.Value != cellValue.Value &&
                                    !(benchmarkCellValue.Value.HasValue &&
                                      (benchmarkCellValue.Value.Value() == null || benchmarkCellValue.Value.IsZero) &&
                                      !cellValue.Value.HasValue) &&
                                    ((benchmarkCellValue.Value.HasValue && benchmarkCellValue.Value.Value() != null) ||
                                     (cellValue.Value.HasValue && cellValue.Value.Value() != null)))
                                {
                                    if (logDataDifferentErrors)
                                    {
                                        logger.LogInformation("Data Different.  Expected: '{BenchmarkValue}'  Actual:'{ResultsRow}'", benchmarkCellValue.Value, cellValue.Value);
                                    }
                                    statusCode = StatusCode.DataDifferent;
                                    cellValue.Benchmark.HasValueVariance = true;
                                    // The expected value is stored on the result cell so the
                                    // difference can be shown alongside the actual value.
                                    cellValue.Benchmark.Value = benchmarkCellValue.Value;
                                }

                                // The hierarchy check runs for every cell present on both sides,
                                // whether or not its value matched.
                                StatusCode temp = CompareHierarchyData(cellValue, benchmarkCellValue);
                                if (temp != StatusCode.RunOK)
                                {
                                    statusCode = temp;
                                }

                                // The null-conditional chain yields null rather than false when
                                // the benchmark has no format style, so formatting is flagged only
                                // when the benchmark has a style that does not equal this cell's
                                // style.
                                if (benchmarkCellValue.CellFormats?.CombinedFormatStyle?.Equals(
                                        cellValue.CellFormats?.CombinedFormatStyle) == false)
                                {
                                    cellValue.Benchmark.FormattingDifferent = true;
                                    statusCode = StatusCode.FormattingDifferent;
                                }
                            }
                            else if (cellValue != null && benchmarkCellValue == null)
                            {
                                if (logDataDifferentErrors)
                                {
                                    logger.LogInformation("A new column has been added since the benchmark was created.");

                                }
                                statusCode = StatusCode.DataDifferent;
                                // An extra column is flagged on the result cell. A removed column,
                                // handled below, has no result cell to mark.
                                cellValue.Benchmark.ColumnAdded = true;
                            }
                            else if (cellValue == null && benchmarkCellValue != null)
                            {
                                if (logDataDifferentErrors)
                                {
                                    logger.LogInformation("A column has been removed since the benchmark was created.");
                                }
                                statusCode = StatusCode.DataDifferent;
                            }
                        }
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Headers are walked only up to the benchmark's count. A missing header in this result is
        /// reported, while headers beyond the benchmark's count are left to the cell scan. Every
        /// mismatch sets ColumnsDifferent and checking continues.
        /// </summary>
        private StatusCode CompareColumnHeaders(OlapQueryResult olapReportResults,
            OlapQueryResult benchmarkOlapReportResults)
        {
         var   statusCode = StatusCode.RunOK;
            for (int i = 0; i < benchmarkOlapReportResults.ColumnHeaders.Count; i++)
            {
                var benchmarkColHeader = benchmarkOlapReportResults.ColumnHeaders[i];
                if (i < olapReportResults.ColumnHeaders.Count)
                {
                    var columnHeader = olapReportResults.ColumnHeaders[i];
                    if (benchmarkColHeader.Tuple.Count == columnHeader.Tuple.Count)
                    {
                        for (int j = 0; j < benchmarkColHeader.Tuple.Count; j++)
                        {
                            var element1 = benchmarkColHeader.Tuple[j];
                            var element2 = columnHeader.Tuple[j];

                            // Elements that are not equal still match when both are Members with
                            // the same CodeValue. Any other kind of element that differs counts as
                            // a column change.
                            if (element1 != element2)
                            {
                                QuasaRia.Core.Olap.Elements.Members.Member benchmarkMember = element1 as QuasaRia.Core.Olap.Elements.Members.Member;
                                QuasaRia.Core.Olap.Elements.Members.Member member = element2 as QuasaRia.Core.Olap.Elements.Members.Member;
                                if (benchmarkMember != null && member != null)
                                {
                                    if (benchmarkMember.CodeValue != member.CodeValue)
                                    {
                                        statusCode = StatusCode.ColumnsDifferent;
                                    }
                                }
                                else
                                {
                                    statusCode = StatusCode.ColumnsDifferent;
                                }
                            }
                        }
                    }
                    else
                    {
                        statusCode = StatusCode.ColumnsDifferent;
                    }

                    if (benchmarkColHeader.Caption != columnHeader.Caption)
                    {
                        statusCode = StatusCode.ColumnsDifferent;
                    }

                    if (benchmarkColHeader.CellType != columnHeader.CellType)
                    {
                        statusCode = StatusCode.ColumnsDifferent;
                    }

                    if (benchmarkColHeader.Visible != columnHeader.Visible)
                    {
                        statusCode = StatusCode.ColumnsDifferent;
                    }

                }
                else
                {
                    // This result has fewer column headers than the benchmark.
                    statusCode = StatusCode.ColumnsDifferent;
                }
            }

            return statusCode;
        }

        /// <summary>
        /// The cells differ when only one side has hierarchy data, or when both have it and their
        /// Expanded flags differ.
        /// </summary>
        private StatusCode CompareHierarchyData(DataCell cellValue, DataCell benchmarkCellValue)
        {
            StatusCode statusCode = StatusCode.RunOK;

            if (cellValue.HierarchyData != null && benchmarkCellValue.HierarchyData != null)
            {
                if (cellValue.HierarchyData.Expanded != benchmarkCellValue.HierarchyData.Expanded)
                {
                    statusCode = StatusCode.HierarchyDifferent;
                }
            }
            else if (cellValue.HierarchyData != null || benchmarkCellValue.HierarchyData != null)
            {
                if (cellValue.HierarchyData != null || benchmarkCellValue.HierarchyData != null)
                {
                    statusCode = StatusCode.HierarchyDifferent;
                }
            }

            // On a difference, the benchmark's hierarchy data, which may be null, is stored on the
            // result cell's Benchmark marker.
            if (statusCode == StatusCode.HierarchyDifferent)
            {
                cellValue.Benchmark.HierarchyData = benchmarkCellValue.HierarchyData;
            }

            return statusCode;
        }

        /// <summary>
        /// Both lists are sorted by Level and then by Message, so the comparison ignores the order
        /// in which messages were added. Element equality is whatever ValidationMessage.Equals
        /// provides, and a different count always yields ValidationMessagesChanged.
        /// </summary>
        private StatusCode CompareValidationMessages(PlaylistItemResult benchmarkItemResult)
        {
            StatusCode statusCode = StatusCode.RunOK;

            var orderedValidationMessagesResult = ValidationMessages.OrderBy(v => v.Level).ThenBy(v => v.Message);
            var orderedValidationMessagesBenchmark = benchmarkItemResult.ValidationMessages.OrderBy(v => v.Level).ThenBy(v => v.Message);

            if (!orderedValidationMessagesResult.SequenceEqual(orderedValidationMessagesBenchmark))
            {
                statusCode = StatusCode.ValidationMessagesChanged;
            }

            return statusCode;
        }

        /// <summary>
        /// This only forwards to the report result, which needs to be set when this is called.
        /// </summary>
        public void ResetNonPersistables()
        {
            ReportResults.ResetNonPersistables();
        }
    }
}
