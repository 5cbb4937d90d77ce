UPDATE ScheduledWorkflowResult SET Status = @Status WHERE Id = @id;
