SELECT Id, Name, Type, Version, ModifiedBy, DateModified, Comments, SerializedObject, CompressedSerializedObject
FROM RepositoryObject WHERE Id = @id AND Version = @version;
