/*
 * Defines persistence for workflow runs. Each run has a WorkflowResult, and WorkflowTaskResult
 * rows link to it through workflowResultId. A result is created first, later updated with a finish
 * time and a WorkflowStatus, and can be queried by workflow, by status or by recency.
 */
using QuasaRia.Core.Scheduler;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Providers;

public interface IRepositorySchedulerProvider
{
    void CreateWorkflowTaskResult(WorkflowTaskResult record);
    void CreateWorkflowResult(WorkflowResult runResultModel);
    WorkflowResult GetWorkflowResult(Guid workflowResultId);
    IEnumerable<WorkflowTaskResult> GetTaskResultsForWorkflowResult(Guid workflowResultId);
    WorkflowResult GetLastResultForWorkflow(Guid workflowId);
    IEnumerable<WorkflowResult> GetAllResultsForWorkflow(Guid workflowId);
    /// <summary>
    /// numRecords is a long here, whereas the log provider limits reads with an int.
    /// </summary>
    IEnumerable<WorkflowResult> GetAllWorkflowResults(long numRecords);
    IEnumerable<WorkflowResult> GetLatestWorkflowResults();
    IEnumerable<WorkflowResult> GetWorkflowResultsWithStatus(IEnumerable<WorkflowStatus> statusCodes);
    void UpdateWorkflowResult(Guid id, DateTime dateFinished, WorkflowStatus status);
    void UpdateResultStatus(Guid id, WorkflowStatus newStatus);
    void UpdateAllErrorStatusToErrorAcknowledged();

    bool HasWorkflowErrors();
}
