using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.Scheduler.Tasks
{
    public abstract class PackageItemsWorkflowTask : WorkflowTask
    {
        /// <summary>
        /// Collects report results written since this task type last ran, keeping their original
        /// order.
        /// </summary>
        protected IEnumerable<ReportResults> GetReportResultsToProcess(IEnumerable<WorkflowTaskResultModel> taskRunResults, GenerationFileType fileType)
        {
            List<ReportResults> reportResultsList = new List<ReportResults>();

            // We need to process them in the reverse order that we iterate through the task item results.
            bool continueProcessing = true;
            // We need to process the reports in the order they came
            // We iterate backwards is because we want to follow this logic:
            // When we encounter the PackageItemsWorkflowTask going backwards, stop looking for reports,
            // because the last time the PackageItemsWorkflowTask was called was before the reports we are currently checking.
            for (int taskIndex = taskRunResults.Count() - 1; continueProcessing == true && (taskIndex >= 0); taskIndex--)
            {
                // ElementAt on a plain IEnumerable may rescan the sequence on every step.
                WorkflowTaskResultModel taskResult = taskRunResults.ElementAt(taskIndex);
                continueProcessing = ContinueProcessing(taskResult);
                // Iterate backwards, skipping failed tasks (no result) and results that do not support generating the requested file type.
                if (continueProcessing == true && taskResult.Result?.SupportsReportResultFileGeneration(fileType) == true)
                {
                    foreach (ReportResults reportAndResult in taskResult.Result.GetReportAndResultPairs().Reverse())
                    {
                        // Inserting at index 0 while walking back rebuilds the forward order; each
                        // task's pairs are reversed first for the same reason.
                        reportResultsList.Insert(0, reportAndResult);
                    }
                }
            }
            return reportResultsList;
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of this task does not act as a stop marker.
        /// </summary>
        protected bool ContinueProcessing(WorkflowTaskResultModel taskRunResult)
        {
            // If the task is of the same type as this task, we don't want to process the results.
            return taskRunResult.Task.GetType() != this.GetType();
        }
    }
}
