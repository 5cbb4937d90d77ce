SELECT COUNT(*) FROM ScheduledWorkflowResult WHERE Status = @Status;
