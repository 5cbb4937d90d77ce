INSERT INTO RepositoryFolder (Id, Version, Name, ParentId, Type, DateModified, ModifiedBy, Deleted)
VALUES (@id, 1, @name, NULL, @type, datetime('now'), @modifiedBy, 0);
