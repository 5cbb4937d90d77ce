INSERT INTO ScheduledWorkflowResult (Id, ScheduledWorkflowId, DateScheduled, Status, SerializedWorkflow, SchedulerService, RunNow)
VALUES (@id, @ScheduledWorkflowId, @DateScheduled, @Status, @SerializedWorkflow, @SchedulerService, @RunNow);
