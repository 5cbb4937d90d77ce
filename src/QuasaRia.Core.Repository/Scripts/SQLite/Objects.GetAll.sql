SELECT r.Id, r.Name, r.FolderId, r.Type, r.Version, r.DateModified, r.ModifiedBy, r.Deleted, r.DateDeleted, r.DeletedBy, r.DateLastAccessed, r.Comments, r.SerializedObject, r.CompressedSerializedObject FROM RepositoryObject r
{0}
WHERE r.FolderId = @folderId AND r.Type = @type AND r.Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = r.Id);
