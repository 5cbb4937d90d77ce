INSERT INTO RepositoryFolder (Id, Version, Name, ParentId, Type, DateModified, ModifiedBy, Deleted)
SELECT @id, 1, @name, f.Id, @type, datetime('now'), @modifiedBy, 0
FROM RepositoryFolder f WHERE f.Type = @parentType AND f.Deleted = 0 AND f.Version = (SELECT MAX(v.Version) FROM RepositoryFolder v WHERE v.Id = f.Id) LIMIT 1;
