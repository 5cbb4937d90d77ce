UPDATE RepositoryFolder SET Name = @name WHERE Id = @id AND Version = (SELECT MAX(v.Version) FROM RepositoryFolder v WHERE v.Id = @id);
