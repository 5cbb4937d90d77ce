SELECT Id, ScheduledWorkflowId, DateScheduled, DateFinished, Status, SerializedWorkflow, SchedulerService, RunNow FROM ScheduledWorkflowResult WHERE Status IN ({0}) ORDER BY DateScheduled DESC;
