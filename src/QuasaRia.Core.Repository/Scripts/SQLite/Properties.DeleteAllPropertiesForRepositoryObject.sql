DELETE FROM RepositoryObjectProperty WHERE RepositoryObjectId = @id;
