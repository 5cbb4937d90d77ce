/*
 * Defines storage of per-object permissions that grant a user group a PermissionType. Update and
 * Delete accept an optional DbConnection and DbTransaction so they can run inside a caller's
 * transaction. Lookups leave deleted records out unless includedDeleted is true.
 */
using QuasaRia.Core.Repository.Security.Permissions;
using QuasaRia.Core.Security.Permissions;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace QuasaRia.Core.Repository.Providers
{
    public interface IRepositoryPermissionProvider
    {
        void Update(IRepositoryPermission permission, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null);

        void Delete(Guid permissionId, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null);

        IEnumerable<IRepositoryPermission> GetPermissions(Guid repositoryObjectId, bool includedDeleted = false);

        /// <summary>
        /// This batch form returns results keyed by object Guid, so permissions for many objects
        /// come back from one call.
        /// </summary>
        Dictionary<Guid, IEnumerable<IRepositoryPermission>> GetPermissions(IEnumerable<Guid> repositoryObjectIds, bool includedDeleted = false);

        IEnumerable<IRepositoryPermission> GetPermissions(Guid repositoryObjectId, PermissionType permissionType, bool includedDeleted = false);
        IEnumerable<IRepositoryPermission> GetPermissionsToAllObjectsByUsergroup(Guid userGroupId, bool includedDeleted = false);

        /// <summary>
        /// Alongside the source and target object ids, this takes the acting user and a separate
        /// permission for the creator.
        /// </summary>
        void ClonePermissions(Guid fromId, Guid toId, IRepositoryUser currentUser, IRepositoryPermission creatorsPermission);
    }
}
