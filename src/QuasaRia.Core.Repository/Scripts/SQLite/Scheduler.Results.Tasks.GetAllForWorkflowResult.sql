SELECT Id, ScheduledWorkflowResultId, TaskId, TaskDescription, DateStarted, DateFinished, Exception
FROM WorkflowTaskResult WHERE ScheduledWorkflowResultId = @ScheduledWorkflowResultId ORDER BY DateStarted;
