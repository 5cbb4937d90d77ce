UPDATE RepositoryObject SET FolderId = @folderId, Name = @name, ModifiedBy = @modifiedBy, DateModified = datetime('now')
WHERE Id = @id AND Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = @id);
