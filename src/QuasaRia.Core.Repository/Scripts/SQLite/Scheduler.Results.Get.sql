SELECT Id, ScheduledWorkflowId, DateScheduled, DateFinished, Status, SerializedWorkflow, SchedulerService, RunNow FROM ScheduledWorkflowResult WHERE Id = @id;
