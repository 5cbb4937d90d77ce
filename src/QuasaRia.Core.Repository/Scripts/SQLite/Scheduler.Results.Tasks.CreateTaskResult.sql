INSERT INTO WorkflowTaskResult (Id, ScheduledWorkflowResultId, TaskId, TaskDescription, DateStarted, DateFinished, Exception)
VALUES (@id, @ScheduledWorkflowResultId, @TaskId, @TaskDescription, @DateStarted, @DateFinished, @Exception);
