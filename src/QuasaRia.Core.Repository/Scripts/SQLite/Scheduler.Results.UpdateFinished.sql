UPDATE ScheduledWorkflowResult SET DateFinished = @DateFinished, Status = @Status WHERE Id = @id;
