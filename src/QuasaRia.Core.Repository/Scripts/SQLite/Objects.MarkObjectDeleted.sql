UPDATE RepositoryObject SET Deleted = 1, DeletedBy = @deletedBy, DateDeleted = datetime('now') WHERE Id = @id;
