UPDATE RepositoryObject SET DateLastAccessed = datetime('now') WHERE Id IN ({0});
