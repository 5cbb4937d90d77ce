SELECT RepositoryObjectId, PropertyName, PropertyValue FROM RepositoryObjectProperty WHERE RepositoryObjectId IN ({0});
