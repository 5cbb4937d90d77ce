SELECT Id, ScheduledWorkflowId, DateScheduled, DateFinished, Status, SerializedWorkflow, SchedulerService, RunNow FROM ScheduledWorkflowResult w
WHERE w.DateScheduled = (SELECT MAX(l.DateScheduled) FROM ScheduledWorkflowResult l WHERE l.ScheduledWorkflowId = w.ScheduledWorkflowId);
