SELECT p.RepositoryObjectId, p.PropertyName, p.PropertyValue FROM RepositoryObjectProperty p
WHERE p.RepositoryObjectId IN (SELECT r.Id FROM RepositoryObject r WHERE r.Type = @type AND r.Deleted = 0 AND r.Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = r.Id));
