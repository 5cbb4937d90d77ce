SELECT Id, RepositoryObjectId, UserGroupId, PermissionType, Version, DateModified, ModifiedBy, Deleted, DateDeleted, DeletedBy, Comments FROM RepositoryPermission WHERE UserGroupId = @userGroupId;
