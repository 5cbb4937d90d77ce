SELECT Id, ScheduledWorkflowId, DateScheduled, DateFinished, Status, SerializedWorkflow, SchedulerService, RunNow FROM ScheduledWorkflowResult ORDER BY DateScheduled DESC LIMIT @NumRecords;
