UPDATE RepositoryObject SET DateLastAccessed = datetime('now') WHERE Id = @id;
