-- Overwrites the latest version of object {0} (version 1 when it is new).
INSERT OR REPLACE INTO RepositoryObject (Id, Name, FolderId, Type, DateModified, ModifiedBy, DateLastAccessed, Comments, SerializedObject, CompressedSerializedObject, Deleted, DateDeleted, DeletedBy, Version)
SELECT {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, COALESCE(r.Deleted, 0), r.DateDeleted, r.DeletedBy, COALESCE(r.Version, 1)
FROM (SELECT 1) AS one LEFT JOIN RepositoryObject r ON r.Id = {0} AND r.Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = r.Id);
