-- Writes the next version of object {0}; a value not given ([Column]) is taken from the latest version.
INSERT INTO RepositoryObject (Id, Name, FolderId, Type, DateModified, ModifiedBy, Deleted, DateDeleted, DeletedBy, DateLastAccessed, Comments, SerializedObject, CompressedSerializedObject, Version)
SELECT {0}, {1}, {2}, {3}, {4}, {5}, COALESCE({6}, 0), {7}, {8}, {9}, {10}, {11}, {12}, COALESCE(r.Version, 0) + 1
FROM (SELECT 1) AS one LEFT JOIN RepositoryObject r ON r.Id = {0} AND r.Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = r.Id);
