UPDATE ScheduledWorkflowResult SET Status = @NewStatus WHERE Status = @Status;
