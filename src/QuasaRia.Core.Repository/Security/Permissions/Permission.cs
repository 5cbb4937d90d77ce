/*
 * A stored grant of one permission type to a user or group on a repository object, carrying
 * version, modification and soft-delete fields.
 */
using System;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Repository.Security.Permissions
{
    [System.Diagnostics.DebuggerDisplay ("UserGroup: {UserGroupId}, Object: {RepositoryObjectId}, Permission Type: {PermissionType}")]
    public class Permission : IRepositoryPermission
    {
        public Guid RepositoryObjectId { get; set; }

        public Guid UserGroupId { get; set; }

        public Core.Security.Permissions.PermissionType PermissionType { get; set; }

        /// <summary>
        /// Each new instance gets a fresh random Id, so two grants for the same object, user or
        /// group and type still differ here; PermissionComparerOnIdsAndType matches them on those
        /// three fields instead.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid ();

        public int Version { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime DateModified { get; set; }

        public bool Deleted { get; set; }

        public string DeletedBy { get; set; }

        public DateTime DateDeleted { get; set; }

        public string Comments { get; set; }

        public override string ToString ()
        {
            return $"Id: {Id}, ObjectId: {RepositoryObjectId}, UserGroupId: {UserGroupId}, PermissionType: {PermissionType}, Deleted: {new Variant (Deleted)}";
        }

    }
}
