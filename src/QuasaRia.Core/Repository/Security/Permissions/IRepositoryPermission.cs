/*
 * Read-only view of one permission record granting a PermissionType on a repository object to a
 * user group, with version, modification and deletion audit fields.
 */
using QuasaRia.Core.Security.Permissions;
using System;

namespace QuasaRia.Core.Repository.Security.Permissions
{
    public interface IRepositoryPermission
    {
        Guid Id { get; }
        Guid RepositoryObjectId { get; }
        Guid UserGroupId { get; }
        PermissionType PermissionType { get; }
        int Version { get; }
        string ModifiedBy { get; }
        DateTime DateModified { get; }
        bool Deleted { get; }
        string DeletedBy { get; }
        DateTime DateDeleted { get; }
        string Comments { get; }
    }
}
